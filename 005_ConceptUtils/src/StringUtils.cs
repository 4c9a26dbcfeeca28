/*
 * Static string helpers for splitting on separators, culture-independent checking and parsing of
 * integer and float text, and escaping control characters as &#N; entities. They also cover a
 * reversible low-nibble XOR scramble, relative and absolute file paths, padding, joining and
 * code-page re-encoding. IsInt and IsFloat gate ValInt and ValFloat, so text the checkers reject
 * yields 0 and never reaches TryParse. Numbers use invariant culture or a shared format object
 * that the static constructor builds once. The three path converters share
 * GetPathUntilLastDirectory to strip a trailing file name from the reference path.
 */
using System;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace Concept.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Double quote that ExtractQuotedString strips from both ends of trimmed text.
        /// </summary>
        public const char StringSeparator = '"';
        public const string NumberDecimalSeparator = ".";

        /// <summary>
        /// Builds the shared float format before any member runs, so StrFloat writes a period as
        /// decimal separator whatever the current culture.
        /// </summary>
        static StringUtils()
        {
            _floatFormatInfo = new NumberFormatInfo();
            _floatFormatInfo.NumberDecimalSeparator = NumberDecimalSeparator;
        }

        /// <summary>
        /// Splits at the first occurrence of separator: "a,b,c" with "," yields extracted "a" and
        /// remaining "b,c". With no separator left, all of remaining is extracted and remaining
        /// becomes empty, so a caller's loop can stop on an empty remaining string.
        /// </summary>
        public static void Extract(out string extracted, ref string remaining, string separator)
        {
            int separatorPos = remaining.IndexOf(separator);
            if (separatorPos == -1)
            {
                extracted = remaining;
                remaining = "";
            }
            else
            {
                extracted = remaining.Substring(0, separatorPos);
                remaining = remaining.Substring(separatorPos + separator.Length);
            }
        }

        /// <summary>
        /// Mirror of Extract that works from the last occurrence: "a,b,c" with "," yields extracted
        /// "c" and remaining "a,b". Without a separator everything is extracted and remaining
        /// becomes empty.
        /// </summary>
        public static void ExtractRightToLeft(out string extracted, ref string remaining, string separator)
        {
            int separatorPos = remaining.LastIndexOf(separator);
            if (separatorPos == -1)
            {
                extracted = remaining;
                remaining = "";
            }
            else
            {
                extracted = remaining.Substring(separatorPos + separator.Length);
                remaining = remaining.Substring(0, separatorPos);
            }
        }

        /// <summary>
        /// Accepts an optional leading sign followed by ASCII digits only, so spaces, a decimal
        /// point or a thousands separator make it false; empty text is rejected.
        /// </summary>
        public static bool IsInt(string text)
        {
            int textLength = text.Length;

            if (textLength > 0)
            {
                if (text[0] < '0' || text[0] > '9')
                {
                    if (text[0] != '+' && text[0] != '-')
                        return false;
                }
                for (int i = 1; i < textLength; i++)
                {
                    if (text[i] < '0' || text[i] > '9')
                        return false;
                }
                return true;
            }
            return false;
        }

        private enum FloatPart
        {
            Begin, IntegerPart, DecimalPart,
            ExponentBegin, Exponent
        }

        /// <summary>
        /// Character-by-character state machine over sign, integer digits, decimal point, exponent
        /// marker, exponent sign and exponent digits. For "-1.5e+3" the state moves Begin,
        /// IntegerPart, DecimalPart, ExponentBegin, Exponent and the method returns true. A comma
        /// or space in any state returns false at once.
        /// </summary>
        public static bool IsFloat(string text)
        {
            int textLength = text.Length;

            if (textLength > 0)
            {
                FloatPart startPart = FloatPart.Begin;

                for (int i = 0; i < textLength; i++)
                {
                    char ch = text[i];

                    switch (startPart)
                    {
                        // The first character may be a sign, a digit, or a point that starts the
                        // fractional part directly, as in ".5".
                        case FloatPart.Begin:
                            if (ch == '-' || ch == '+' ||
                                (ch >= '0' && ch <= '9'))
                            {
                                startPart = FloatPart.IntegerPart;
                            }
                            else if (ch == '.')
                            {
                                startPart = FloatPart.DecimalPart;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case FloatPart.IntegerPart:
                            if (ch >= '0' && ch <= '9')
                            {
                                // No change in status
                            }
                            else if (ch == '.')
                            {
                                startPart = FloatPart.DecimalPart;
                            }
                            else if (ch == 'e' || ch == 'E')
                            {
                                startPart = FloatPart.ExponentBegin;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case FloatPart.DecimalPart:
                            if (ch >= '0' && ch <= '9')
                            {
                                // No change in status
                            }
                            else if (ch == 'e' || ch == 'E')
                            {
                                startPart = FloatPart.ExponentBegin;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        // After e or E a sign or digit must come next; from then on only digits
                        // are allowed.
                        case FloatPart.ExponentBegin:
                            if (ch == '-' || ch == '+' ||
                                (ch >= '0' && ch <= '9'))
                            {
                                startPart = FloatPart.Exponent;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case FloatPart.Exponent:
                            if (ch >= '0' && ch <= '9')
                            {
                                // No change in status
                            }
                            else
                            {
                                return false;
                            }
                            break;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for any text IsInt rejects and for digit strings outside int range, since
        /// TryParse then fails: "12" gives 12, "1 2" gives 0.
        /// </summary>
        public static int ValInt(string text)
        {
            int value;
            return IsInt(text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Parses with invariant culture, so the decimal separator is a period; text IsFloat
        /// rejects, such as "1,5", yields 0 instead of throwing.
        /// </summary>
        public static double ValFloat(string text)
        {
            double value;
            return (IsFloat(text) && double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value)) ? value : 0;
        }

        /// <summary>
        /// Case-insensitive comparison using the current culture's rules.
        /// </summary>
        public static bool SameText(string left, string right)
        {
            return (string.Compare(left, right, true) == 0);
        }

        /// <summary>
        /// Casts the code to char, so values above 0xFFFF keep only their low 16 bits.
        /// </summary>
        public static string Chr(int ascii)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append((char)ascii);
            return builder.ToString();
        }

        /// <summary>
        /// Keeps only the low byte of the UTF-16 code unit, so characters above 255 lose their high
        /// byte.
        /// </summary>
        public static int Ascii(char c)
        {
            return (byte)c;
        }

        /// <summary>
        /// Invariant formatting keeps signs and digits free of culture-specific symbols.
        /// </summary>
        public static string Str(int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string StrFloat(double value)
        {
            return value.ToString(_floatFormatInfo);
        }

        /// <summary>
        /// Used by StrFloat; created in the static constructor and not changed afterwards.
        /// </summary>
        private static NumberFormatInfo _floatFormatInfo;

        /// <summary>
        /// Replaces each control character below space, and each ampersand, with &amp;#N; where N
        /// is its decimal code, so a tab becomes "&amp;#9;" and "&amp;" becomes "&amp;#38;".
        /// DecodeSpecialChars reverses this.
        /// </summary>
        public static string EncodeSpecialChars(string text)
        {
            StringBuilder result = new StringBuilder();

            foreach (char inputChar in text)
            {
                if (inputChar < ' ' || inputChar == '&')
                {
                    result.Append("&#");
                    result.Append(Str(Ascii(inputChar)));
                    result.Append(";");
                }
                else
                {
                    result.Append(inputChar);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Turns each &amp;#digits; sequence back into the character with that code and copies
        /// other characters as they are. An ampersand not followed by #, or digits not closed by a
        /// semicolon, throws ConceptException. "&amp;#;" decodes to character 0 because ValInt of
        /// an empty string is 0.
        /// </summary>
        public static string DecodeSpecialChars(string text)
        {
            int i = 0;
            StringBuilder result = new StringBuilder();

            for (; i < text.Length; i++)
            {
                if (text[i] == '&')
                {
                    i++;
                    if (text[i] != '#')
                        throw new ConceptException("Invalid escape sequence");

                    StringBuilder escapedValue = new StringBuilder();

                    // Consumes digits up to the first non-digit, which must be the closing
                    // semicolon.
                    for (;;)
                    {
                        i++;
                        if (text[i] < '0' || text[i] > '9')
                            break;

                        escapedValue.Append(text[i]);
                    }

                    if (text[i] != ';')
                        throw new ConceptException("Invalid escape sequence");

                    result.Append((char)ValInt(escapedValue.ToString()));
                }
                else
                {
                    result.Append(text[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Changes only the low four bits of each character by XOR with a running key byte; the
        /// high nibble and the high byte of the code unit are kept. With key 0 the key byte starts
        /// at 9, so 'A' (0x41) becomes 'H' (0x48), and the key byte then advances by 117 to 126.
        /// Null or empty text returns an empty string.
        /// </summary>
        public static string SimpleEncrypt(string text, int key)
        {
            if (!String.IsNullOrEmpty(text))
            {
                int position;
                byte c2;
                StringBuilder result = new StringBuilder();

                c2 = (byte)(13 * key + 777);

                for (position = 0; position < text.Length; position++)
                {
                    byte c = (byte)text[position];

                    c = (byte)((((c & 0x0F) ^ c2) & 0x0F) | (c & 0xF0));

                    result.Append((char)(c | (text[position] & 0xFF00)));

                    // The advance depends only on position and key, not on the text, so decryption
                    // can rebuild the same key sequence.
                    c2 += (byte)((position + 13) * (key + 777));
                }
                return result.ToString();
            }

            return string.Empty;
        }

        public static string SimpleEncrypt(string text)
        {
            return SimpleEncrypt(text, 0);
        }

        /// <summary>
        /// Same steps as SimpleEncrypt: XOR with the identical key sequence restores each low
        /// nibble, so decrypting with the same key returns the original text.
        /// </summary>
        public static string SimpleDecrypt(string text, int key)
        {
            if (!String.IsNullOrEmpty(text))
            {
                int position;
                byte c2;
                StringBuilder result = new StringBuilder();

                c2 = (byte)(13 * key + 777);

                for (position = 0; position < text.Length; position++)
                {
                    byte c = (byte)text[position];

                    c = (byte)((((c & 0x0F) ^ c2) & 0x0F) | (c & 0xF0));

                    result.Append((char)(c | (text[position] & 0xFF00)));

                    c2 += (byte)((position + 13) * (key + 777));
                }
                return result.ToString();
            }

            return string.Empty;
        }

        public static string SimpleDecrypt(string text)
        {
            return SimpleDecrypt(text, 0);
        }

        /// <summary>
        /// Treats path as a file when it has an extension and does not end in a separator.
        /// "C:\a\b\f.txt" returns "C:\a\b" with fileName "f.txt" and HasPathChanged true; otherwise
        /// path is returned whole with an empty fileName.
        /// </summary>
        static private string GetPathUntilLastDirectory(string path, out bool HasPathChanged, out string fileName)
        {
            if (System.IO.Path.HasExtension(path) && !path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                HasPathChanged = true;
                fileName = System.IO.Path.GetFileName(path);
                return System.IO.Path.GetDirectoryName(path);
            }

            HasPathChanged = false;
            fileName = string.Empty;
            return path;
        }

        /// <summary>
        /// Compares the segments of both paths case-insensitively from the root. It then climbs out
        /// of the unmatched reference directories with ".." and descends into the rest of path.
        /// With reference "C:\a\b\g.txt" and path "C:\a\c\f.txt" the common part is "C:\a" and the
        /// result is "..\c\f.txt". In the same folder the result is ".\f.txt". Paths that differ in
        /// their first segment are returned unchanged.
        /// </summary>
        static public string GetRelativeFilePath(string path, string referencePath)
        {
            bool HasPathChanged;
            string fileName;

            referencePath = GetPathUntilLastDirectory(referencePath, out HasPathChanged, out fileName);

            string[] directories = referencePath.Trim(System.IO.Path.DirectorySeparatorChar).Split(new char[] { System.IO.Path.DirectorySeparatorChar});
            string[] fileDirectories = path.Trim(System.IO.Path.DirectorySeparatorChar).Split(new char[] { System.IO.Path.DirectorySeparatorChar });
            int commonSize = 0;
            int directoryCount;
            string relativePath;

            for (directoryCount = 0; directoryCount < Math.Min(directories.Length, fileDirectories.Length); directoryCount++)
            {
                if (!directories[directoryCount].Equals(fileDirectories[directoryCount], StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                commonSize++;                    
            }

            // When the reference named a file and path continues through a segment of that same
            // name, that segment also counts as common: reference "C:\a\p.d" and path "C:\a\p.d\x"
            // give ".\x".
            if (HasPathChanged && commonSize == directories.Length && fileDirectories.Length > directories.Length && fileName == fileDirectories[commonSize])
                commonSize++;

            if (commonSize == 0)
                return path;

            relativePath = string.Empty;

            for (directoryCount = commonSize; directoryCount < directories.Length; directoryCount++)
            {
                if (directoryCount > commonSize)
                    relativePath += System.IO.Path.DirectorySeparatorChar;

                relativePath += "..";
            }

            // A result with no ".." starts with "." so that it stays relative.
            if (relativePath.Length == 0)
                relativePath = ".";

            for (int fileDirectoryCount = commonSize; fileDirectoryCount < fileDirectories.Length; fileDirectoryCount++)
            {
                relativePath += System.IO.Path.DirectorySeparatorChar;
                relativePath += fileDirectories[fileDirectoryCount];
            }

            return relativePath;
        }

        /// <summary>
        /// Rooted paths are returned as given. Relative ones are combined with the reference
        /// directory, its file name dropped, and normalized by GetFullPath, so "..\c\f.txt" against
        /// "C:\a\b\g.txt" becomes "C:\a\c\f.txt".
        /// </summary>
        static public string GetAbsoluteFilePath(string path, string referencePath)
        {
            if (System.IO.Path.IsPathRooted(path))
                return path;


            bool HasPathChanged;
            string fileName;

            referencePath = GetPathUntilLastDirectory(referencePath, out HasPathChanged, out fileName);

            return System.IO.Path.GetFullPath(System.IO.Path.Combine(referencePath, path));
        }

        /// <summary>
        /// Strips referencePath and the following backslash when path starts with it, ignoring
        /// case: "C:\a\b\f.txt" against "C:\a" gives "b\f.txt". Any other path is returned
        /// unchanged.
        /// </summary>
        static public string GetRelevantFilePath(string path, string referencePath)
        {
            if (path.Length > referencePath.Length &&
                SameText(path.Substring(0, referencePath.Length), referencePath) &&
                path[referencePath.Length] == '\\')
                return path.Substring(referencePath.Length + 1, path.Length - referencePath.Length - 1);
            return path;
        }

        /// <summary>
        /// Converts CRLF to LF before splitting, so both line-end styles give the same lines. A
        /// trailing newline yields a final empty element, and null input returns null.
        /// </summary>
        static public string[] SplitLines(string text)
        {
            if (text != null)
            {
                return text.Replace("\r\n", "\n").Split('\n');
            }
            return null;
        }

        /// <summary>
        /// Pads with stuffing until length is reached and never shortens longer text. Near pads on
        /// the right and Far on the left. Center alternates right then left, so "ab" to length 5
        /// with '*' gives "*ab**", the odd extra character going right.
        /// </summary>
        public static string AlignText(string text, StringAlignment alignment, int length, char stuffing)
        {
            string result = text;

            switch (alignment)
            {
                case StringAlignment.Near: // Left Align
                    while (result.Length < length)
                    {
                        result += stuffing;
                    }
                    break;
                case StringAlignment.Center:
                    while (result.Length < length)
                    {
                        if (result.Length < length)
                        {
                            result += stuffing;
                        }
                        if (result.Length < length)
                        {
                            result = stuffing + result;
                        }
                    }
                    break;
                case StringAlignment.Far:
                    while (result.Length < length)
                    {
                        result = stuffing + result;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// The separator is added only once the builder holds text, so leading empty values add no
        /// separator: {"", "a", "b"} with "," gives "a,b".
        /// </summary>
        public static string ConcatStrings(IEnumerable<string> values, string separator)
        {
            StringBuilder result = new StringBuilder();

            foreach (string val in values)
            {
                if (result.Length > 0)
                    result.Append(separator);
                result.Append(val);
            }

            return result.ToString();
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality.
        /// </summary>
        public static bool Contains(System.Collections.Generic.IEnumerable<string> enumerable, string text)
        {
            foreach (string str in enumerable)
            {
                if (str == text)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Trims whitespace, then removes one pair of double quotes only when both ends have one: "
        /// "ab" " gives ab, while "ab with only a leading quote is returned trimmed but still
        /// quoted.
        /// </summary>
        public static string ExtractQuotedString(string text)
        {
            string result = text.Trim();

            if (result.Length < 2)
            {
                return result;
            }
            else
            {
                if (result[0] == StringSeparator && result[result.Length - 1] == StringSeparator)
                {
                    return result.Substring(1, result.Length - 2);
                }
            }

            return result;
        }

        /// <summary>
        /// Encodes the text to bytes of Encoding.Default and decodes those bytes as UTF-8. The
        /// result therefore depends on the platform's default encoding.
        /// </summary>
        static public string FromUTF8(string text)
        {
            byte[] data;

            System.Text.Encoding defaultEncoding = System.Text.Encoding.Default;
            System.Text.Encoding unicodeEncoding = System.Text.Encoding.Unicode;
            System.Text.Encoding utf8Encoding = System.Text.Encoding.UTF8;

            data = unicodeEncoding.GetBytes(text);

            var encData_bytes = System.Text.Encoding.Convert(unicodeEncoding, defaultEncoding, data);
            string result = utf8Encoding.GetString(encData_bytes);

            return result;
        }

        /// <summary>
        /// Reverse direction: the UTF-8 bytes of the text are converted as if they were
        /// Encoding.Default bytes and read back as a string. Each byte of a multi-byte character
        /// can thus become a separate character, while ASCII text stays the same under an
        /// ASCII-compatible default encoding.
        /// </summary>
        static public string ToUTF8(string text)
        {
            byte[] data;

            System.Text.Encoding defaultEncoding = System.Text.Encoding.Default;
            System.Text.Encoding unicodeEncoding = System.Text.Encoding.Unicode;
            System.Text.Encoding utf8Encoding = System.Text.Encoding.UTF8;

            data = utf8Encoding.GetBytes(text);

            var encData_bytes = System.Text.Encoding.Convert(defaultEncoding, unicodeEncoding, data);
            string result = unicodeEncoding.GetString(encData_bytes);

            return result;
        }

        /// <summary>
        /// Turns escape pairs into real characters: a backslash followed by t becomes a tab,
        /// likewise n and r, and a doubled backslash becomes one.
        /// </summary>
        public static string Normalize(string refString)
        {
            return refString.Replace("\\\\", "\\").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\n", "\n");
        }

        #region File Path
        /// <summary>
        /// Declared with this, so it can also be called as filePath.ExtractFilePath(); it returns
        /// the directory part without a trailing separator.
        /// </summary>
        static public string ExtractFilePath(this string filePath)
        {
            return System.IO.Path.GetDirectoryName(filePath);
        }

        static public string ExtractFileExtension(string filePath)
        {
            return System.IO.Path.GetExtension(filePath);
        }

        static public string ExtractFileName(string filePath)
        {
            return System.IO.Path.GetFileName(filePath);
        }

        static public string ExtractFileNameWithoutExtension(string filePath)
        {
            return System.IO.Path.GetFileNameWithoutExtension(filePath);
        }
        #endregion
    }
}
