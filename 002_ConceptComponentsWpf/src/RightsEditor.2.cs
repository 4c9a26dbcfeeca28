/*
 * Declares a content control whose appearance comes entirely from a default style keyed on its own
 * type. Its only property, Repository, is marked obsolete, so any use of it raises a compiler
 * warning.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    /// <summary>Control that allows to manage rights of <see cref="RightRepository.Instance"/>.</summary>
    public class RightsEditor: ContentControl
    {
        #region Repository Dependency property

        /// <summary>Identifies the <see cref="Repository"/> dependency property.</summary>
        [global::System.Obsolete("This property is no more used!")]
        public static readonly DependencyProperty RepositoryProperty =
            DependencyProperty.Register("Repository", typeof(RightsEditor), typeof(RightsEditor), new PropertyMetadata(null));

        /// <summary>Gets or sets the related repository.</summary>
        [global::System.Obsolete("This property is no more used!")]
        public RightsEditor Repository
        {
            get { return (RightsEditor)GetValue(RepositoryProperty); }
            set { SetValue(RepositoryProperty, value); }
        }
        #endregion

        static RightsEditor()
        {
            // Without this override the control would get the ContentControl style, since WPF
            // looks up the default style by this key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RightsEditor),new FrameworkPropertyMetadata(typeof(RightsEditor)));
        }
    }
}
