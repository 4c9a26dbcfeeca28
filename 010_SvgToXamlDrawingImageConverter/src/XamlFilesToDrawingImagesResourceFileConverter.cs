using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Shapes;
using System.Xaml;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace SvgToXamlDrawingImageConverter
{
    /// <summary>
    /// Converts xaml files that are Drawings to resource dictionaries holding a keyed DrawingImage.
    /// </summary>
    public static class XamlFilesToDrawingImagesResourceFileConverter
    {
        /// <summary>
        /// Only the x prefix is declared here; the inner DrawingImage needs it for its x:Key, which
        /// is why per-file xmlns declarations can be stripped.
        /// </summary>
        private const string _resourceDictionaryStartSequence =
            "<ResourceDictionary xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\n" +
                "\t" + "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">\n";

        private const string _resourceDictionaryEndSequence = "\n</ResourceDictionary>";

        /// <summary>
        /// Closes what GetImageDrawingStartSequence opens; the two must stay paired.
        /// </summary>
        private const string _imageDrawingEndSequence =
            "\n\t</DrawingImage.Drawing>\n" +
            "</DrawingImage>\n";

        /// <summary>
        /// Upper-cases each single matched letter, so only word-initial letters change.
        /// </summary>
        private static MatchEvaluator UpperCaseFirstLetter = (m => m.Value.ToUpper());

        /// <summary>
        /// Converts xaml files that are Drawings to resource dictionaries holding a keyed DrawingImage. Each file is overwritten in place.
        /// </summary>
        /// <param name="converterXamlFilePaths">The set of xaml file paths that are files that are Drawings and need to be converted to proper resource dictionaries</param>
        public static void Convert(IEnumerable<string> converterXamlFilePaths)
        {
            // Each file is rewritten in place, so running this twice on the same file nests a
            // second dictionary inside the first.
            foreach (string filePath in converterXamlFilePaths)
            {
                string fileContents = File.ReadAllText(filePath);
                // The key comes from the file name, so two files whose names differ only in case
                // or spaces get the same key.
                string iconKey = GetIconKey(System.IO.Path.GetFileNameWithoutExtension(filePath));

                //strip off names(WPF doesn't allow named objects in resource dictionaries)
                fileContents = Regex.Replace(fileContents, @" x:Name=\""([^\""]+)\""", "");

                //wrap the drawing image in a resource dictionary and a DrawingImage
                fileContents = GetImageDrawingStartSequence(iconKey) + "\t\t" + fileContents + _imageDrawingEndSequence;

                //strip off extraneous namespaces
                fileContents = Regex.Replace(fileContents, @" xmlns=\""(.*?)\""", "");
                // Runs after wrapping so any namespace the drawing carried is removed before the
                // outer dictionary declares them once.
                fileContents = Regex.Replace(fileContents, @" xmlns:x=\""(.*?)\""", "");

                // Wrapped last so its own xmlns attributes are not removed by the replacements
                // above.
                fileContents = _resourceDictionaryStartSequence + fileContents + _resourceDictionaryEndSequence;
                File.WriteAllText(filePath, fileContents);
            }
        }

        private static string GetImageDrawingStartSequence(string iconKey)
        {
            return "\n<DrawingImage x:Key=\"" + iconKey + "\">\n\t<DrawingImage.Drawing>\n";
        }

        private static string GetIconKey(string fileName)
        {
            // Letters after word boundaries are upper-cased, then spaces removed: "my icon file"
            // becomes "MyIconFile". Hyphens and digits stay as they are.
            return Regex.Replace(fileName, @"\b[a-zA-Z]", UpperCaseFirstLetter).Replace(" ", ""); //Convert "some file name" to "SomeFileName"
        }
    }
}
