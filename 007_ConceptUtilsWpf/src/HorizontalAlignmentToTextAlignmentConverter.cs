using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements a converter that converts a HorizontalAlignment value to a TextAlignment.
    /// </summary>
    [ValueConversion(typeof(HorizontalAlignment), typeof(TextAlignment))]
    public class HorizontalAlignmentToTextAlignmentConverter : BaseConverterMarkupExtension
    {
        /// <summary>
        /// Convert a HorizontalAlignment value to a TextAlignment value.
        /// </summary>
        /// <param name="value">The HorizontalAlignment value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The CultureInfo culture.</param>
        /// <returns>The value converted</returns>
        public override Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            // A null value, or a value of another type, throws here.
            HorizontalAlignment horizontalAlignment = (HorizontalAlignment)value;
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    return TextAlignment.Center;
                case HorizontalAlignment.Left:
                    return TextAlignment.Left;
                case HorizontalAlignment.Right:
                    return TextAlignment.Right;
                case HorizontalAlignment.Stretch:
                    // Stretch has no direct text equivalent, so Justify is used to make the text
                    // fill the width.
                    return TextAlignment.Justify;
                default:
                    // Values outside the enum, such as a cast integer, fall back to Left.
                    return TextAlignment.Left;
            }
        }
    }
}
