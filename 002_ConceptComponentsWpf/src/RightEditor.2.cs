using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>Editor of a <see cref="Right"/>.</summary>
    /// <seealso cref="Right"/>
    [ConceptView(typeof(Rights))]
    public class RightEditor : System.Windows.Controls.ContentControl
    {
        /// <summary>Type initializer of the <see cref="RightEditor"/> class.</summary>
        static RightEditor()
        {
            // Lets a theme style keyed on RightEditor supply the template instead of
            // ContentControl's.
            global::System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RightEditor),new global::System.Windows.FrameworkPropertyMetadata(typeof(RightEditor)));
        }
   }
}
