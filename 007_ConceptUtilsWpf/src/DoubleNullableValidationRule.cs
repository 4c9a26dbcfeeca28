using System;
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Validation rule for double numbers.
	/// </summary>
	public class DoubleNullableValidationRule : ValidationRule
	{
		/// <summary>
		/// Overloads the read-only property BaseValue.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="cultureInfo">The culture info.</param>
		/// <returns></returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// A null value, or the text the editor shows for null
			// (ConceptUtilsUtils.CurrentNullableValue), means an empty box and is valid, which is
			// what makes the editor nullable.
			if (value == null || Equals(value, ConceptUtilsUtils.CurrentNullableValue))
			{
				return new ValidationResult(true, null);
			}

			double val;
			// Parses with the current culture, not the cultureInfo argument. A value that is not a
			// string throws on the cast.
			if (!Double.TryParse((string)value, System.Globalization.NumberStyles.Any, CultureInfo.CurrentCulture, out val))
			{
				return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.DoubleNullableEditor.ValueNotValid", "Value '{0}' is not a valid double number.", value));
			}

			return new ValidationResult(true, null);
		}
	}
}
