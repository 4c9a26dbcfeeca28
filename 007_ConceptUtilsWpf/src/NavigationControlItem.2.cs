/*
 * Abstract navigation item whose constructor binds NavigationControl's menu title and category to
 * its own IntlText properties, so the base class's language-change notifications refresh the menu
 * text.
 */
using System.Windows;

namespace Concept.Utils.Wpf
{
	public abstract class NavigationControlItem : IntlControl
	{
		public abstract IntlText NavigationMenuTitle { get; }
		public abstract IntlText NavigationMenuCategory { get; }
		/// <summary>
		/// These strings serve as binding paths and must match the property names.
		/// </summary>
		public const string NavigationMenuTitlePropertyName = "NavigationMenuTitle";
		public const string NavigationMenuCategoryPropertyName = "NavigationMenuCategory";

		public NavigationControlItem()
		{
			var bind = new System.Windows.Data.Binding(NavigationMenuTitlePropertyName);
			bind.Source = this;
			SetBinding(NavigationControl.MenuTitleProperty, bind);

			bind = new System.Windows.Data.Binding(NavigationMenuCategoryPropertyName);
			bind.Source = this;
			SetBinding(NavigationControl.MenuCategoryProperty, bind);
		}
	}
}
