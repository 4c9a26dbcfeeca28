/*
 * Gives a separator its width from its orientation, mirroring the height converter.
 */
namespace Concept.Utils.Wpf
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    public class OrientationToVisualSeparatorWidthConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            // NaN leaves Width automatic, so a horizontal separator stretches across.
            if ((Orientation)value == Orientation.Horizontal) return double.NaN;
            return 1;
        }
    }
}
