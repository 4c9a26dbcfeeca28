using System;
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Validation rule for double numbers.
	/// </summary>
	public class PhysicalUnitNullableValidationRule : ValidationRule
	{
		/// <summary>
		/// Gets or sets the unit.
		/// </summary>
		/// <value>The unit.</value>
		public PhysicalUnit Unit { get; set; }

		/// <summary>
		/// Overloads the read-only property BaseValue.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="cultureInfo">The culture info.</param>
		/// <returns></returns>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(true, null);
			}
			// Text equal to ConceptUtilsUtils.CurrentNullableValue is accepted like null, so the
			// text shown for an empty value passes validation.
			if (Equals(value, ConceptUtilsUtils.CurrentNullableValue))
			{
				return new ValidationResult(true, null);
			}

			double val;
			// Until a unit is set, the text is parsed as a plain invariant-culture number.
			if (Unit == null)
			{
				if (!Double.TryParse((string)value, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out val))
				{
					return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueNotValid", "Value '{0}' is not a valid double number!", value));
				}

				return new ValidationResult(true, null);
			}
			// With a unit, parsing is left to the unit, and the error message names its symbol.
			if (Unit.ValueFromString((string)value, out val))
			{
				return new ValidationResult(true, null);
			}

			return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueConvertionNotValid", "Value '{0}' is not valid for the physical unit [{1}]", value, Unit.Symbol));
		}
	}
}
