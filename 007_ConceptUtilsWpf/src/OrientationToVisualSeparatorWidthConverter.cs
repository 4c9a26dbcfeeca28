/*
 * Maps an Orientation to a separator width: NaN, which WPF treats as Auto, for Horizontal, and 1
 * otherwise.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Concept.Utils.Wpf
{
    public class OrientationToVisualSeparatorWidthConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // The conditional's type is double, so 1 is returned boxed as 1.0, not as an int.
            return ((Orientation) value) == Orientation.Horizontal ? double.NaN : 1;
        }

    }
}
