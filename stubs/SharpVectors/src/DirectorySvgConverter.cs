// Stand-in for the SharpVectors library (not the real one), written from its callers in 010_SvgToXamlDrawingImageConverter.
#region

using System.Collections.Generic;
using System.IO;
using System.Xml;
using SharpVectors.Renderers;
using SharpVectors.Renderers.Wpf;

#endregion

namespace SharpVectors.Converters
{
    /// <summary>
    /// Converts every .svg file of a folder into a .xaml file holding one WPF Drawing.
    /// </summary>
    public class DirectorySvgConverter
    {
        #region Fields

        private readonly List<string> _convertedXamlFilePaths = new List<string>();

        #endregion

        #region Constructors

        public DirectorySvgConverter(WpfDrawingSettings settings)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The .xaml files written by the last Convert call, in the order they were written.
        /// </summary>
        public IEnumerable<string> ConvertedXamlFilePaths
        {
            get { return _convertedXamlFilePaths.AsReadOnly(); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes &lt;destination&gt;\&lt;name&gt;.xaml for each &lt;source&gt;\&lt;name&gt;.svg (top folder only),
        /// creating the destination folder if needed. A file that is not well-formed XML is left
        /// out: nothing is written for it and it is not listed in ConvertedXamlFilePaths.
        /// </summary>
        public void Convert(DirectoryInfo source, DirectoryInfo destination)
        {
            _convertedXamlFilePaths.Clear();
            destination.Create();

            foreach (var svgFile in source.GetFiles("*.svg"))
            {
                string xaml;
                try
                {
                    xaml = SvgDrawingWriter.ToXaml(svgFile.FullName);
                }
                catch (XmlException)
                {
                    continue;
                }

                var xamlFilePath = Path.Combine(destination.FullName, Path.GetFileNameWithoutExtension(svgFile.Name) + ".xaml");
                File.WriteAllText(xamlFilePath, xaml);
                _convertedXamlFilePaths.Add(xamlFilePath);
            }
        }

        #endregion
    }
}
