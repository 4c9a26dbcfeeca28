/*
 * Converts between a TouchKeyModifier value and a bool for bindings such as toggle buttons, with
 * the converter parameter naming the enum member to compare against.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
    [ValueConversion(typeof(TouchKeyModifier), typeof(System.Boolean))]
    public class KeyModifierToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.Equals(parameter))
            {
                return false;
            }

            // The parameter must be the member's name as a string, for example "Shift". Any other
            // parameter yields UnsetValue, so the binding falls back to its default.
            string encoded = parameter as string;
            if (encoded == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            // Returns true only when the value is the member named by the parameter.
            return Enum.Parse(value.GetType(), encoded).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string encoded = parameter as string;
            if (encoded == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Returns the named member whatever the incoming bool is, so only the checked side of
            // a toggle maps back to a modifier.
            return Enum.Parse(targetType, encoded);
        }
    }
}
