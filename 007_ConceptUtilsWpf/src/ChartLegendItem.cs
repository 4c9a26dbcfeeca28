using System.Windows;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents the item to display in a chart legend
    /// </summary>
    /// <seealso cref="Chart.LegendVisibility"/>
    public class ChartLegendItem : DependencyObject
    {
        #region Title
        /// <summary>
        /// Provides DependencyProperty for <see cref="Title"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ChartLegendItem), new PropertyMetadata(null));

        /// <summary>
        /// Title of item.
        /// </summary>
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
        #endregion // Title

        #region ToolTipText
        /// <summary>
        /// Provides DependencyProperty for <see cref="ToolTipText"/> property.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(ChartLegendItem), new PropertyMetadata(null));

        /// <summary>
        /// ToolTipText of item.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return (string)GetValue(ToolTipTextProperty);
            }
            set
            {
                SetValue(ToolTipTextProperty, value);
            }
        }
        #endregion // ToolTip

        #region Brush
        /// <summary>
        /// Provides DependencyProperty for <see cref="Brush"/> property.
        /// </summary>
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(ChartLegendItem), new PropertyMetadata(null));

        /// <summary>
        /// Color of item
        /// </summary>
        public System.Windows.Media.Brush Brush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(BrushProperty);
            }
            set
            {
                SetValue(BrushProperty, value);
            }
        }
        #endregion // Brush

        #region OriginalItem
        /// <summary>
        /// Gets the original item
        /// </summary>
        public IChartLegendItem OriginalItem { get; private set; }
        #endregion // OriginalItem

        #region Constructor
        /// <summary>
        /// Builds the instance
        /// </summary>
        /// <param name="originalItem">The original item</param>
        public ChartLegendItem(IChartLegendItem originalItem)
        {
            // OriginalItem must be set before SetBindings, which uses it as the binding source.
            this.OriginalItem = originalItem;
            this.SetBindings();
        }
        #endregion // Constructor

        #region behavior
        private void SetBindings()
        {
            // Paths are matched by name at run time, so the source needs public Title, ToolTipText
            // and Brush properties. A missing one leaves the value at its default without
            // throwing. These bindings are one-way, so values follow the original item only if it
            // raises change notifications.
            System.Windows.Data.Binding b = new System.Windows.Data.Binding("Title") { Source = this.OriginalItem };
            System.Windows.Data.BindingOperations.SetBinding(this, TitleProperty, b);

            b = new System.Windows.Data.Binding("ToolTipText") { Source = this.OriginalItem };
            System.Windows.Data.BindingOperations.SetBinding(this, ToolTipTextProperty, b);

            b = new System.Windows.Data.Binding("Brush") { Source = this.OriginalItem };
            System.Windows.Data.BindingOperations.SetBinding(this, BrushProperty, b);
        }
        #endregion // behavior
    }
}
