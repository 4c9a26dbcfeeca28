/*
 * Lookless separator control that draws nothing itself. It registers an Orientation and two
 * brushes as dependency properties so that a style or template can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class VisualSeparator : Control
    {
        public static readonly DependencyProperty OrientationProperty;
        public static readonly DependencyProperty ExternalColorBrushProperty;
        public static readonly DependencyProperty InternalColorBrushProperty;

        /// <summary>
        /// Runs once before the type is first used. Defaults are Orientation Vertical and both
        /// brushes null. Overriding DefaultStyleKey makes WPF look for the default style keyed by
        /// VisualSeparator, usually in Themes/Generic.xaml. Without it the control would take
        /// Control's style and show no template.
        /// </summary>
        static VisualSeparator()
        {
            OrientationProperty = DependencyProperty.Register("Orientation",
                                                               typeof(Orientation),
                                                               typeof(VisualSeparator),
                                                               new UIPropertyMetadata(Orientation.Vertical));

            ExternalColorBrushProperty = DependencyProperty.Register("ExternalColorBrush",
                                                                     typeof(Brush),
                                                                     typeof(VisualSeparator),
                                                                     new UIPropertyMetadata(null));

            InternalColorBrushProperty = DependencyProperty.Register("InternalColorBrush",
                                                                     typeof(Brush),
                                                                     typeof(VisualSeparator),
                                                                     new UIPropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(VisualSeparator), new FrameworkPropertyMetadata(typeof(VisualSeparator)));
        }

        #region properties

        /// <summary>
        /// These wrappers only call GetValue and SetValue. XAML and bindings set the dependency
        /// property directly, so any code added to a setter here would not run for them.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty,value);
            }
        }

        public Brush ExternalColorBrush
        {
            get
            {
                return (Brush)GetValue(ExternalColorBrushProperty);
            }
            set
            {
                SetValue(ExternalColorBrushProperty, value);
            }
        }

        public Brush InternalColorBrush
        {
            get
            {
                return (Brush)GetValue(InternalColorBrushProperty);
            }
            set
            {
                SetValue(InternalColorBrushProperty, value);
            }
        }

        #endregion
    }
}
