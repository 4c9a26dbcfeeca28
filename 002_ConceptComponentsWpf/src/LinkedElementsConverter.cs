using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Turns a multiple link (first value) and the elements it may reference (second value) into
    /// one LinkedElementViewModel per element. Anything else gives no items.
    /// </summary>
    public class LinkedElementsConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ConceptMultipleLink link = values[0] as ConceptMultipleLink;
            IEnumerable elements = values[1] as IEnumerable;
            if (link == null || elements == null)
                return null;
            return elements.OfType<ConceptElement>().Select(element => new LinkedElementViewModel(element, link)).ToList();
        }
    }
}
