using System.Windows;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element that gives its own view for a subject.
    /// </summary>
    public interface IConceptViewProvider
    {
        FrameworkElement GetView(string subject);
    }
}
