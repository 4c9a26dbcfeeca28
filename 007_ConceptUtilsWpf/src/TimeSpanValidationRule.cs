/*
 * Validates editor text for a TimeSpan. In All mode the string must convert through
 * TryConvertStringToTimeSpan. In every other mode it must parse as a whole number in the current
 * culture. Each failure returns a localized message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class TimeSpanValidationRule : ValidationRule
    {
        public TimeSpanValidationRule(TimeSpanInputMode inputMode = TimeSpanInputMode.All)
        {
            InputMode = inputMode;
        }

        public TimeSpanInputMode InputMode { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            TimeSpan ts = new TimeSpan();
            // The converted TimeSpan in ts is discarded, because only the success of the
            // conversion matters here.
            if (InputMode == TimeSpanInputMode.All && !ConceptUtilsUtils.TryConvertStringToTimeSpan((string)value, ref ts))
            {
                return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.TimeSpanEditor.Full.ValueNotValid", "The value is not a valid TimeSpan! Ex.: 1d08h23m45s"));
            }
            if (InputMode != TimeSpanInputMode.All)
            {
                long l;
                // NumberStyles.Any admits group separators and a decimal point with zero fraction.
                // For example, in en-US "1,000" and "1.0" pass, but "1.5" fails.
                if (!Int64.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out l))
                {
                    return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.TimeSpanEditor.Limited.ValueNotValid", "The value must be a valid number!"));
                }
            }
            return new ValidationResult(true, null);
        }
    }
}
