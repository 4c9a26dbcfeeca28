/*
 * Wraps a legend source as a dependency object. Its Title, ToolTipText and Brush are bound by name
 * to the matching properties of the wrapped item, so WPF templates can bind to the wrapper. The
 * bindings are created once, in the constructor. Until they resolve, each property holds its
 * registered default of null.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class ChartLegendItem : DependencyObject
    {
        public ChartLegendItem(IChartLegendItem originalItem)
        {
            // Must be assigned before SetBindings, because each Binding reads OriginalItem as its
            // Source when it is created.
            OriginalItem = originalItem;
            // Create data bindings with the original item.
            SetBindings();
        }   

        /// <summary>
        /// The path strings must match property names on the wrapped item's runtime type. A
        /// misspelled path throws nothing: WPF leaves the target at its default.
        /// </summary>
        private void SetBindings()
        {
            Binding bindingTitle = new Binding("Title") { Source = OriginalItem };
            BindingOperations.SetBinding(this, TitleProperty, bindingTitle);

            Binding bindingTool = new Binding("ToolTipText") { Source = OriginalItem };
            BindingOperations.SetBinding(this, ToolTipTextProperty, bindingTool);

            Binding bindingBrush = new Binding("Brush") { Source = OriginalItem };
            BindingOperations.SetBinding(this, BrushProperty, bindingBrush);
        }
        
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            // SetValue stores a local value, which replaces the binding made in SetBindings
            // instead of writing back to the original item.
            set { SetValue(TitleProperty, value); }
        }

        #region ToolTipText Property
        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }
        #endregion

        #region Brush Property
        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }
        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ChartLegendItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ToolTipTextProperty =
            DependencyProperty.Register("ToolTipText", typeof(string), typeof(ChartLegendItem), new PropertyMetadata(null));

        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(ChartLegendItem), new PropertyMetadata(null));
        #endregion

        public IChartLegendItem OriginalItem { get; private set; }
    }
}
