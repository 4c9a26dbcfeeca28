using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a double value into a GridLength value of the WPF.
	/// </summary>
	[ValueConversion(typeof(double), typeof(object))]
	public class DoubleToGridLengthConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Converts a Double variable in a GridLength variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// The single-argument GridLength constructor gives a pixel length. GridLength throws
			// for a negative or NaN value, and a null value fails the unboxing.
			return new GridLength((double)value);
		}

		/// <summary>
		/// Converts a GridLength variable in a Double variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertBackValueAndTargetType(value, targetType);
			// Returns only the number and drops the unit. A star or Auto length comes back as its
			// raw value; Auto gives 1.0.
			return ((GridLength)value).Value;
		}
		#endregion
	}
}
