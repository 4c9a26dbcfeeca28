using System.Globalization;
using System.Windows.Controls;
using Concept.Intl;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Validates text meant for a physical-unit value; without a Unit it accepts any number that
    /// parses with the invariant culture, and the cultureInfo argument is never used.
    /// </summary>
    public class PhysicalUnitValidationRule : ValidationRule
    {
        /// <summary>
        /// The current physical unit
        /// </summary>
        public PhysicalUnit Unit { get; set; }

        /// <summary>
        /// Check the validity of the value
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <param name="cultureInfo">The current culture info</param>
        /// <returns>A validation result describing the result</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (Unit == null)
            {
                double tmp;
                // NumberStyles.Any also admits thousands separators, currency symbols and
                // exponents, e.g. "1,234.5" or "1e3". A null value fails the parse; a non-string
                // value throws on the cast.
                if (!double.TryParse((string) value, NumberStyles.Any, CultureInfo.InvariantCulture, out tmp))
                {
                    return new ValidationResult(false, Intl.Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueNotValid", "Value is not a valid double number!"));
                }
                return new ValidationResult(true, null);
            }
            double result;
            // With a unit the only test is whether Unit.ValueFromString accepts the text, so its
            // rules decide what is valid.
            if (Unit.ValueFromString((string) value, out result))
            {
                return new ValidationResult(true, null);
            }
            return new ValidationResult(false, Intl.Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueConvertionNotValid", "Value is not valid for the physical unit [{0}]", Unit.Symbol));
        }
    }
}
