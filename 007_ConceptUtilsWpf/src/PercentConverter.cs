using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Calculate the percent of something with a specified percent to calculate.
	/// </summary>
	[ValueConversion(typeof(double), typeof(object))]
	public class PercentConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		/// <summary>
		/// The Percent used for calculation.
		/// </summary>
		public double Percent { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Percent defaults to 100, so an unconfigured converter returns the value unchanged.
		/// </summary>
		public PercentConverter()
		{
			Percent = 100.0;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Calculates the percent of the value in Argument with the Percent initialized in the constructor.
		/// </summary>
		/// <param name="value">The value to calculate.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// Example: value 200 with Percent 25 gives 50. NaN is returned as the original boxed
			// value, and null fails the unboxing.
			if (!Double.IsNaN((double)value))
				return (double)value * Percent / 100;
			return value;
		}
		#endregion
	}
}
