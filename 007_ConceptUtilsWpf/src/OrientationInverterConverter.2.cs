/*
 * Provides a binding converter that swaps horizontal and vertical orientation.
 */
namespace Concept.Utils.Wpf
{
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;

    [ValueConversion(typeof(System.Windows.Controls.Orientation), typeof(System.Windows.Controls.Orientation))]
    public class OrientationInverterConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            // Horizontal becomes Vertical, and Vertical or any other value becomes Horizontal.
            if ((Orientation)value == Orientation.Horizontal) return Orientation.Vertical;
            return Orientation.Horizontal;
        }

    }
}
