using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converts a TimeSpan object into a string and invertibly
	/// </summary>
	[ValueConversion(typeof(TimeSpan), typeof(object))]
	public class TimeSpanToStringConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Converts a TimeSpan object into a string.
		/// </summary>
		/// <param name="value">Value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// A null value fails the unboxing. The text format is defined by
			// ConvertTimeSpanToString.
			return ConceptUtilsUtils.ConvertTimeSpanToString((TimeSpan)value);
		}

		/// <summary>
		/// Converts a string into a TimeSpan object.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertBackValueAndTargetType(value, targetType);
			// Any parse failure gives UnsetValue, so the binding does not write to the source and
			// it keeps its previous value.
			try
			{
				return ConceptUtilsUtils.ConvertStringToTimeSpan((string)value);
			}
			catch (Exception)
			{
				return System.Windows.DependencyProperty.UnsetValue;
			}
		}
		#endregion
	}
}
