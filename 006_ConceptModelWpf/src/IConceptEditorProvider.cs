using System.Windows;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element that gives its own edit control, whatever the subject.
    /// </summary>
    public interface IConceptEditorProvider
    {
        FrameworkElement EditControl { get; }
    }
}
