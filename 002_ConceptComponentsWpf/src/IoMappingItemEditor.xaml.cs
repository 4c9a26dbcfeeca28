/*
 * Shows, inside ClientZone, the view for the component of the IoMappingItem held in DataContext.
 * It swaps that view whenever the item's IoMappingComponent reports a new Component.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using Concept.Model.Wpf;
using System.ComponentModel;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for IoMappingItemEditor.xaml
    /// </summary>
    public partial class IoMappingItemEditor : UserControl
    {
        public IoMappingItemEditor()
        {
            InitializeComponent();
            DataContextChanged += IoMappingItemEditor_DataContextChanged;
        }

        private void IoMappingItemEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(IoMappingItem!=null)
            {
                // Captures the current item, so that a handler attached for an earlier DataContext
                // does nothing once the editor shows another item.
                IoMappingItem item = IoMappingItem;
                IoMappingItem.IoMappingComponent.PropertyChanged+= (s, ea) =>
                {
                    if (ea.PropertyName == "Component" && IoMappingItem == item)
                        UpdateClientZone();
                };
                // Builds the view at once when a component is already set; otherwise it empties
                // ClientZone.
                if(IoMappingItem.IoMappingComponent.Component != null)
                    UpdateClientZone();
                else
                    ClientZone.Children.Clear();
            }
        }

        /// <summary>
        /// Always clears ClientZone first, so it holds at most one view.
        /// </summary>
        private void UpdateClientZone()
        {
            if(IoMappingItem.IoMappingComponent.Component != null)
            {
                ClientZone.Children.Clear();
                ClientZone.Children.Add(ConceptModelWpfUtils.GetView(IoMappingItem.IoMappingComponent.Component));
            }
            else
            {
                ClientZone.Children.Clear();
            }
        }
        /// <summary>
        /// Null when DataContext is not an IoMappingItem; in that case the DataContextChanged
        /// handler leaves ClientZone unchanged.
        /// </summary>
        private IoMappingItem IoMappingItem { get { return DataContext as IoMappingItem; } }
    }
}
