using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a bool variable into a GridLength: one star when true, zero when false.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(object))]
	public class BoolToGridLengthMiddleConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Converts a Boolean variable in a GridLength variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// A null value fails this unboxing. One star shares the remaining space with other
			// star rows or columns; zero pixels hides the row or column.
			if ((bool)value)
				return new GridLength(1.0, GridUnitType.Star);
			return new GridLength(0.0);
		}

		#endregion
	}
}
