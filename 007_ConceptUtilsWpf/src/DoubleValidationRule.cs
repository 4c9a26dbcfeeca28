/*
 * Accepts any string that parses as a double in the current culture with NumberStyles.Any,
 * whatever culture Validate receives. A null string fails, and every failure carries an
 * Intl.Format message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class DoubleValidationRule : ValidationRule
    {
        #region Public Methods

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!double.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out double tmp)) return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.DoubleEditor.ValueNotValid", "Value is not a valid double number"));
            return new ValidationResult(true, null);
        }

        #endregion
    }
}
