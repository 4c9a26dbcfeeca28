using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converter for Grid Column & Row values from an empty string to Auto.
	/// </summary>
	[ValueConversion(typeof(string), typeof(GridLength))]
	public class StringToGridLengthConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Convert value
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="targetType">Type of the target property</param>
		/// <param name="parameter">Parameter to use during the conversion</param>
		/// <param name="culture">Culture information</param>
		/// <returns>The value after the conversion</returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Checks value and target type before the cast below.
			CheckConvertValueAndTargetType(value, targetType);

			// A null or empty string gives a zero size, which collapses the row or column; any
			// other text sizes it to Auto.
			if (string.IsNullOrEmpty((string)value))
				return new GridLength(0);
			else
				return GridLength.Auto;
		}

		#endregion Methods
	}
}
