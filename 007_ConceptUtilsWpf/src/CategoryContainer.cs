/*
 * Pairs an IntlText category with the list of UI elements grouped under it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class CategoryContainer
    {

        public IntlText Category { get; set; }
        public List<UIElement> Controls { get; set; }
    }
}
