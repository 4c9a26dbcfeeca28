using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a nullable value into a bool. Returns ValueWhenWhenNull when the value is null, its inverse otherwise.
	/// </summary>
	[ValueConversion(typeof(object), typeof(object))]
	public class NullableToBooleanConverter : BaseConverterMarkupExtension
	{
		#region Properties

		/// <summary>
		/// The bool value returned for a null value.
		/// </summary>
		public bool ValueWhenWhenNull { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts a nullable value in a Boolean variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// ValueWhenWhenNull defaults to false, so unset it gives false for null and true for
			// any other value, including empty strings and zero.
			return value == null ? ValueWhenWhenNull : !ValueWhenWhenNull;
		}

		#endregion
	}
}
