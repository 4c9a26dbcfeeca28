/*
 * Accepts strings that parse as an int with NumberStyles.Any in the invariant culture, ignoring
 * the culture passed in, so "1,000" passes as 1000. Null or unparsable text fails with an
 * Intl.Format message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class IntegerValidationRule : ValidationRule
    {
        #region Public Methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!int.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out int tmp)) return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.IntegerEditor.ValueNotValid", "Value is not a valid integer number"));
            return new ValidationResult(true, null);
        }

        #endregion
    }
}
