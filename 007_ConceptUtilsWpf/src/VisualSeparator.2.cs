/*
 * Provides a lookless separator control whose appearance comes from a style found through its
 * default style key. It exposes three dependency properties: Orientation and two brushes. Those
 * properties can be styled, bound and animated, and templates can read them. The orientation
 * converters can map Orientation to the separator's width and height.
 */
namespace Concept.Utils.Wpf
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class VisualSeparator : System.Windows.Controls.Control
    {
        public static readonly DependencyProperty OrientationProperty;
        public static readonly DependencyProperty ExternalColorBrushProperty;
        public static readonly DependencyProperty InternalColorBrushProperty;

        static VisualSeparator()
        {
            // Orientation defaults to Vertical. Both brushes default to null, so nothing is
            // painted with them until they are set or styled.
            OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VisualSeparator), new UIPropertyMetadata(Orientation.Vertical));
            ExternalColorBrushProperty = DependencyProperty.Register("ExternalColorBrush", typeof(Brush), typeof(VisualSeparator), new UIPropertyMetadata(null));
            InternalColorBrushProperty = DependencyProperty.Register("InternalColorBrush", typeof(Brush), typeof(VisualSeparator), new UIPropertyMetadata(null));

            // Makes WPF look for a style keyed by the VisualSeparator type rather than the base
            // Control style, so a theme template must exist for the control to appear.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualSeparator), new FrameworkPropertyMetadata(typeof(VisualSeparator)));
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Brush ExternalColorBrush
        {
            get { return (Brush)GetValue(ExternalColorBrushProperty); }
            set { SetValue(ExternalColorBrushProperty, value); }
        }

        public Brush InternalColorBrush
        {
            get { return (Brush)GetValue(InternalColorBrushProperty); }
            set { SetValue(InternalColorBrushProperty, value); }
        }
    }
}
