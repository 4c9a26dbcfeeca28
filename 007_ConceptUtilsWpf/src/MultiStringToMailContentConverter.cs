/*
 * Builds a MailContent from two bound string values for the view; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class MultiStringToMailContentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Exactly two string values build a MailContent, with the second as receiver and empty
            // strings for subject, body and attachment name. Any other input is returned unchanged
            // as the array.
            if (values.Length == 2 && values[0] is string && values[1] is string)
            {
                string sender = (string)values[0];
                string receiver = (string)values[1];
                return new MailContent(string.Empty, receiver, string.Empty, string.Empty, sender, string.Empty);
            }
            return values;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Converting a MailContent back into strings is not supported, so a two-way binding
            // would throw here.
            throw new NotSupportedException();
        }
    }

}
