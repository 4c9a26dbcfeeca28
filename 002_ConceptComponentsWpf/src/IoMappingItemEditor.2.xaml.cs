using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils.Wpf;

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
            DataContextChanged += new DependencyPropertyChangedEventHandler(IoMappingItemEditor_DataContextChanged);
        }
        PropertyChangedEventHandler componentChanged;

        /// <summary>
        /// A new handler is attached to the component on every DataContext change and the
        /// previous item's handler is detached, so earlier items stop calling UpdateClientZone.
        /// </summary>
        void IoMappingItemEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldItem = e.OldValue as IoMappingItem;
            if (oldItem != null && componentChanged != null)
                oldItem.IoMappingComponent.PropertyChanged -= componentChanged;
            componentChanged = null;
            if (IoMappingItem != null)
            {
                // The view is rebuilt only when the "Component" property changes; other property
                // changes leave the client zone as it is.
                componentChanged = (s, ea) => { if (ea.PropertyName == "Component") UpdateClientZone(); };
                IoMappingItem.IoMappingComponent.PropertyChanged += componentChanged;

                // With no component yet, the zone is cleared until the "Component" notification
                // arrives.
                if (IoMappingItem.IoMappingComponent.Component != null)
                    UpdateClientZone();
                else
                    ClientZone.Children.Clear();
            }
        }
        /// <summary>
        /// Clearing first keeps at most one child in the zone; adding a second view next to the
        /// first would stack them in the grid.
        /// </summary>
        void UpdateClientZone()
        {
            if (IoMappingItem.IoMappingComponent.Component != null)
            {
                ClientZone.Children.Clear();
                ClientZone.Children.Add(IoMappingItem.IoMappingComponent.Component.GetView());
            }
            else
                ClientZone.Children.Clear();
        }

        /// <summary>
        /// Null whenever DataContext is not an IoMappingItem, so callers check it before use.
        /// </summary>
        IoMappingItem IoMappingItem
        {
            get { return DataContext as IoMappingItem; }
        }

    }
}
