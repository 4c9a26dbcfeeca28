/*
 * Holds one IntlText category together with the list of UI elements filed under it; Controls stays
 * null until assigned.
 */
namespace Concept.Utils.Wpf
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Windows;

    #endregion Using Directives

    public class CategoryContainer
    {
        #region Properties

        public IntlText Category { get; set; }
        public List<UIElement> Controls { get; set; }

        #endregion Properties
    }
}
