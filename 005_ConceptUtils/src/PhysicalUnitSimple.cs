using System;
using System.Globalization;

namespace Concept.Utils
{
    /// <summary>
    /// provides a simple physical unit which is a factor of the base physical unit
    /// </summary>
    public class PhysicalUnitSimple : PhysicalUnit
    {
        /// <summary>
        /// creates a PhysicalUnitSimple
        /// </summary>
        /// <param name="symbol">symbol of this unit</param>
        /// <param name="factor">factor in terms of the base unit</param>
        /// <param name="decimals">number of decimals when rendering this unit as a string</param>
        public PhysicalUnitSimple(string symbol, double factor, int decimals) :
            base (symbol)
        {
            ValueOfUnit = factor;
            Decimals = decimals;
        }

        /// <summary>
        /// the factor in terms of the base unit
        /// </summary>
        public double ValueOfUnit { get; private set; }

        /// <summary>
        /// the number of decimals when rendering this unit as a string
        /// </summary>
        public int Decimals { get; private set; }

        /// <summary>
        /// Returns true if the text could be interpreted as a value expressed in this unit otherwise returns false.
        /// </summary>
        /// <param name="text">text to be interpreted</param>
        /// <param name="value">value expressed in the base unit of the dimension</param>
        public override bool ValueFromString(string text, out double value)
        {
            double number;
            // The text is parsed with the current culture, so the decimal separator follows the
            // machine locale. A trailing symbol, as EngineeringWithUnit writes it, is dropped first.
            var ret = double.TryParse(text != null && text.EndsWith(Symbol) ? text.Substring(0, text.Length - Symbol.Length) : text, out number);
            if (ret)
            {
                // The parsed number is scaled to base units. For example, "2.5" with a factor of
                // 1000 gives 2500.
                value = number * ValueOfUnit;
                return ret;
            }

            // On failure the out value is always 0.
            value = 0;
            return ret;
        }

        /// <summary>
        /// Return the value (expressed in base units) represented as a string in this unit
        /// </summary>
        public override string ValueToString(double value, StringFormatSpecifier stringFormatSpecifier = StringFormatSpecifier.Number)
        {
            string formatSpecifier = String.Empty;
            switch (stringFormatSpecifier)
            {
                case StringFormatSpecifier.Currency:
                    formatSpecifier = "C";
                    break;

                case StringFormatSpecifier.Decimal:
                    formatSpecifier = "D";
                    break;

                case StringFormatSpecifier.Exponential:
                    formatSpecifier = "E";
                    break;

                case StringFormatSpecifier.FixedPoint:
                    formatSpecifier = "F";
                    break;

                case StringFormatSpecifier.General:
                    formatSpecifier = "G";
                    break;

                case StringFormatSpecifier.Number:
                    formatSpecifier = "N";
                    break;

                case StringFormatSpecifier.Percent:
                    formatSpecifier = "P";
                    break;

                case StringFormatSpecifier.RoundTrip:
                    formatSpecifier = "R";
                    break;

                case StringFormatSpecifier.Hexadecimal:
                    formatSpecifier = "X";
                    break;

                case StringFormatSpecifier.EngineeringWithUnit:
                    // Engineering notation (exponent a multiple of three) followed by the symbol,
                    // for example 12340 with a factor of 1 and 2 decimals gives "12.34E+03 m".
                    double unitValue = value / ValueOfUnit;
                    int exponent = (unitValue == 0 || double.IsNaN(unitValue) || double.IsInfinity(unitValue))
                        ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(unitValue)) / 3) * 3;
                    string mantissa = (unitValue / Math.Pow(10, exponent)).ToString("F" + Decimals.ToString(CultureInfo.InvariantCulture));
                    return (exponent == 0 ? mantissa : mantissa + "E" + exponent.ToString("+00;-00", CultureInfo.InvariantCulture)) + " " + Symbol;
            }
            // The format string is the specifier plus the decimal count, for example "{0:N2}" for
            // Number with 2 decimals. A value of 2500 with a factor of 1000 gives "2.50" in the
            // current culture.
            double scaled = value / ValueOfUnit;
            object argument = (formatSpecifier == "D" || formatSpecifier == "X") ? (object)(long)Math.Round(scaled) : scaled;
            return String.Format("{0:" + formatSpecifier + Decimals.ToString(CultureInfo.InvariantCulture) + "}", argument);
        }

        public override string ValueToString(double value, string stringFormat)
        {
            // The caller's composite format gets the value already converted into this unit, as
            // argument 0.
            return String.Format(stringFormat, value / ValueOfUnit);
        }
    }
}
