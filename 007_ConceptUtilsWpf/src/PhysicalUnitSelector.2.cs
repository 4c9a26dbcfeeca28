 using System.Windows;
 using System.Windows.Controls;
 using System.Windows.Controls.Primitives;

 namespace Concept.Utils.Wpf
 {
  /// <summary>
  /// Lookless control whose template must contain a Selector named "ItemControlPhysical"; without
  /// that part, picking a unit changes nothing.
  /// </summary>
  public class PhysicalUnitSelector : Control
  {
    private Selector _itemsControlPhysical;
 
    // Constructor: Just links the Xaml and the class
    static PhysicalUnitSelector()
    { DefaultStyleKeyProperty.OverrideMetadata(
      typeof(PhysicalUnitSelector), 
      new FrameworkPropertyMetadata(typeof(PhysicalUnitSelector))); } 
 
    // Called by the engine after everything is loaded: overriding this is abolutely needed for those kind of things
    public override void OnApplyTemplate()
    {
     base.OnApplyTemplate();
     _itemsControlPhysical = GetTemplateChild("ItemControlPhysical") as Selector; // checks if type
     if (_itemsControlPhysical != null) // checks that there is a value
     {
 			_itemsControlPhysical.SelectionChanged += this._itemsControlPhysical_SelectionChanged;
     }
    }

		/// <summary>
		/// Only a PhysicalUnitSystemViewModel item changes the global PhysicalUnitSystems.Selected;
		/// a cleared selection or any other item type leaves the current system as it is.
		/// </summary>
		void _itemsControlPhysical_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_itemsControlPhysical.SelectedItem != null)
			{
				var unitSystem = _itemsControlPhysical.SelectedItem as PhysicalUnitSystemViewModel;
				if (unitSystem != null)
					PhysicalUnitSystems.Selected = unitSystem.System;
			}
		}
  }

  public class ConceptPhysicalUnitView : NavigationControlItem
  {
    static ConceptPhysicalUnitView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptPhysicalUnitView), new FrameworkPropertyMetadata(typeof(ConceptPhysicalUnitView)));
    }

    public override IntlText NavigationMenuTitle => new IntlText("Concept.Utils.Wpf.ConceptPhysicalUnitView.NavigationControl.MenuTitle", "Physical Unit");

    public override IntlText NavigationMenuCategory => NavigationControl.CategoryGeneral;
  }
 }
