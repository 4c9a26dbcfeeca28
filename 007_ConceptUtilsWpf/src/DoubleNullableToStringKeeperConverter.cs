namespace Concept.Utils.Wpf
{
	/// <summary>
	///   A value converter that preserve the unit the user has set.
	/// </summary>
	public class DoubleNullableToStringKeeperConverter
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

			double newDoubleValue;
			// Exact double equality after a current-culture parse, so "1.50" matches 1.5.
			return (double.TryParse(stringValue, out newDoubleValue) && newDoubleValue == (double)value);
		}

		#endregion
	}
}
