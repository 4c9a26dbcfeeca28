using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a tooltip display for serie representing in chart
    /// </summary>
    public class ChartTooltip : Control
    {
        #region Fields (public static)

        /// <summary>
        /// Text property
        /// </summary>
        /// <seealso cref="Text"/>
        public static readonly DependencyProperty TextProperty;
        #endregion // Fields (public static)

        #region behavior (public static)
        /// <summary>
        /// Static constructor
        /// </summary>
        static ChartTooltip()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ChartTooltip), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChartTooltip), new FrameworkPropertyMetadata(typeof(ChartTooltip)));
        }
        #endregion // behavior (public static)

        #region Constructor
        /// <summary>
        /// Builds the instance
        /// </summary>
        public ChartTooltip()
        {
            this.DefaultStyleKey = typeof(ChartTooltip);
            // Keeps the tooltip from taking mouse input, so moving the pointer over it still
            // reaches the chart underneath.
            this.IsHitTestVisible = false;
            // Set as a local value, so it overrides any Background setter in the style.
            this.Background = Brushes.WhiteSmoke;
        }
        #endregion // Constructor

        #region Public properties
        /// <summary>
        /// Gets or sets tooltip text
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion // Public properties
    }
}
