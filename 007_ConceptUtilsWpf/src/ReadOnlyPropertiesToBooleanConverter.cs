using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements a converter that convert two bool value to a nullable bool.
    /// </summary>
    /// <remarks>
    /// <see cref="IValueConverter.Convert"/> converts two bool value to a nullable bool, second bool must be true to set false.
    /// </remarks>
    [ValueConversion(typeof(bool?), typeof(bool?))]
    public class ReadOnlyPropertiesToBooleanConverter : BaseMultiConverterMarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyPropertiesToBooleanConverter"/> class.
        /// </summary>
        public ReadOnlyPropertiesToBooleanConverter()
        {
            // With the default of true, the result is true when the deciding flag is true.
            ValueWhenEnable = true;
        }

        /// <summary>
        /// Gets or sets a boolean that represents the boolean value for enable.
        /// </summary>
        public bool ValueWhenEnable { get; set; }

        /// <summary>
        /// Convert two bool values to e inverse bool value.
        /// </summary>
        /// <param name="values">The bool values to convert.</param>
        /// <param name="targetType">The type of the target.</param>
        /// <param name="parameter">A parameter.</param>
        /// <param name="culture">The CultureInfo culture.</param>
        /// <returns>The value converted</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CheckTargetType(targetType);
            // Exactly two values are required. Any other count ends in NotSupportedException.
            if (values.Count() == 2)
            {
                if (values[0] is bool || values[0] == null)
                {
                    if (values[1] is bool)
                    {
                        // The first value overrides the second whenever it is not null. Example
                        // with ValueWhenEnable true: (true, false) gives true and (null, false)
                        // gives false.
                        bool? isReadOnly = values[0] as bool?;
                        bool propertyEnableValue = (bool)values[1];
                        if (isReadOnly != null)
                        {
                            return (bool)isReadOnly == ValueWhenEnable;
                        }
                        else
                        {
                            return propertyEnableValue == ValueWhenEnable;
                        }
                    }
                }
                // Null or unset inputs give false instead of throwing. Any other input type throws
                // NotSupportedException.
                if (values[0] == null || values[0] == DependencyProperty.UnsetValue || values[0] is bool)
                {
                    if (values[1] == null || values[1] == DependencyProperty.UnsetValue || values[1] is bool)
                    {
                        return false;
                    }
                }
            }
            throw new NotSupportedException("ReadOnlyPropertiesToBooleanConverter must be use with two bool value to set a bool!");
        }
    }
}
