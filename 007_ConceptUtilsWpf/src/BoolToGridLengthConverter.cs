using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converter for Grid Column & Row values from an boolean value to Auto.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(GridLength))]
	public class BoolToGridLengthConverter : BaseConverterMarkupExtension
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
			// Checks value and target type before the unbox below.
			CheckConvertValueAndTargetType(value, targetType);

			// True sizes the row or column to Auto and false collapses it to zero.
			if ((bool)value)
				return GridLength.Auto;
			else
				return new GridLength(0);
		}

		#endregion Methods
	}
}
