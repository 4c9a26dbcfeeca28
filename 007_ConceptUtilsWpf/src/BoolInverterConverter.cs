using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Inverts a nullable bool value. A null value stays null.
	/// </summary>
	[ValueConversion(typeof(bool?), typeof(object))]
	public class BoolInverterConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Inverts the nullable bool value.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// Unboxing to bool? accepts both null and a boxed bool. Null is passed through as null
			// rather than being treated as false.
			bool? boolValue = (bool?)value;
			if (!boolValue.HasValue)
				return null;
			return !boolValue.Value;
		}

		/// <summary>
		/// Inverts back the nullable bool value.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertBackValueAndTargetType(value, targetType);
			// Identical to Convert, so Convert followed by ConvertBack returns the original value,
			// null included.
			bool? boolValue = (bool?)value;
			if (!boolValue.HasValue)
				return null;
			return !boolValue.Value;
		}

		#endregion
	}
}
