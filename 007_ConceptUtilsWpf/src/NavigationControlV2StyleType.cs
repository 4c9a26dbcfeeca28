/*
 * Lists the item styles, tagging each with an EnumIntlName key and English fallback, plus an
 * EnumImage that pairs this enum's type with an image path.
 */
namespace Concept.Utils.Wpf
{
	public enum NavigationControlV2StyleType
	{
		/// <summary>
		/// ButtonItemsStyle is 0, the default an unset value of this type gets.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2StyleType.ButtonItemsStyle","Button Items Style")]
		[EnumImage(typeof(NavigationControlV2StyleType), "Compatibility/NavigationControlV2/Images/ButtonStyleType.png")]
		ButtonItemsStyle,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2StyleType.TabItemsStyle", "Tab Items Style")]
		[EnumImage(typeof(NavigationControlV2StyleType), "Compatibility/NavigationControlV2/Images/TabStyleType.png")]
		TabItemsStyle,

		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2StyleType.TreeViewItemsStyle", "TreeView Items Style")]
		[EnumImage(typeof(NavigationControlV2StyleType), "Compatibility/NavigationControlV2/Images/TreeViewStyleType.png")]
		TreeViewItemsStyle,

		/// <summary>
		/// CustomItemsStyle is 3; values are implicit, so reordering members changes stored
		/// numbers.
		/// </summary>
		[EnumIntlName("Concept.Utils.Wpf.NavigationControlV2StyleType.CustomItemsStyle","Custom Items Style")]
		[EnumImage(typeof(NavigationControlV2StyleType), "Compatibility/NavigationControlV2/Images/CustomStyleType.png")]
		CustomItemsStyle
	}
}
