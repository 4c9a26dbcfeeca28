using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements a converter that converts a nullable double value to a string using a PhysicalUnit.
    /// </summary>
    /// <remarks>
    /// <see cref="IValueConverter.Convert"/> converts a double value to string using the Unit, returns the current nullable value for a null value.
    /// <see cref="IValueConverter.ConvertBack"/> converts a string value to double using the Unit, returns null for a null value or the current nullable value.
    /// </remarks>
    [ValueConversion(typeof(double?), typeof(string))]
    public class DoubleToPhysicalUnitNullableStringConverter : BaseConverterMarkupExtension
    {
        /// <summary>
        /// Gets or sets the physical unit used to convert the values.
        /// </summary>
        public PhysicalUnit Unit { get; set; }

        /// <summary>
        /// Gets or sets the format string used to convert the values.
        /// </summary>
        /// <remarks>Formatting is applied if Unit is set and StringFormat is not null or white space.</remarks>
        public string StringFormat { get; set; }

        /// <summary>
        /// The text last typed in the input, which Convert keeps (one editor's converter).
        /// </summary>
        private string _typedText;

        /// <summary>
        /// Convert a double? value to string using the Unit.
        /// </summary>
        /// <param name="value">The double? value to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The CultureInfo culture.</param>
        /// <returns>The value converted.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This check runs before the null test, so a null value still goes through the base
            // class check.
            CheckConvertValueAndTargetType(value, targetType);
            if (value == null)
            {
                // A null source shows the shared placeholder text instead of an empty string.
                // ConvertBack maps that same text back to null.
                return ConceptUtilsUtils.CurrentNullableValue;
            }
            if (Unit == null)
            {
                // Without a Unit, no unit symbol or scaling is applied, and the plain number text
                // is returned.
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }
            // The text typed last is shown again while it still reads as this value, so the value
            // read back after each key does not reformat it ("1." or "2.50"), as
            // NumberToStringKeeperConverter does for the number editors.
            double typedValue;
            if (_typedText != null && Unit.ValueFromString(_typedText, out typedValue) && typedValue == (double)value)
            {
                return _typedText;
            }
            if (String.IsNullOrWhiteSpace(StringFormat))
            {
                // A blank or white-space StringFormat falls back to engineering notation with the
                // unit appended.
                return Unit.ValueToString((double)value, StringFormatSpecifier.EngineeringWithUnit);
            }
            return Unit.ValueToString((double)value, StringFormat);
        }

        /// <summary>
        /// Convert a string value to double? using the Unit.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The CultureInfo culture.</param>
        /// <returns>The value converted.</returns>
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertBackValueAndTargetType(value, targetType);
            _typedText = value as string;
            if (value == null)
            {
                return null;
            }
            // This is a value comparison, so text equal to the placeholder returns null instead of
            // reaching a parser.
            if (Object.Equals(value, ConceptUtilsUtils.CurrentNullableValue))
            {
                return null;
            }
            if (Unit == null)
            {
                // Parsing uses the invariant culture, so the decimal separator is always '.'. Text
                // that is not a number makes Double.Parse throw FormatException.
                return Double.Parse((string)value, CultureInfo.InvariantCulture);
            }
            return Unit.ValueFromString((string)value);
        }
    }
}
