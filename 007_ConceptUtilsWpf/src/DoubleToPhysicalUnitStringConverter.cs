using System;
using System.Globalization;
using System.Windows.Data;
using Concept.Intl;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Formats a double through an optional PhysicalUnit for display and parses it back.
    /// </summary>
    [ValueConversion(typeof (double), typeof (string))]
    public class DoubleToPhysicalUnitStringConverter : BaseConverterMarkupExtension
    {
        /// <summary>
        /// The unit that the converter will use to convert the input double
        /// </summary>
        public PhysicalUnit Unit { get; set; }

        /// <summary>
        /// The string format specifier that the converter will use to format the string output
        /// </summary>
        public StringFormatSpecifier StringFormatSpecifier { get; set; }

        /// <summary>
        /// The .net string format
        /// </summary>
        public string StringFormat { get; set; }

        /// <summary>
        /// Convert a double to a PhysicalUnit
        /// </summary>
        /// <param name="value">The double value to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>The PhysicalUnit corresponding to the integer value</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            if (Unit == null)
            {
                // Without a unit the value is shown invariantly, as ConvertBack and
                // PhysicalUnitValidationRule read it.
                return ((double) value).ToString(CultureInfo.InvariantCulture);
            }
            // A non-blank StringFormat takes precedence; StringFormatSpecifier is used only when
            // StringFormat is null, empty or whitespace.
            return string.IsNullOrWhiteSpace(StringFormat) ? Unit.ValueToString((double) value, StringFormatSpecifier) : Unit.ValueToString((double) value, StringFormat);
        }

        /// <summary>
        /// Convert a PhysicalUnit to double
        /// </summary>
        /// <param name="value">The PhysicalUnit value to convert</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>The double corresponding the the PhysicalUnit value</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is a double, not a PhysicalUnit.
            CheckConvertBackValueAndTargetType(value, targetType);
            if (Unit == null)
            {
                // double.Parse throws FormatException or ArgumentNullException when the text does
                // not parse, so this relies on the validation rule having rejected such text
                // first.
                return double.Parse((string) value, CultureInfo.InvariantCulture);
            }
            return Unit.ValueFromString((string) value);
        }
    }
}
