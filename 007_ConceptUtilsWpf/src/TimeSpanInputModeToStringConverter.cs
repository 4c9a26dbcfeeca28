using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// This converter simply allows to get the string value of the TimeSpanInputMode Type.
	/// </summary>
	[ValueConversion(typeof(TimeSpanInputMode), typeof(string))]
	public class TimeSpanInputModeToStringConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Transform a TimeSpanInputMode into its string representation.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// Null passes the type check and gives UnsetValue, so the target falls back to its
			// fallback value.
			if (value != null)
				return ConceptUtilsWpfUtils.AsString((TimeSpanInputMode)value);
			return DependencyProperty.UnsetValue;
		}

		#endregion
	}
}
