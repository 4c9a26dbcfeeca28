/*
 * Validates editor text as a TimeSpan, using the rule set by InputMode. All mode needs full
 * duration syntax; every other mode needs only a whole number.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows.Controls;

#endregion

namespace Concept.Utils.Wpf
{
    public class TimeSpanValidationRule : ValidationRule
    {
        #region Constructor

        public TimeSpanValidationRule(TimeSpanInputMode inputMode = TimeSpanInputMode.All)
        {
            InputMode = inputMode;
        }

        #endregion

        public TimeSpanInputMode InputMode { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            TimeSpan tempTimeSpan;
            // The value is cast to string, so a non-string value throws rather than failing
            // validation.
            if (InputMode == TimeSpanInputMode.All && !ConceptUtilsUtils.TryConvertStringToTimeSpan((string) value, out tempTimeSpan))
                return
                    new ValidationResult(false,
                                         Intl.Format("Concept.Utils.Wpf.TimeSpanEditor.Full.ValueNotValid",
                                                     "The value is not a valid TimeSpan! Ex.: 1d08h23m45s"));

            if (InputMode != TimeSpanInputMode.All)
            {
                long tempLongValue;
                // NumberStyles.Any with the current culture accepts signs and group separators, so
                // under en-US "1,000" passes as 1000, while "1.5" fails.
                if (!long.TryParse((string) value, NumberStyles.Any, CultureInfo.CurrentCulture, out tempLongValue))
                    return
                        new ValidationResult(false,
                                             Intl.Format("Concept.Utils.Wpf.TimeSpanEditor.Limited.ValueNotValid",
                                                         "The value must be a valid number!"));
            }

            // Reached when the check for the active mode passed; no error text is attached.
            return new ValidationResult(true, null);
        }
    }
}
