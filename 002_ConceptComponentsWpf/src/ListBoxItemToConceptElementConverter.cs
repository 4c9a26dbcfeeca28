/*
 * Resolves a binding value that may be either a ListBoxItem or the element itself into the bound
 * content. Convert returns a ListBoxItem's Content, passes a ConceptElement through, and yields
 * null otherwise.
 */
using Concept.Model;
using Concept.Utils;
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Components.Wpf
{
    [ValueConversion(typeof(ListBoxItem), typeof(ConceptElement))]
    public class ListBoxItemToConceptElementConverter : Concept.Utils.Wpf.BaseConverterMarkupExtension , IValueConverter
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is ListBoxItem)
                {
                    var item = value as ListBoxItem;
                    // Content is returned whatever its type, even if it is not a ConceptElement.
                    return item.Content;
                }
                if (value is ConceptElement)
                {
                    return value;
                }
            }
            // Null and every other type map to null.
            return null;
        }

        public override object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a ListBoxItem is converted back. A ConceptElement passed here gives null,
            // unlike in Convert.
            if (value is ListBoxItem)
            {
                var item = value as ListBoxItem;
                return item.Content;
            }
            return null;
        }
    }
}
