// Stand-in for the SharpVectors library (not the real one), written from its callers in 010_SvgToXamlDrawingImageConverter.
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

#endregion

namespace SharpVectors.Renderers
{
    /// <summary>
    /// Writes the shapes of one SVG file as a WPF DrawingGroup of GeometryDrawings, as XAML text.
    /// It reads path data, rect, circle, ellipse, line, polyline and polygon (also inside g and
    /// nested svg elements), and the fill, stroke, stroke-width, fill-rule and color properties,
    /// from attributes or the style attribute, inherited down the groups. Everything else (text,
    /// use, images, gradients and patterns, transforms, viewBox, opacity, CSS style sheets, ids)
    /// is left out.
    /// </summary>
    internal static class SvgDrawingWriter
    {
        #region Fields

        /// <summary>
        /// Display and visibility are not among the read properties, so an element with
        /// display="none" or visibility="hidden" is still drawn here, whereas SVG does not render
        /// it.
        /// </summary>
        private const string SvgNamespace = "http://www.w3.org/2000/svg";
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PaintProperties = { "fill", "stroke", "stroke-width", "fill-rule", "color" };

        private static readonly Regex NumberPattern = new Regex(@"\G[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");

        /// <summary>
        /// Arguments taken by one segment of each path command.
        /// </summary>
        private static readonly Dictionary<char, int> PathArgumentCounts = new Dictionary<char, int>
        {
            { 'M', 2 }, { 'L', 2 }, { 'T', 2 }, { 'H', 1 }, { 'V', 1 }, { 'C', 6 }, { 'S', 4 }, { 'Q', 4 }, { 'A', 7 }, { 'Z', 0 }
        };

        #endregion

        #region Methods

        /// <summary>
        /// Throws an XmlException when the file is not well-formed XML. External DTDs are not read.
        /// </summary>
        public static string ToXaml(string svgFilePath)
        {
            var svg = new XmlDocument { XmlResolver = null };
            svg.Load(svgFilePath);

            var paint = new Dictionary<string, string>
            {
                { "fill", "black" }, { "stroke", "none" }, { "stroke-width", "1" }, { "fill-rule", "nonzero" }, { "color", "black" }
            };

            var xaml = new StringBuilder();
            using (var writer = XmlWriter.Create(xaml, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, IndentChars = "\t" }))
            {
                writer.WriteStartElement("DrawingGroup", XamlNamespace);
                WriteChildren(writer, svg.DocumentElement, Inherit(paint, svg.DocumentElement));
                writer.WriteEndElement();
            }
            return xaml.ToString();
        }

        private static void WriteChildren(XmlWriter writer, XmlElement parent, Dictionary<string, string> paint)
        {
            foreach (var element in parent.ChildNodes.OfType<XmlElement>())
            {
                if (element.NamespaceURI != SvgNamespace && element.NamespaceURI.Length != 0)
                    continue;

                // Any element other than g and svg goes to WriteShape, which draws nothing for
                // names it does not know, so shapes inside an a or switch element are dropped
                // here, whereas SVG renders the children of a link.
                if (element.LocalName == "g" || element.LocalName == "svg")
                    WriteChildren(writer, element, Inherit(paint, element));
                else
                    WriteShape(writer, element, Inherit(paint, element));
            }
        }

        /// <summary>
        /// The parent's properties overridden by the element's attributes, then by its style
        /// attribute; "inherit" keeps the parent's value.
        /// </summary>
        private static Dictionary<string, string> Inherit(Dictionary<string, string> parentPaint, XmlElement element)
        {
            var paint = new Dictionary<string, string>(parentPaint);
            foreach (var name in PaintProperties)
                if (element.HasAttribute(name))
                    Set(paint, name, element.GetAttribute(name));

            foreach (var declaration in element.GetAttribute("style").Split(';'))
            {
                var parts = declaration.Split(new[] { ':' }, 2);
                if (parts.Length == 2 && PaintProperties.Contains(parts[0].Trim()))
                    Set(paint, parts[0].Trim(), parts[1]);
            }
            return paint;
        }

        private static void Set(Dictionary<string, string> paint, string name, string value)
        {
            value = value.Trim();
            if (value != "inherit")
                paint[name] = value;
        }

