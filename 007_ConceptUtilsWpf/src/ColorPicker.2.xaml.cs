/*
 * Keeps a SolidColorBrush dependency property and four channel sliders in step. A brush assigned
 * from outside flows through OnBrushChanged into the Red, Green, Blue and Alpha setters. Slider
 * moves go through Slider_ValueChanged into UpdateView, which builds a new brush from the four
 * slider values. The _syncingFromBrush flag stops each direction from triggering the other.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public partial class ColorPicker : UserControl
    {
        public static DependencyProperty BrushProperty;

        /// <summary>
        /// True only while OnBrushChanged copies channels into the sliders. UpdateView checks it to
        /// skip writing a brush back.
        /// </summary>
        private bool _syncingFromBrush;

        public ColorPicker()
        {
            InitializeComponent();
        }

        static ColorPicker()
        {
            // The default Brushes.Black does not invoke OnBrushChanged, so the sliders keep their
            // initial positions until a brush is assigned.
            BrushProperty = DependencyProperty.Register("Brush", typeof(SolidColorBrush), typeof(ColorPicker)
                , new FrameworkPropertyMetadata(Brushes.Black, OnBrushChanged));
        }

        public SolidColorBrush Brush
        {
            get { return (SolidColorBrush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public byte Red
        {
            get { return (byte)SliderRed.Value; }
            set
            { 
                if (value != Red)
                {
                    SliderRed.Value = value;
                    UpdateView();
                }
            }
        }

        public byte Green
        {
            get { return (byte)SliderGreen.Value; }
            set
            {
                if (value != Green)
                {
                    SliderGreen.Value = value;
                    UpdateView();
                }
            }
        }

        public byte Blue
        {
            get { return (byte)SliderBlue.Value; }
            set
            {
                if (value != Blue)
                {
                    SliderBlue.Value = value;
                    UpdateView();
                }
            }
        }

        public byte Alpha
        {
            get { return (byte)SliderAlpha.Value; }
            set
            {
                if (value != Alpha)
                {
                    SliderAlpha.Value = value;
                    UpdateView();
                }
            }
        }

        private void UpdateView()
        {
            if (_syncingFromBrush)
                return;
            Color color = colorPicker.Brush.Color;
            color.R = Red;
            color.G = Green;
            color.B = Blue;
            color.A = Alpha;
            // A new brush is assigned instead of changing the existing one's color. The property
            // therefore sees a new value, and the frozen default Brushes.Black is never modified.
            colorPicker.Brush = new SolidColorBrush(color);
        }

        private static void OnBrushChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var newBrush = (SolidColorBrush)e.NewValue;
            var picker = (ColorPicker)sender;

            // Suppose an incoming brush is (10,20,30). Without the flag, setting Red to 10 would
            // let UpdateView write (10, old green, old blue, old alpha) back, replacing the brush
            // halfway through the copy.
            picker._syncingFromBrush = true;
            try
            {
                picker.Red = newBrush.Color.R;
                picker.Green = newBrush.Color.G;
                picker.Blue = newBrush.Color.B;
                picker.Alpha = newBrush.Color.A;
            }
            finally
            {
                // Runs in finally, so a throwing setter cannot leave UpdateView disabled.
                picker._syncingFromBrush = false;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateView();
        }
    }
}
