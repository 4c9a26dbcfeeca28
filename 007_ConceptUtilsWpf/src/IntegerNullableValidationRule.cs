using System;
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Validation rule for integer numbers.
	/// </summary>
	public class IntegerNullableValidationRule : ValidationRule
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

			int val;
			// Uses the invariant culture with NumberStyles.Any, so "1,000" gives 1000 and "1.0"
			// gives 1, while "1.5" fails.
			if (!Int32.TryParse((string)value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out val))
			{
				return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.IntegerNullableEditor.ValueNotValid", "Value '{0}' is not a valid integer number.", value));
			}

			return new ValidationResult(true, null);
		}
	}
}
