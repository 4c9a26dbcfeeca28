/*
 * Base class for pages shown in a NavigationControl. It binds the control's menu title and
 * category attached properties to its own localized IntlText properties, and IntlControl's
 * language-change notifications keep the menu text current.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
    public abstract class NavigationControlItem : IntlControl
    {
        /// <summary>
        /// These strings are the binding paths and must match the names of the two abstract
        /// properties below.
        /// </summary>
        public const string NavigationMenuTitlePropertyName = "NavigationMenuTitle";
        public const string NavigationMenuCategoryPropertyName = "NavigationMenuCategory";

        public abstract IntlText NavigationMenuTitle { get; }        
        public abstract IntlText NavigationMenuCategory { get; }
                
        public NavigationControlItem()
        {
            var titleBind = new Binding(NavigationMenuTitlePropertyName);
            // The source is this instance, so the bindings do not depend on the DataContext.
            titleBind.Source = this;
            this.SetBinding(NavigationControl.MenuTitleProperty, titleBind);

            var categoryBind = new Binding(NavigationMenuCategoryPropertyName);
            categoryBind.Source = this;
            this.SetBinding(NavigationControl.MenuCategoryProperty, categoryBind);
        }
    }
}
