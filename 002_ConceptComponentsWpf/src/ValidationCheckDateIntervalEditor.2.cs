/*
 * A content control marked by ConceptView as the view for ValidationCheckDateInterval. It adds no
 * members, so its look comes from its default style.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(ValidationCheckDateInterval))]
    public class ValidationCheckDateIntervalEditor: ContentControl
    {
        static ValidationCheckDateIntervalEditor()
        {
            // Makes WPF look up the default style keyed by this type instead of ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidationCheckDateIntervalEditor),
                new FrameworkPropertyMetadata(typeof(ValidationCheckDateIntervalEditor)));
        }
    }
}
