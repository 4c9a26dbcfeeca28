/*
 * Keeps a Brush and four channel sliders in step in both directions. Assigning Brush runs
 * OnBrushChanged, which pushes each channel into its slider through the Red, Green, Blue and Alpha
 * setters while _syncingFromBrush blocks UpdateView. A slider move runs UpdateView, which rebuilds
 * the colorPicker element's brush from all four slider values. The flag is the only state shared
 * by the two paths, and it is reset in a finally block.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Logique d'interaction pour ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        /// <summary>
        /// The default is Brushes.Black, and WPF does not call OnBrushChanged for a default value,
        /// so the sliders keep their XAML values until Brush is first assigned.
        /// </summary>
        public static System.Windows.DependencyProperty BrushProperty;
        static ColorPicker()
        {
            BrushProperty = System.Windows.DependencyProperty.Register("Brush",
                                                       typeof(System.Windows.Media.SolidColorBrush),
                                                       typeof(ColorPicker),
                                                       new FrameworkPropertyMetadata(Brushes.Black, OnBrushChanged));
        }
        #region Constructor
        /// <summary>
        /// Builds the instance
        /// </summary>
        public ColorPicker()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region Public properties
        public SolidColorBrush Brush
        {
            set { base.SetValue(BrushProperty, value); }
            get { return (SolidColorBrush)base.GetValue(BrushProperty); }
        }
        /// <summary>
        /// The setter skips the slider write and UpdateView when the byte already matches; the
        /// Green, Blue and Alpha setters follow the same pattern.
        /// </summary>
        public byte Red
        {
            set
            {
                if (value != this.Red)
                {
                    SliderRed.Value = value;
                    UpdateView();
                }
            }
            get
            {
                // The cast to byte truncates the slider's double, so 127.8 reads as 127; setting
                // Red to 127 then counts as no change.
                return (byte)SliderRed.Value;
            }

        }
        public byte Green
        {
            set
            {
                if (value != this.Green)
                {
                    SliderGreen.Value = value;
                    UpdateView();
                }
            }
            get
            {
                return (byte)SliderGreen.Value;
            }

        }
        public byte Blue
        {
            set
            {
                if (value != this.Blue)
                {
                    SliderBlue.Value = value;
                    UpdateView();
                }
            }
            get
            {
                return (byte)SliderBlue.Value;
            }

        }

        public byte Alpha
        {
            set
            {
                if (value != this.Alpha)
                {
                    SliderAlpha.Value = value;
                    UpdateView();
                }
            }
            get
            {
                return (byte)SliderAlpha.Value;
            }
        }
        #endregion // Public properties

        #region Private behavior
        private bool _syncingFromBrush;

        /// <summary>
        /// Keeps the current color, overwrites all four channels with the slider values, and then
        /// assigns a new brush instead of mutating the old one. Mutating in place would throw on a
        /// frozen brush such as the Brushes.Black default.
        /// </summary>
        private void UpdateView()
        {
            if (_syncingFromBrush)
                return;
            Color c = this.colorPicker.Brush.Color;
            c.R = Red;
            c.G = Green;
            c.B = Blue;
            c.A = Alpha;
            this.colorPicker.Brush = new System.Windows.Media.SolidColorBrush(c);
        }

        /// <summary>
        /// The new value must be a non-null SolidColorBrush, because its Color is read with no
        /// check.
        /// </summary>
        private static void OnBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SolidColorBrush brush = (SolidColorBrush)e.NewValue;
            SolidColorBrush oldBrush = (SolidColorBrush)e.OldValue;
            ColorPicker colorPicker = (ColorPicker)sender;
            // Each write moves a slider; while the channels follow the new brush, the sliders'
            // ValueChanged does not rebuild Brush, so the assigned brush stays.
            colorPicker._syncingFromBrush = true;
            try
            {
                colorPicker.Red = brush.Color.R;
                colorPicker.Green = brush.Color.G;
                colorPicker.Blue = brush.Color.B;
                colorPicker.Alpha = brush.Color.A;
            }
            finally
            {
                colorPicker._syncingFromBrush = false;
            }
        }
        #endregion

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateView();
        }
    }
}
