using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converts a TimeSpan object into a string while simply converting back a string into an integer
	/// depending on the TimeSpanInputMode to keep in second or miliseconds.
	/// </summary>
	[ValueConversion(typeof(TimeSpan), typeof(string))]
	public class LimitedTimeSpanToStringConverter : BaseMultiConverterMarkupExtension
	{
		#region Attributes

		/// <summary>
		/// Holds the mode from the last Convert, because ConvertBack receives only the text and
		/// needs to know its unit. One instance shared by several bindings keeps the mode of
		/// whichever converted last.
		/// </summary>
		private TimeSpanInputMode _inputMode;

		#endregion

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Convert a value from a DependencyProperty linked into a GUI, to another type allowed by the GUI.
		/// </summary>
		/// <param name="values">Value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Expects exactly [TimeSpan, TimeSpanInputMode] in this order. Any other array gives
			// UnsetValue.
			if (values != null && values.Length == 2 && values[0] is TimeSpan && values[1] is TimeSpanInputMode)
			{
				CheckTargetType(targetType);

				TimeSpan time = (TimeSpan)values[0];
				_inputMode = (TimeSpanInputMode)values[1];

				switch (_inputMode)
				{
					case TimeSpanInputMode.Days:
						// "#,0" rounds to a whole number with the current culture's group
						// separator. Example in en-US: 36 hours in Days mode gives "2", and
						// 1,234,567 ms in Milliseconds mode gives "1,234,567".
						return time.TotalDays.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);

					case TimeSpanInputMode.Hours:
						return time.TotalHours.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);

					case TimeSpanInputMode.Minutes:
						return time.TotalMinutes.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);

					case TimeSpanInputMode.Seconds:
						return time.TotalSeconds.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);

					case TimeSpanInputMode.Milliseconds:
						return time.TotalMilliseconds.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);

					default:
						return DependencyProperty.UnsetValue;
				}
			}
			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// Convert a value from the GUI into a DependencyProperty of the GUI.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public override object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
		{
			long time;
			// CurrentCulture is used both ways, ignoring the culture argument, so the group
			// separators written by Convert parse back. Text with a non-zero fraction or that
			// cannot be parsed gives UnsetValue for both values.
			if (long.TryParse((string)value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out time))
			{
				switch (_inputMode)
				{
					case TimeSpanInputMode.Days:
						// The mode is returned along with the TimeSpan so the second source stays
						// unchanged. Numbers beyond TimeSpan's range make these factory methods
						// throw OverflowException.
						return new object[] { TimeSpan.FromDays(time), _inputMode };

					case TimeSpanInputMode.Hours:
						return new object[] { TimeSpan.FromHours(time), _inputMode };

					case TimeSpanInputMode.Minutes:
						return new object[] { TimeSpan.FromMinutes(time), _inputMode };

					case TimeSpanInputMode.Seconds:
						return new object[] { TimeSpan.FromSeconds(time), _inputMode };

					case TimeSpanInputMode.Milliseconds:
						return new object[] { TimeSpan.FromMilliseconds(time), _inputMode };

					default:
						return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
				}
			}
			return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
		}

		#endregion
	}
}
