#region Using Directives

using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Basic multi converter that handle simple combination of the two basic readonly properties use in Concept.Utils.Wpf.
    /// </summary>
    [ValueConversion(typeof(bool?), typeof(Visibility))]
    public class ReadOnlyPropertiesToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public ReadOnlyPropertiesToVisibilityConverter()
        {
            // By default the control is visible when the read-only value is true. Set false to
            // invert.
            ValueWhenVisible = true;
        }

        public bool ValueWhenVisible { get; set; }

        #region IMultiValueConverter Implementation

        /// <summary>
        /// Verify that the two readonly property are valid for a visible control.
        /// </summary>
        /// <param name="values">Both ReadOnly property.</param>
        /// <param name="targetType">Target object common type.</param>
        /// <param name="parameter">Parameter use when binding.</param>
        /// <param name="culture">Culture info</param>
        /// <returns>True if the control's visible.</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CheckTargetType(targetType);

            // Exactly two values are expected: the control's own flag, then the common flag.
            if (values.Count() == 2)
            {
                // Only the control flag may be null. The common flag must be a real bool for a
                // normal result.
                if ((values[0] is bool || values[0] == null) &&
                    (values[1] is bool))
                {
                    bool? controlReadOnly = values[0] as bool?;
                    bool commonReadOnly = (bool)values[1];

                    // When the control has no own value, the common flag decides.
                    if (controlReadOnly == null)
                        return commonReadOnly == ValueWhenVisible ? Visibility.Visible : Visibility.Collapsed;

                    return controlReadOnly == ValueWhenVisible
                               ? Visibility.Visible
                               : Visibility.Collapsed;
                }

                // Unset or null values, which are usual while bindings resolve, give Collapsed
                // instead of an exception.
                if ((values[0] == null || values[0] == DependencyProperty.UnsetValue || values[0] is bool) &&
                    (values[1] == null || values[1] == DependencyProperty.UnsetValue || values[1] is bool))
                    return Visibility.Collapsed;
            }

            // Any other count or value type is rejected.
            throw new NotSupportedException(
                "ReadOnlyPropertiesToVisibilityConverter must be use with two bool value to set a visibility!");
        }

        #endregion
    }
}
