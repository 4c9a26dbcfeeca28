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
    [ValueConversion(typeof(bool?), typeof(bool?))]
    public class ReadOnlyPropertiesToBooleanConverter : BaseMultiConverterMarkupExtension
    {
        public ReadOnlyPropertiesToBooleanConverter()
        {
            // By default the result is true when the read-only value is true. Set false to invert.
            ValueWhenEnable = true;
        }

        public bool ValueWhenEnable { get; set; }

        #region IMultiValueConverter Implementation

        /// <summary>
        /// Verify that the two readonly property are valid for a enabled control.
        /// </summary>
        /// <param name="values">Both ReadOnly property.</param>
        /// <param name="targetType">Target object common type.</param>
        /// <param name="parameter">Parameter use when binding.</param>
        /// <param name="culture">Culture info</param>
        /// <returns>True if the control's enabled.</returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CheckTargetType(targetType);

            // Exactly two values are expected: the control's own flag, then the common flag.
            if (values.Count() == 2)
            {
                if ((values[0] is bool || values[0] == null) &&
                    (values[1] is bool))
                {
                    bool? controlReadOnly = values[0] as bool?;
                    bool commonReadOnly = (bool)values[1];

                    // When the control has no own value, the common flag decides.
                    if (controlReadOnly == null)
                        return commonReadOnly == ValueWhenEnable;

                    return controlReadOnly == ValueWhenEnable;
                }

                // Unset or null values give false, so the target stays disabled until both
                // bindings resolve.
                if ((values[0] == null || values[0] is bool || values[0] == DependencyProperty.UnsetValue) &&
                    (values[1]==null || values[1]==DependencyProperty.UnsetValue || values[1] is bool))
                    return false;
            }

            // Any other count or value type is rejected.
            throw new NotSupportedException(
                "ReadOnlyPropertiesToBooleanConverter must be use with two bool value to set a bool!");
        }

        #endregion
    }
}
