/*
 * One-way converter that turns a file path into its bare file name, so projects/Demo.cpt becomes
 * Demo.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.IO;
using System.Globalization;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FullPathToNameConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string throws InvalidCastException at the cast; null passes
            // through as null.
            return Path.GetFileNameWithoutExtension((string)value);
        }
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported and always yields null.
            return null;
        }
    }
}
