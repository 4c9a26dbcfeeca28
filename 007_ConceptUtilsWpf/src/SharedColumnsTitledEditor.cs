using System.ComponentModel;
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Root of the value editors: a title column, a value column and (for number editors) a unit
    /// column. The templates put the columns in Grid SharedSizeGroups, so editors stacked in one
    /// container line up; ColumnValueMinWidth is the least width of the value column, and each
    /// editor type overrides its default.
    /// </summary>
    public abstract class SharedColumnsTitledEditor : ReadOnlyControl
    {
        /// <summary>
        /// Default least width of the value column; StringEditor, the number editors and the
        /// others override it for their own type.
        /// </summary>
        private const double DefaultColumnValueMinWidth = 0d;

        #region Properties

        /// <summary>
        /// Title shown in the title column
        /// </summary>
        [Category("Concept")]
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Least width of the value column
        /// </summary>
        [Category("Concept")]
        public double ColumnValueMinWidth
        {
            get
            {
                return (double)GetValue(ColumnValueMinWidthProperty);
            }
            set
            {
                SetValue(ColumnValueMinWidthProperty, value);
            }
        }

        #endregion Properties

        #region Dependency Properties

        /// <summary> Identifies the Title dependency property </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
                typeof(string),
                typeof(SharedColumnsTitledEditor),
                new UIPropertyMetadata(null)
            );

        /// <summary> Identifies the ColumnValueMinWidth dependency property </summary>
        public static readonly DependencyProperty ColumnValueMinWidthProperty =
            DependencyProperty.Register("ColumnValueMinWidth",
                typeof(double),
                typeof(SharedColumnsTitledEditor),
                new FrameworkPropertyMetadata(DefaultColumnValueMinWidth)
            );

        #endregion Dependency Properties
    }
}
