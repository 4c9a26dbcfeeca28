/*
 * Tests the static registries of unit systems and dimensions and the conversion of base values to
 * and from a unit's text. A dimension is registered with a default unit and may get another unit
 * per system. A property attribute names the dimension, and the selected system decides which unit
 * applies. Each test runs under the invariant culture, which is restored on Dispose, so the
 * decimal point is predictable. Registrations stay for the life of the process, so each test uses
 * its own names, and reusing a name throws.
 */
using System;
using System.Globalization;
using System.Threading;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// Unit systems and dimensions are static: every test that uses them is in this class.
    /// </summary>
    public class PhysicalUnitTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this holds the culture from
        /// before the switch.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public PhysicalUnitTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        private class Part
        {
            [ConceptPhysicalUnitDimension("Tests.Length")]
            public double Width { get; set; }
        }

        [Fact]
        public void ValuesAreConvertedFormattedAndParsedInTheSelectedSystem()
        {
            var metric = PhysicalUnitSystems.Add("Tests metric", "tests.metric");
            var imperial = PhysicalUnitSystems.Add("Tests imperial", "tests.imperial");
            // The arguments are the symbol, the factor to base units and the decimal places; the
            // "1.50" result below shows the two places.
            var length = PhysicalUnitDimensions.Add("Tests.Length", new PhysicalUnitSimple("m", 1, 2));
            // Imperial gets feet with one decimal; the metric system still resolves to the default
            // metres.
            length.Unit[imperial] = new PhysicalUnitSimple("ft", 0.3048, 1);
            var changes = 0;
            EventHandler onChange = (sender, e) => changes++;
            PhysicalUnitSystems.SelectedChanged.Event += onChange;
            var previous = PhysicalUnitSystems.Selected;
            try
            {
                // Changing the selection raises SelectedChanged once, which the count check below
                // relies on.
                PhysicalUnitSystems.Selected = PhysicalUnitSystems.Find("tests.imperial");
                // Reads the dimension named by the attribute on Part.Width.
                var dimension = ConceptUtilsUtils.GetAttributePhysicalUnitDimension(typeof(Part).GetProperty("Width"));
                var unit = dimension.Unit[PhysicalUnitSystems.Selected];

                Assert.Equal("ft", unit.Symbol);
                // 3.048 / 0.3048 = 10 feet, shown with the unit's one decimal place.
                Assert.Equal("10.0", unit.ValueToString(3.048, StringFormatSpecifier.FixedPoint));
                // Decimal format drops the fraction.
                Assert.Equal("10", unit.ValueToString(3.048, StringFormatSpecifier.Decimal));
                // Hexadecimal of 10 is "A".
                Assert.Equal("A", unit.ValueToString(3.048, StringFormatSpecifier.Hexadecimal));
                // Parsing reverses the conversion: 2 ft × 0.3048 = 0.6096, compared to 10 decimal
                // places.
                Assert.Equal(0.6096, unit.ValueFromString("2"), 10);
                Assert.Equal("1.50", dimension.Unit[metric].ValueToString(1.5));
                // 1.524 / 0.3048 = 5, placed into the caller's format string.
                Assert.Equal("[5] ft", unit.ValueToString(1.524, "[{0}] ft"));
                Assert.Equal(1, changes);
            }
            finally
            {
                // Restores the earlier system for other tests before the handler is removed.
                PhysicalUnitSystems.Selected = previous;
                PhysicalUnitSystems.SelectedChanged.Event -= onChange;
            }
        }

        [Fact]
        public void EngineeringTextWithItsSymbolIsReadBack()
        {
            var unit = new PhysicalUnitSimple("m", 1, 2);
            // 12340 has the exponent 3 (a multiple of three) and the mantissa 12.34, with the
            // unit's two decimal places.
            var text = unit.ValueToString(12340, StringFormatSpecifier.EngineeringWithUnit);

            Assert.Equal("12.34E+03 m", text);
            // Parsing accepts the text together with its trailing symbol.
            Assert.Equal(12340, unit.ValueFromString(text), 6);
        }

        [Fact]
        public void UnknownTextIdOrUnitIsRefused()
        {
            var unit = new PhysicalUnitSimple("bar", 100000, 1);
            var system = PhysicalUnitSystems.Add("Tests other", "tests.other");
            var pressure = PhysicalUnitDimensions.Add("Tests.Pressure");
            double value;

            // The Try form returns false on text that is not a number instead of throwing.
            Assert.False(unit.ValueFromString("two", out value));
            Assert.Throws<ConceptException>(() => unit.ValueFromString("two"));
            // The pressure dimension was added with no unit, so asking for its unit in a system
            // throws.
            Assert.Throws<ConceptException>(() => pressure.Unit[system]);
            Assert.Throws<ConceptException>(() => PhysicalUnitDimensions.Add("Tests.Pressure"));
            Assert.Throws<ConceptException>(() => PhysicalUnitDimensions.Get("Tests.Unknown"));
            // A repeated system id throws NotSupportedException, unlike the ConceptException cases
            // above.
            Assert.Throws<NotSupportedException>(() => PhysicalUnitSystems.Add("Again", "tests.other"));
        }
    }
}
