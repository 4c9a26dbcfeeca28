using System.Linq;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// <para>Validation rule using Regex that is used directly for an expression in XAML.</para>
    /// </summary>
    public class RegexValidationRule: ValidationRule {
        /// <summary>
        /// <para>
        /// Used to wrap a Regex pattern expression and the error message to show when
        /// validation fails.
        /// </para>
        /// </summary>
        public struct RegexString {
            /// <summary>
            /// <para>Patron a evaluar.</para>
            /// </summary>
            public string Pattern;
            /// <summary>
            /// <para>Mensaje de error en caso de no cumplir
            /// con el patrón.</para>
            /// </summary>
            public string Error;

            /// <summary>
            /// <para>Initializes a new instance of <see cref="RegexString" />.</para>
            /// </summary>
            /// <param name="pattern"><see cref="Pattern"/></param>
            /// <param name="error"><see cref="Error"/></param>
            public RegexString(string pattern, string error = null) {
                Pattern = pattern;
                Error = error;
            }
        }

        /// <summary>Patrones</summary>
        private readonly RegexString[] _regexStrings;
        /// <summary>Configuración Regex</summary>
        private readonly RegexOptions _regexOptions;
        /// <summary>Permite valores vacíos</summary>
        private readonly bool _allowEmptyValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        public RegexValidationRule(params RegexString[] regexStrings): this(RegexOptions.IgnoreCase, false, regexStrings) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        public RegexValidationRule(bool allowEmptyValue, params RegexString[] regexStrings): this(RegexOptions.IgnoreCase, allowEmptyValue, regexStrings) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        public RegexValidationRule(RegexOptions regexOptions, params RegexString[] regexStrings) {
            // This overload leaves empty values disallowed, as the params-only constructor does.
            _regexStrings = regexStrings;
            _regexOptions = regexOptions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        public RegexValidationRule(RegexOptions regexOptions, bool allowEmptyValue, params RegexString[] regexStrings) {
            _regexStrings = regexStrings;
            _regexOptions = regexOptions;
            _allowEmptyValue = allowEmptyValue;
        }

        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo) {
            ValidationResult result = ValidationResult.ValidResult;

            // Every non-empty pattern must match, checked in array order, and the first failure is
            // the one reported. Null or empty patterns are skipped, so a rule with no usable
            // pattern accepts any value.
            foreach(RegexString item in _regexStrings) {
                if(!string.IsNullOrEmpty(item.Pattern)) {
                    // A value that is not a string gives null here, which counts as empty for the
                    // check below.
                    var valueStr = value as string;
                    // This check sits inside the loop, so empty input is allowed only once a
                    // non-empty pattern is reached. It then accepts the value for all remaining
                    // patterns, not just this one.
                    if(_allowEmptyValue && string.IsNullOrEmpty(valueStr)) {
                        return result;
                    }
                    if(!Regex.IsMatch(valueStr ?? string.Empty, item.Pattern, _regexOptions)) {
                        // The message shows the raw bound value and the failing pattern's own
                        // Error text, so each pattern can explain its own rule.
                        result = new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.RegexValidationRule.NoMatch", "\"{0}\" is an invalid value! {1}", value, item.Error));
                        return result;
                    }
                }
            }

            return result;
        }
    }
}
