using System;

namespace Concept.Utils.Wpf
{
	/// <summary>
	///   A value converter that preserve the unit the user has set.
	/// </summary>
	public class IntegerNullableToStringKeeperConverter
		: NumberToStringKeeperConverter
	{
		#region Protected methods

		/// <summary>
		///   Checks if the displayed value is valid.
		/// </summary>
		/// <param name="value"> The value. </param>
		/// <param name="stringValue"> The string value. </param>
		/// <returns> True if valid, else false. </returns>
		protected override bool CheckDisplayedValueValidity(object value, string stringValue)
		{
			// A null value never matches any text, so no displayed string counts as valid for an
			// empty value.
			if (value == null)
			{
				return false;
			}

			int newIntegerValue;
			// "007" matches 7. The value must be a boxed int, or the cast throws.
			return (int.TryParse(stringValue, out newIntegerValue) && newIntegerValue.Equals((int)value));
		}

		#endregion
	}
}
