/*
 * Checks the engineering format with unit symbol under the invariant culture. A base value is
 * divided by the unit factor and shown with an exponent that is a multiple of three, with the E
 * part left out when the exponent is zero.
 */
using System.Globalization;
using System.Threading;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.UtilsWpf
{
    /// <summary>
    /// The nullable physical unit editors (007) show a value with no StringFormat through
    /// PhysicalUnit.ValueToString(value, EngineeringWithUnit).
    /// </summary>
    public class EngineeringWithUnitTests
    {
        [Fact]
        public void ValueInTheUnitIsShownWithAnExponentMultipleOfThreeAndTheSymbol()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var millimetre = new PhysicalUnitSimple("mm", 0.001, 2);
                // 12.34 / 0.001 = 12340 mm, shown as 12.34E+03.
                Assert.Equal("12.34E+03 mm", millimetre.ValueToString(12.34, StringFormatSpecifier.EngineeringWithUnit));
                // 0.0005 / 0.001 = 0.5 mm, shown as 500.00E-03 so that the mantissa stays at least
                // 1.
                Assert.Equal("500.00E-03 mm", millimetre.ValueToString(0.0005, StringFormatSpecifier.EngineeringWithUnit));
                // 0.007 gives 7 mm, whose exponent is 0, so no E part is shown.
                Assert.Equal("7.00 mm", millimetre.ValueToString(0.007, StringFormatSpecifier.EngineeringWithUnit));
                // Zero is shown with no exponent.
                Assert.Equal("0.00 mm", millimetre.ValueToString(0, StringFormatSpecifier.EngineeringWithUnit));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