        private static void WriteShape(XmlWriter writer, XmlElement element, Dictionary<string, string> paint)
        {
            var fillRule = paint["fill-rule"] == "evenodd" ? "F0 " : "F1 ";
            string geometryMarkup = null;
            string geometryElement = null;
            var geometryAttributes = new List<KeyValuePair<string, string>>();

            switch (element.LocalName)
            {
                case "path":
                    var pathData = NormalizePathData(element.GetAttribute("d"));
                    if (pathData == null)
                        return;
                    geometryMarkup = fillRule + pathData;
                    break;

                case "polyline":
                case "polygon":
                    var points = ReadNumbers(element.GetAttribute("points"));
                    if (points.Count < 4)
                        return;
                    var markup = new StringBuilder(fillRule + "M " + Format(points[0]) + " " + Format(points[1]) + " L");
                    for (var i = 2; i + 1 < points.Count; i += 2)
                        markup.Append(" " + Format(points[i]) + " " + Format(points[i + 1]));
                    if (element.LocalName == "polygon")
                        markup.Append(" Z");
                    geometryMarkup = markup.ToString();
                    break;

                case "rect":
                    double? width = ReadLength(element, "width"), height = ReadLength(element, "height");
                    if (!(width > 0) || !(height > 0))
                        return;
                    double? rx = ReadLength(element, "rx"), ry = ReadLength(element, "ry");
                    geometryElement = "RectangleGeometry";
                    geometryAttributes.Add(Pair("Rect", Format(ReadLength(element, "x") ?? 0) + "," + Format(ReadLength(element, "y") ?? 0) + ","
                        + Format(width.Value) + "," + Format(height.Value)));
                    if ((rx ?? ry) > 0 && (ry ?? rx) > 0)
                    {
                        geometryAttributes.Add(Pair("RadiusX", Format(Math.Min((rx ?? ry).Value, width.Value / 2))));
                        geometryAttributes.Add(Pair("RadiusY", Format(Math.Min((ry ?? rx).Value, height.Value / 2))));
                    }
                    break;

                case "circle":
                case "ellipse":
                    double? radiusX = ReadLength(element, element.LocalName == "circle" ? "r" : "rx");
                    double? radiusY = element.LocalName == "circle" ? radiusX : ReadLength(element, "ry");
                    if (!(radiusX > 0) || !(radiusY > 0))
                        return;
                    geometryElement = "EllipseGeometry";
                    geometryAttributes.Add(Pair("Center", Format(ReadLength(element, "cx") ?? 0) + "," + Format(ReadLength(element, "cy") ?? 0)));
                    geometryAttributes.Add(Pair("RadiusX", Format(radiusX.Value)));
                    geometryAttributes.Add(Pair("RadiusY", Format(radiusY.Value)));
                    break;

                case "line":
                    geometryElement = "LineGeometry";
                    geometryAttributes.Add(Pair("StartPoint", Format(ReadLength(element, "x1") ?? 0) + "," + Format(ReadLength(element, "y1") ?? 0)));
                    geometryAttributes.Add(Pair("EndPoint", Format(ReadLength(element, "x2") ?? 0) + "," + Format(ReadLength(element, "y2") ?? 0)));
                    break;

                default:
                    return;
            }

            // A line has no inside to fill.
            var fill = element.LocalName == "line" ? null : ToColor(paint["fill"], paint["color"]);
            // Only fill and stroke colours are read: fill-opacity and stroke-opacity are ignored,
            // so a half-transparent SVG paint comes out opaque.
            var stroke = ToColor(paint["stroke"], paint["color"]);
            var strokeWidth = ReadLength(paint["stroke-width"]) ?? 1;
            if (!(strokeWidth > 0))
                stroke = null;
            if (fill == null && stroke == null)
                return;

            writer.WriteStartElement("GeometryDrawing", XamlNamespace);
            if (fill != null)
                writer.WriteAttributeString("Brush", fill);
            if (geometryMarkup != null)
                writer.WriteAttributeString("Geometry", geometryMarkup);
            else
            {
                writer.WriteStartElement("GeometryDrawing.Geometry", XamlNamespace);
                writer.WriteStartElement(geometryElement, XamlNamespace);
                foreach (var attribute in geometryAttributes)
                    writer.WriteAttributeString(attribute.Key, attribute.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            if (stroke != null)
            {
                writer.WriteStartElement("GeometryDrawing.Pen", XamlNamespace);
                // The Pen gets only Brush and Thickness. Line caps, joins, dash arrays and miter
                // limits are not read, so WPF's Pen defaults apply, including a miter limit of 10
                // where SVG's default is 4.
                writer.WriteStartElement("Pen", XamlNamespace);
                writer.WriteAttributeString("Brush", stroke);
                writer.WriteAttributeString("Thickness", Format(strokeWidth));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// SVG path data rewritten with one space between commands and numbers (WPF's path markup
        /// takes the same commands), so packed forms like "M1-2.5.5" or arc flags written without
        /// separators read the same in WPF. As in SVG, reading stops at the first error and keeps
        /// the complete segments before it; null when no segment is left.
        /// </summary>
        private static string NormalizePathData(string data)
        {
            var tokens = new List<string>();
            var command = '\0';
            var argument = 0;
            var i = 0;
            while (i < data.Length)
            {
                var c = data[i];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                    continue;
                }
                if (PathArgumentCounts.ContainsKey(char.ToUpperInvariant(c)))
                {
                    if (command != '\0' && !IsComplete(command, argument))
                        break;
                    command = c;
                    argument = 0;
                    tokens.Add(c.ToString());
                    i++;
                    continue;
                }
                if (command == '\0' || char.ToUpperInvariant(command) == 'Z')
                    break;
                if (char.ToUpperInvariant(command) == 'A' && (argument % 7 == 3 || argument % 7 == 4))
                {
                    if (c != '0' && c != '1')
                        break;
                    tokens.Add(c.ToString());
                    i++;
                    argument++;
                    continue;
                }
                var match = NumberPattern.Match(data, i);
                if (!match.Success)
                    break;
                tokens.Add(Format(double.Parse(match.Value, CultureInfo.InvariantCulture)));
                i += match.Length;
                argument++;
            }

            if (command != '\0')
            {
                var count = PathArgumentCounts[char.ToUpperInvariant(command)];
                var incomplete = count == 0 ? 0 : argument % count;
                tokens.RemoveRange(tokens.Count - incomplete, incomplete);
                if (count != 0 && argument == incomplete)
                    tokens.RemoveAt(tokens.Count - 1);
            }
            if (tokens.Count == 0 || char.ToUpperInvariant(tokens[0][0]) != 'M')
                return null;
            return string.Join(" ", tokens);
        }

        /// <summary>
        /// Whether the arguments read so far close the command's last segment.
        /// </summary>
        private static bool IsComplete(char command, int argument)
        {
            var count = PathArgumentCounts[char.ToUpperInvariant(command)];
            return count == 0 || (argument > 0 && argument % count == 0);
        }

        private static List<double> ReadNumbers(string text)
        {
            var numbers = new List<double>();
            var i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]) || text[i] == ',')
                {
                    i++;
                    continue;
                }
                var match = NumberPattern.Match(text, i);
                if (!match.Success)
                    break;
                numbers.Add(double.Parse(match.Value, CultureInfo.InvariantCulture));
                i += match.Length;
            }
            return numbers;
        }

        private static double? ReadLength(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? ReadLength(element.GetAttribute(name)) : null;
        }

        /// <summary>
        /// A plain number or px; null for other units and percentages.
        /// </summary>
        private static double? ReadLength(string text)
        {
            text = text.Trim();
            if (text.EndsWith("px"))
                text = text.Substring(0, text.Length - 2);
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        /// <summary>
        /// #RRGGBB (or #AARRGGBB) for #rgb, #rrggbb, a colour name and currentColor;
        /// null for none and for what is not read (rgb(...) and url(...) paints among them).
        /// </summary>
        private static string ToColor(string paint, string currentColor)
        {
            if (paint == "currentColor")
                paint = currentColor;

            if (paint.StartsWith("#"))
            {
                var hex = paint.Substring(1);
                if (hex.Length == 3)
                    hex = string.Concat(hex.Select(digit => new string(digit, 2)));
                return hex.Length == 6 && hex.All(Uri.IsHexDigit) ? "#" + hex.ToUpperInvariant() : null;
            }

            if (Regex.IsMatch(paint, "^[A-Za-z]+$"))
            {
                var color = Color.FromName(Regex.Replace(paint, "grey", "gray", RegexOptions.IgnoreCase));
                if (color.IsKnownColor && !color.IsSystemColor)
                    return "#" + (color.A == 255 ? "" : color.A.ToString("X2")) + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            }
            return null;
        }

        private static string Format(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static KeyValuePair<string, string> Pair(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        #endregion
    }
}
