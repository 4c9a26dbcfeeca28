/*
 * Value converter that swaps a WPF Orientation: Horizontal becomes Vertical, and any other value
 * becomes Horizontal.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// The attribute only documents the source and target types for tools and enforces nothing.
    /// </summary>
    [ValueConversion(typeof(Orientation), typeof(Orientation))]
    public class OrientationInverterConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            return ((Orientation) value) == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
        }

    }
}
