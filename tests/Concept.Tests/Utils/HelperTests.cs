/*
 * Exercises the string, enumerable and value-conversion helpers of Concept.Utils, mostly by round
 * trips and fixed expected texts. It covers splitting, character encoding, text alignment, number
 * parsing and relative paths, then filtering and enum parsing, then conversion of typed values to
 * and from text, including TimeSpan text, failures that add messages, a registered custom
 * converter and IsA type checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class HelperTests
    {
        private enum Colour
        {
            Red,
            Green
        }

        [Fact]
        public void StringHelpersSplitEncodeAndRelatePaths()
        {
            string rest = "Window.Size.X";
            string first;
            // Extract splits at the first separator: the part before it goes to first, and rest
            // keeps everything after it.
            StringUtils.Extract(out first, ref rest, ".");
            Assert.Equal("Window", first);
            Assert.Equal("Size.X", rest);

            var encoded = StringUtils.EncodeSpecialChars("a&b\tc");
            // Special characters become numeric character references: & becomes &#38; and a tab
            // becomes &#9;.
            Assert.Equal("a&#38;b&#9;c", encoded);
            Assert.Equal("a&b\tc", StringUtils.DecodeSpecialChars(encoded));
            Assert.Equal("secret", StringUtils.SimpleDecrypt(StringUtils.SimpleEncrypt("secret", 7), 7));
            // Centering "ab" in width 6 pads two '-' on each side.
            Assert.Equal("--ab--", StringUtils.AlignText("ab", System.Drawing.StringAlignment.Center, 6, '-'));
            Assert.Equal("quoted", StringUtils.ExtractQuotedString("  \"quoted\" "));
            Assert.Equal(-1.5e3, StringUtils.ValFloat("-1.5e3"));
            // A comma is not read as a decimal point, and text that is not a valid number gives 0.
            Assert.Equal(0, StringUtils.ValFloat("1,5"));

            var root = Path.GetTempPath();
            var reference = Path.Combine(root, "project", "model", "main.cxml");
            var target = Path.Combine(root, "project", "images", "logo.png");
            var relative = StringUtils.GetRelativeFilePath(target, reference);
            // The path is made relative to the reference file's folder (project/model), so it
            // climbs one level and enters images.
            Assert.Equal(Path.Combine("..", "images", "logo.png"), relative);
            Assert.Equal(target, StringUtils.GetAbsoluteFilePath(relative, reference));
            // The folder of a file path, with no trailing separator.
            Assert.Equal(Path.Combine(root, "project", "model"), reference.ExtractFilePath());
        }

        [Fact]
        public void EnumerableHelpersFilterConcatAndParse()
        {
            var items = new List<object> { 1, "two", 3, null, 4 };

            // Only the int items (1, 3 and 4) are tested, so "two" and null are skipped, and the
            // predicate keeps 3 and 4.
            Assert.Equal(new[] { 3, 4 }, EnumerableUtils.Filter<int>(items, i => i > 2));
            Assert.Equal(new[] { 1, 2, 3 }, EnumerableUtils.Concat(new[] { 1 }, new[] { 2, 3 }));
            // Names match case-insensitively, and an unknown name gives Red, which is both the
            // first member and the value 0.
            Assert.Equal(Colour.Green, EnumerableUtils.StringToEnum<Colour>("green"));
            Assert.Equal(Colour.Red, EnumerableUtils.StringToEnum<Colour>("blue"));
        }

        [Fact]
        public void ValuesRoundTripThroughTheirStoredText()
        {
            // 1 h 30 min 500 ms plus 31 ticks, that is 3100 ns, shown below as 3us100ns.
            var span = new TimeSpan(0, 1, 30, 0, 500) + TimeSpan.FromTicks(31);
            var values = new Dictionary<Type, object>
            {
                { typeof(int), -12 },
                { typeof(double), 0.1 },
                { typeof(bool), true },
                { typeof(DateTime), new DateTime(2020, 2, 29, 13, 5, 7) },
                { typeof(TimeSpan), span },
                { typeof(Colour), Colour.Green },
                { typeof(int?), null },
                { typeof(char), 'x' },
            };

            foreach (var pair in values)
                Assert.Equal(pair.Value, ConceptUtilsUtils.FromString(pair.Key, ConceptUtilsUtils.ToString(pair.Key, pair.Value), null));

            Assert.Equal("1h30m500ms3us100ns", ConceptUtilsUtils.ConvertTimeSpanToString(span));
            // The leading minus applies to the whole span, and the unit letter H is accepted in
            // capitals.
            Assert.Equal(TimeSpan.FromMinutes(-90), ConceptUtilsUtils.ConvertStringToTimeSpan("-1H30m"));
            Assert.Equal(TimeSpan.MaxValue, ConceptUtilsUtils.ConvertStringToTimeSpan("infinite"));
        }

        [Fact]
        public void UnreadableTextGivesTheDefaultAndAMessageOrThrows()
        {
            var messages = new MessageCollection();
            TimeSpan ignored;

            // Unreadable text returns the given default (5), or null when none is given, and each
            // failure adds one message.
            Assert.Equal(5, ConceptUtilsUtils.FromString(typeof(int), "five", messages, 5));
            Assert.Null(ConceptUtilsUtils.FromString(typeof(double), "x", messages));
            Assert.Equal(2, messages.Count);
            Assert.Contains("'five'", messages[0]);
            Assert.False(ConceptUtilsUtils.TryConvertStringToTimeSpan("-", out ignored));
            // Units given out of descending order, minutes before hours, are refused.
            Assert.False(ConceptUtilsUtils.TryConvertStringToTimeSpan("3m2h", out ignored));
            // A type with no converter throws instead of adding a message.
            Assert.ThrowsAny<Exception>(() => ConceptUtilsUtils.FromString(typeof(HelperTests), "text", messages));
        }

        private class Pair
        {
            public int A;
            public int B;
        }

        /// <summary>
        /// Stores a Pair as "A;B" and reads it back by splitting at ';'.
        /// </summary>
        private class PairConverter : ConceptStringConverter
        {
            public override Type Type
            {
                get { return typeof(Pair); }
            }

            public override string ConvertTo(object value)
            {
                var pair = (Pair)value;
                return pair.A + ";" + pair.B;
            }

            public override object ConvertFrom(string value)
            {
                var parts = value.Split(';');
                return new Pair { A = int.Parse(parts[0]), B = int.Parse(parts[1]) };
            }
        }

        [Fact]
        public void RegisteredConverterStoresItsTypeOnce()
        {
            // Registration is process-wide, so the second registration of the same type below
            // throws NotSupportedException.
            ConceptUtilsUtils.AddStringConverter(new PairConverter());

            var text = ConceptUtilsUtils.ToString(typeof(Pair), new Pair { A = 1, B = 2 });
            var pair = (Pair)ConceptUtilsUtils.FromString(typeof(Pair), text, null);

            Assert.Equal("1;2", text);
            Assert.Equal(2, pair.B);
            Assert.Throws<NotSupportedException>(() => ConceptUtilsUtils.AddStringConverter(new PairConverter()));
        }

        [Fact]
        public void IsATellsDerivedAndGenericTypes()
        {
            Assert.True(typeof(ArgumentNullException).IsA(typeof(Exception)));
            Assert.True(typeof(List<string>).IsA(typeof(IEnumerable<string>)));
            // Generic types match by their definition, so List<string> counts as a List<int>.
            Assert.True(typeof(List<string>).IsA(typeof(List<int>)));
            // A base type is not a kind of its derived type.
            Assert.False(typeof(Exception).IsA(typeof(ArgumentNullException)));
        }
    }
}
