using System.Windows.Media;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element that gives its own images instead of those of its factory.
    /// </summary>
    public interface IConceptImageProvider
    {
        ImageSource SmallImage { get; }

        ImageSource LargeImage { get; }
    }
}
