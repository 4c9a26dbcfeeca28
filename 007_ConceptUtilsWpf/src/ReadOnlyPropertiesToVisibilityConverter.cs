using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements a converter that convert two ReadOnly bool value to a Visibility.
    /// </summary>
    /// <remarks>
    /// <see cref="IValueConverter.Convert"/> converts two ReadOnly bool value to Visibility, second bool must be true to set Visibility.
    /// </remarks>
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public class ReadOnlyPropertiesToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyPropertiesToVisibilityConverter"/> class.
        /// </summary>
        public ReadOnlyPropertiesToVisibilityConverter()
        {
            // With the default of true, a true flag shows the element. Set this to false to invert
            // the mapping.
            ValueWhenVisible = true;
        }

        /// <summary>
        /// Gets or sets a boolean that represents the boolean value for visibilty.
        /// </summary>
        public bool ValueWhenVisible { get; set; }

        /// <summary>
        /// Convert two properties to a Visibility value.
        /// </summary>
        /// <param name="values">The bool, ReadOnly values to convert.</param>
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
                        // The first value is a nullable read-only flag and wins whenever it is
                        // set. The second value is used only when the first is null.
                        bool? isReadOnly = values[0] as bool?;
                        bool propertyEnableValue = (bool)values[1];
                        if (isReadOnly != null)
                        {
                            // Example with ValueWhenVisible true: (false, true) gives Collapsed
                            // and (null, true) gives Visible.
                            if ((bool)isReadOnly == ValueWhenVisible)
                            {
                                return Visibility.Visible;
                            }
                            return Visibility.Collapsed;
                        }
                        else
                        {
                            if (propertyEnableValue == ValueWhenVisible)
                            {
                                return Visibility.Visible;
                            }
                            return Visibility.Collapsed;
                        }
                    }
                }
                // Null or unset inputs, as produced by bindings that have not resolved, collapse
                // the element instead of throwing. Any other input type throws.
                if (values[0] == null || values[0] == DependencyProperty.UnsetValue || values[0] is bool)
                {
                    if (values[1] == null || values[1] == DependencyProperty.UnsetValue || values[1] is bool)
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
            throw new NotSupportedException("ReadOnlyPropertiesToVisibilityConverter must be use with two bool value to set a visibility!");
        }
    }
}
