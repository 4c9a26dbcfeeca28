// Stand-in for the SharpVectors library (not the real one), written from its callers in 010_SvgToXamlDrawingImageConverter.
namespace SharpVectors.Renderers.Wpf
{
    /// <summary>
    /// Settings handed to DirectorySvgConverter.
    /// </summary>
    public class WpfDrawingSettings
    {
        /// <summary>
        /// Whether the written XAML may name a runtime library of its own. This stand-in has no
        /// such library: its XAML holds only WPF's own types whatever the value.
        /// </summary>
        public bool IncludeRuntime { get; set; }
    }
}
