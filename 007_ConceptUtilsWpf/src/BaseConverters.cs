using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// This ValueConverter converts a Dock? into a Thickness for generic needs that occurs very often
    /// </summary>
    [ValueConversion(typeof(Dock), typeof(Thickness))]
    public class DockToMarginConverter : BaseConverterMarkupExtension
    {
        /// <summary>
        /// Converts the Specified *value* to the desired *targetType*
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="targetType">The output type</param>
        /// <param name="parameter">The parameter do calculate
        /// the space in a docking position</param>
        /// <param name="culture">The System.Globalization.CultureInfo to use</param>
        /// <returns>Object as a Thickness with the specified parameter for dock
        /// Bottom, Top and Left</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            double size;
            // The parameter must be a string, and it is parsed with the invariant culture, so
            // "10.5" works under any UI culture. A boxed double or null parameter throws.
            if (!(parameter is string &&
                 double.TryParse(parameter as string, NumberStyles.Any,
                 CultureInfo.InvariantCulture, out size)))
            {
                throw new NotSupportedException("The parameter of the ValueConverter "
                + "DockToMarginConverter has to be of type double");
            }

            // The margin goes on the docking edge, e.g. Bottom with "8" gives Thickness(0,0,0,8).
            // Right and any other value fall to the default and get a right margin.
            if (value == null)
            {
                return new Thickness();
            }
            switch ((Dock)value)
            {
                case Dock.Bottom:
                    return new Thickness(0.0, 0.0, 0.0, size);
                case Dock.Top:
                    return new Thickness(0.0, size, 0.0, 0.0);
                case Dock.Left:
                    return new Thickness(size, 0.0, 0.0, 0.0);
                default:
                    return new Thickness(0.0, 0.0, size, 0.0);
            }
        }
    }

    /// <summary>
    /// This ValueConverter for multivalues returns true if all provided objects are the same
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(bool))]
    public class SameObjectsToBoolConverter : BaseMultiConverterMarkupExtension
    {
        /// <summary>
        /// Converts the specified *values* to the desired *targetType*
        /// </summary>
        /// <param name="values">The values to convert</param>
        /// <param name="targetType">The output type</param>
        /// <param name="parameter">The parameter</param>
        /// <param name="culture">The System.Globalization.CultureInfo to use</param>
        /// <returns>bool result of the comparison</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CheckTargetType(targetType);
            // Exactly two bound values are required. One or three values throw.
            if (values.Count() != 2)
            {
                throw new NotSupportedException("The ValueConverter SameObjectsToBoolConverter has to have 2 values");
            }

            // This is == on object, which compares references, so two equal numbers boxed
            // separately give false.
            return values[0] == values[1];
        }
    }
}
