/*
 * Checks that FilesManager.CommandConvert turns each SVG file in a source folder into its own XAML
 * ResourceDictionary file in a destination folder. The test writes two small SVGs, runs the
 * command with a null parameter, and then reads the outputs in path order. It checks the root
 * element, the DrawingImage key made from each file name and the number of GeometryDrawing
 * elements, which follows the number of shapes in each SVG.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SvgToXamlDrawingImageConverter;
using Xunit;

namespace Concept.Tests.Programs
{
    /// <summary>
    /// 010 SvgToXamlDrawingImageConverter: the window's Convert button runs FilesManager.CommandConvert.
    /// </summary>
    public class SvgToXamlDrawingImageConverterTests
    {
        /// <summary>
        /// WPF presentation namespace for the elements, and the XAML namespace for the x:Key
        /// attribute.
        /// </summary>
        private static readonly XNamespace Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        [Fact]
        public void ConvertWritesOneDictionaryPerSvgFileKeyedByTheFileName()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ConceptTests_" + Guid.NewGuid().ToString("N"));
            var source = Path.Combine(folder, "svg");
            Directory.CreateDirectory(source);
            try
            {
                // "my icon.svg" has two shapes, a rect and a path; "arrow-up.svg" has one polygon
                // inside a group.
                File.WriteAllText(Path.Combine(source, "my icon.svg"),
                    "<?xml version=\"1.0\"?><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\">" +
                    "<rect x=\"1\" y=\"1\" width=\"14\" height=\"14\" fill=\"#00f\"/><path id=\"tick\" d=\"M3 8l3 3 7-7\" fill=\"none\" stroke=\"white\"/></svg>");
                File.WriteAllText(Path.Combine(source, "arrow-up.svg"),
                    "<svg xmlns=\"http://www.w3.org/2000/svg\"><g fill=\"red\"><polygon points=\"8,1 15,15 1,15\"/></g></svg>");
                // The destination folder is not created here, so the conversion must create it or
                // Directory.GetFiles below throws.
                var manager = new FilesManager { SourceDirectory = source, DestinationDirectory = Path.Combine(folder, "xaml") };

                manager.CommandConvert.Execute(null);

                // Sorting by path puts the arrow-up output before the my icon output, which fixes
                // the order of the asserts below.
                var dictionaries = Directory.GetFiles(manager.DestinationDirectory).OrderBy(path => path)
                    .Select(path => XDocument.Load(path).Root).ToList();
                Assert.Equal(2, dictionaries.Count);
                Assert.All(dictionaries, dictionary => Assert.Equal(Presentation + "ResourceDictionary", dictionary.Name));
                var images = dictionaries.Select(dictionary => dictionary.Element(Presentation + "DrawingImage")).ToList();
                // Keys come from the file names: "my icon" becomes "MyIcon" and "arrow-up" becomes
                // "Arrow-Up", so each word is capitalized, spaces are dropped and hyphens are
                // kept.
                Assert.Equal(new[] { "Arrow-Up", "MyIcon" }, images.Select(image => (string)image.Attribute(Xaml + "Key")));
                // One GeometryDrawing per shape: 1 for the polygon, 2 for the rect and the path.
                Assert.Equal(new[] { 1, 2 }, images.Select(image => image.Descendants(Presentation + "GeometryDrawing").Count()));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
