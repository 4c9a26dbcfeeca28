/*
 * A navigation page for physical units with no behaviour beyond its menu entry. It applies its
 * theme style by type and appears in the general category under a translatable title.
 */
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class ConceptPhysicalUnitView : NavigationControlItem
    {
        static ConceptPhysicalUnitView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptPhysicalUnitView), new System.Windows.FrameworkPropertyMetadata(typeof(ConceptPhysicalUnitView)));
        }

        #region NavigationItem Overrides

        public override IntlText NavigationMenuTitle
        {
            get
            {
                // The key is looked up for translation, and "Physical Unit" is shown when none is
                // found.
                return new IntlText("Concept.Utils.Wpf.ConceptPhysicalUnitView.NavigationControl.MenuTitle", "Physical Unit");
            }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return NavigationControl.CategoryGeneral; }
        }
        #endregion
    }
}
