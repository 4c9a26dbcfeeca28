/*
 * Maps an Orientation to a separator height: 1 for Horizontal, and otherwise NaN, which WPF treats
 * as Auto.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace Concept.Utils.Wpf
{
    public class OrientationToVisualSeparatorHeightConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // The conditional's type is double, so 1 is returned boxed as 1.0, not as an int.
            return ((Orientation) value) == Orientation.Horizontal ? 1 : double.NaN;
        }

    }
}
