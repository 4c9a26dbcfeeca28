/*
 * The control's template supplies a Selector part named "ItemControlPhysical". Choosing a
 * PhysicalUnitSystemViewModel in that part sets PhysicalUnitSystems.Selected to that model's
 * System.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Concept.Utils.Wpf
{
    public class PhysicalUnitSelector : Control
    {
        static PhysicalUnitSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PhysicalUnitSelector), new FrameworkPropertyMetadata(typeof(PhysicalUnitSelector)));
        }
        Selector _itemsControlPhysical;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // If the template lacks this part, or the part is not a Selector, the field stays null
            // and no selection handler is attached.
            _itemsControlPhysical=GetTemplateChild("ItemControlPhysical") as Selector;
            if(_itemsControlPhysical!=null)
            {
                _itemsControlPhysical.SelectionChanged+=_itemsControlPhysical_SelectionChanged;
            }
        }

        void _itemsControlPhysical_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_itemsControlPhysical.SelectedItem!=null)
            {
                PhysicalUnitSystemViewModel system=_itemsControlPhysical.SelectedItem as PhysicalUnitSystemViewModel;
                // Items of any other type are ignored, and the current selection stays unchanged.
                if(system!=null)
                {
                    PhysicalUnitSystems.Selected=system.System;
                }
            }
        }
    }
}
