/*
 * Checks a WPF binding value against a list of regular expressions, each paired with an optional
 * error text. The constructors fix the patterns, the options and whether empty values pass, and
 * Validate tests the non-empty patterns in order, reporting the first that fails.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class RegexValidationRule : ValidationRule
    {
        private readonly RegexString[] _regexStrings;
        private readonly RegexOptions _regexOptions;
        private readonly bool _allowEmptyValue;

        /// <summary>
        /// Both constructors without explicit options match case-insensitively.
        /// </summary>
        public RegexValidationRule(params RegexString[] regexStrings)
            : this(RegexOptions.IgnoreCase, false, regexStrings)
        {
        }

        public RegexValidationRule(bool allowEmptyValue, params RegexString[] regexStrings)
            : this(RegexOptions.IgnoreCase, allowEmptyValue, regexStrings)
        {
        }

        /// <summary>
        /// Empty values stay disallowed here, since _allowEmptyValue keeps its default false.
        /// </summary>
        public RegexValidationRule(RegexOptions regexOptions, params RegexString[] regexStrings)
        {
            _regexStrings = regexStrings;
            _regexOptions = regexOptions;
        }

        public RegexValidationRule(RegexOptions regexOptions, bool allowEmptyValue, params RegexString[] regexStrings)
        {
            _regexStrings = regexStrings;
            _regexOptions = regexOptions;
            _allowEmptyValue = allowEmptyValue;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult validationResult = ValidationResult.ValidResult;

            foreach (RegexString item in _regexStrings)
            {
                if (!string.IsNullOrEmpty(item.Pattern))
                {
                    // A non-string value becomes null and is matched as an empty string.
                    string text = value as string;

                    // Only reached at a non-empty pattern; if every pattern is empty, any value is
                    // valid.
                    if (_allowEmptyValue && string.IsNullOrEmpty(text))
                        return validationResult;

                    // Without anchors, a match anywhere in the text passes.
                    if (!Regex.IsMatch(text ?? string.Empty, item.Pattern, _regexOptions))
                    {
                        // The message carries the raw value and the failing pattern's Error; break
                        // keeps the first failure.
                        validationResult = new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.RegexValidationRule.NoMatch", "\"{0}\" is an invalid value! {1}", value, item.Error));
                        break;
                    }
                }
            }

            return validationResult;
        }

        public struct RegexString
        {
            public string Pattern;
            public string Error;

            public RegexString(string pattern, string error = null)
            {
                this.Pattern = pattern;
                this.Error = error;
            }
        }
    }
}
