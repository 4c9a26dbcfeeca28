/*
 * Declares a navigation item that takes its look from a theme style keyed to its own type. Each
 * read of its menu title or category returns a new localized IntlText.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public class ConceptLoginView : NavigationControlItem
    {
        static ConceptLoginView()
        {
            // Points the default style lookup at this type, so WPF applies the template defined
            // for ConceptLoginView instead of the one for NavigationControlItem.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLoginView), new FrameworkPropertyMetadata(typeof(ConceptLoginView)));
        }

        public override IntlText NavigationMenuTitle
        {
            get
            {
                return new IntlText("Concept.Components.Wpf.ConceptLoginView.NavigationControl.MenuTitle", "Login");
            }
        }

        public override IntlText NavigationMenuCategory
        {
            get
            {
                return new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General,", "General");
            }
        }
    }
}
