/*
 * Converts between an enum value and a bool for the member named by the converter parameter,
 * returning UnsetValue when the parameter is not a string.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	[ValueConversion(typeof(TouchKeyModifier), typeof(bool))]
	public class KeyModifierToBoolConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter,
								System.Globalization.CultureInfo culture)
		{

			if (value.Equals(parameter)) return false;

			var p1 = parameter as string;
			if (p1 == null) return DependencyProperty.UnsetValue;
			if (!Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;
			// Enum.Parse throws if the parameter names no member of the value's enum type.
			object parameterValue = Enum.Parse(value.GetType(), p1);

			return parameterValue.Equals(value);
		}



		public object ConvertBack(object value, Type targetType, object parameter,
									System.Globalization.CultureInfo culture)
		{
			var p1 = parameter as string;
			if (p1 == null) return DependencyProperty.UnsetValue;
			// The incoming bool is not read; the result is the enum member named by the parameter.
			return Enum.Parse(targetType, p1);
		}
	}
}
