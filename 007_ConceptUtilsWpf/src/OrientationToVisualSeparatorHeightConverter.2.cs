/*
 * Gives a separator its height from its orientation.
 */
namespace Concept.Utils.Wpf
{
    using System.Globalization;
    using System.Windows.Controls;

    public class OrientationToVisualSeparatorHeightConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            if ((Orientation)value == Orientation.Horizontal) return 1;
            // NaN leaves WPF Height on automatic sizing, so a vertical separator stretches.
            return double.NaN;
        }
    }
}
