/*
 * A WPF user control that plots up to five line series as polylines on the panel named chart and
 * redraws them from a DispatcherTimer. The X axis is a time window in milliseconds: OffsetX is its
 * right edge and RangeX its width. Y scaling belongs to each serie, and the sliders and text boxes
 * edit the serie selected in the legend. Dependency property callbacks and slider handlers update
 * each other, and the _updatingSlider flag stops the loop this would otherwise create. A serie is
 * built with CreateSerie, which takes a free color and adds its polyline, and is then registered
 * with AddSerie, which adds the legend entry and out-of-bound tracking; RemoveSerie undoes both.
 * Start, stop and CSV export commands switch the buttons' enabled state and are also offered as
 * toolbar items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using Concept.Utils.Wpf;
using System.Windows.Threading;
using System.Collections.ObjectModel;

using Microsoft.Win32;
using System.Globalization;
using System.Threading;
using System.Collections;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Interaction logic for ChartLine.xaml
	/// </summary>
	public partial class ChartLine : UserControl
	{
		#region Initialization

		/// <summary>
		/// Series registered through AddSerie. CreateSerie checks MaxSeries against this list, so a
		/// serie that was created but never added is not counted.
		/// </summary>
		List<ChartLineSerie> _series;
		/// <summary>
		/// Reentrancy guard. When code sets a slider, that slider's ValueChanged handler would
		/// write the value back to a property, and the property's callback would set the slider
		/// again. While the flag is true, both sides skip that write-back.
		/// </summary>
		private bool _updatingSlider;
        /// <summary>
        /// Palette slot handed out most recently. CreateSerie searches forward from it, and
        /// AddToSerieName reads it as the new legend entry's color index. Each AddSerie must
        /// therefore follow its own CreateSerie, with no other CreateSerie in between.
        /// </summary>
        private int _colorIndex;
        private System.Windows.Threading.DispatcherTimer _timer;
        /// <summary>
        /// Records whether the timer was running when the control unloaded, so that Loaded restarts
        /// it only in that case.
        /// </summary>
        private bool _resumeOnLoad;

        /// <summary>
        /// Y range steps offered by sliderRangeY. The slider is 1-based, so slider value 3 maps to
        /// ScaleY[2] = 5.
        /// </summary>
        public static int[] ScaleY = new int[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000 };

        /// <summary>
        /// In milliseconds. The axis labels and the X sliders divide by 1000, so this is a
        /// five-second window.
        /// </summary>
        private const int DefaultRangeX = 5000;
        private const int DefaultOffsetX = 0;
        private const int DefautlOffsetY = 0;
        /// <summary>
        /// The HmiFrequency setter uses these two constants both as hertz limits and as millisecond
        /// intervals. The result is a refresh rate clamped to the range 10 to 100 per second.
        /// </summary>
        private const int DefaultRefreshInterval = 10;
        private const int DefaultHmiFrequency = 100;    // Means the maximal refresh rate is 100 times per second.
        /// <summary>
        /// Ten horizontal grid lines. Nine vertical lines split the width into ten columns.
        /// </summary>
        private const int GridRows = 10;
        private const int GridColumns = 9;
        /// <summary>
        /// Matches the five entries of the default SerieColors palette and the size of
        /// SerieColorsUsed.
        /// </summary>
        public const int MaxSeries = 5;

        public static readonly DependencyProperty CommandsVisibilityProperty =
            DependencyProperty.Register("CommandsVisibility", typeof (Visibility), typeof (ChartLine), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// On change, recomputes the window and axis labels, which also refreshes the series. The
        /// slider is then moved, unless the change came from the slider itself.
        /// </summary>
        public static readonly DependencyProperty RangeXProperty
            = DependencyProperty.Register("RangeX", typeof(double), typeof(ChartLine),
                new PropertyMetadata(
                    new PropertyChangedCallback((sender, e) =>
                    {
                        ChartLine chart = sender as ChartLine;
                        if (chart != null)
                        {
                            chart.UpdateAxis();

                            if (!chart._updatingSlider)
                            {
                                chart._updatingSlider = true;
                                chart.UpdateSliderRangeX();
                                chart._updatingSlider = false;
                            }
                        }
                    })));

        /// <summary>
        /// Also redraws the grid. The per-serie sliders, however, read the selected serie's RangeY
        /// rather than this property.
        /// </summary>
        public static readonly DependencyProperty RangeYProperty
            = DependencyProperty.Register("RangeY", typeof(double), typeof(ChartLine),
                new PropertyMetadata(
                    new PropertyChangedCallback((sender, e) =>
                    {
                        ChartLine chart = sender as ChartLine;
                        if (chart != null)
                        {
                            chart.UpdateAxis();
                            chart.DrawGrid();
                            if (!chart._updatingSlider)
                            {
                                chart._updatingSlider = true;
                                chart.UpdateSliderRangeY();
                                chart._updatingSlider = false;
                            }
                        }
                    })));
        /// <summary>
        /// Same pattern as RangeX: update the axis, then sync the slider unless the slider caused
        /// the change.
        /// </summary>
        public static readonly DependencyProperty OffsetXProperty
            = DependencyProperty.Register("OffsetX", typeof(double), typeof(ChartLine),
                new PropertyMetadata(
                    new PropertyChangedCallback((sender, e) =>
                    {
                        ChartLine chart = sender as ChartLine;
                        if (chart != null)
                        {
                            chart.UpdateAxis();
                            if (!chart._updatingSlider)
                            {
                                chart._updatingSlider = true;
                                chart.UpdateSliderOffsetX();
                                chart._updatingSlider = false;
                            }
                        }
                    })));

        /// <summary>
        /// Redraws the grid because DrawGrid places the horizontal lines from this control-level
        /// OffsetY.
        /// </summary>
        public static readonly DependencyProperty OffsetYProperty
            = DependencyProperty.Register("OffsetY", typeof(double), typeof(ChartLine),
                new PropertyMetadata(
                    new PropertyChangedCallback((sender, e) =>
                    {
                        ChartLine chart = sender as ChartLine;
                        if (chart != null)
                        {
                            chart.UpdateAxis();
                            chart.DrawGrid();
                            if (!chart._updatingSlider)
                            {
                                chart._updatingSlider = true;
                                chart.UpdateSliderOffsetY();
                                chart._updatingSlider = false;
                            }
                        }
                    })));

        #endregion
        
        #region Properties        

        /// <summary>
        /// Derived from the timer interval. For example, an interval of 20 ms reads back as 50.
        /// </summary>
        public int HmiFrequency 
        {
            get 
            { 
                return (int)Math.Round(1000 / _timer.Interval.TotalMilliseconds); 
            }
            set 
            {
                // Values below 10, zero included, give 100 ms (10 Hz), and values above 100 give
                // 10 ms. Otherwise the interval uses integer division: 30 gives 33 ms, which reads
                // back as Math.Round(30.3) = 30.
                if (value < DefaultRefreshInterval)
                    _timer.Interval = TimeSpan.FromMilliseconds(DefaultHmiFrequency);
                else if (value > DefaultHmiFrequency)
                    _timer.Interval = TimeSpan.FromMilliseconds(DefaultRefreshInterval);
                else
                    _timer.Interval = TimeSpan.FromMilliseconds(1000 / value);
            }
        }

        /// <summary>
        /// Width of the visible time window, in milliseconds.
        /// </summary>
        public double RangeX 
        {
            get
            {
                return (double)GetValue(RangeXProperty);
            }
            set
            {
                SetValue(RangeXProperty, value);
            }
        }

        /// <summary>
        /// Time at the right edge of the window, in milliseconds. The window spans OffsetX - RangeX
        /// to OffsetX.
        /// </summary>
        public double OffsetX
        {
            get
            {
                return (double)GetValue(OffsetXProperty);
            }
            set
            {
                SetValue(OffsetXProperty, value);
            }
        }

        /// <summary>
        /// Vertical shift used by DrawGrid. The Y sliders and labels work on the selected serie's
        /// OffsetY instead.
        /// </summary>
        public double OffsetY
        {
            get
            {
                return (double)GetValue(OffsetYProperty);
            }
            set
            {
                SetValue(OffsetYProperty, value);
            }
        }

        /// <summary>
        /// Palette indexed by color slot. CreateSerie indexes it with slots below MaxSeries, so it
        /// must hold at least five colors.
        /// </summary>
        public Color[] SerieColors 
        {
            get;
            set;
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised after the user changes a range or offset through a slider. It is not raised when
        /// these properties are set from code.
        /// </summary>
        public event EventHandler LayoutChanged;

        private void DoLayoutChanged()
        {
            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Order matters here. _gridLines must exist before any property callback runs DrawGrid.
        /// InitializeComponent must come before the properties are set, because the callbacks use
        /// named elements. The timer is created later, which is why UpdateSeries checks _timer for
        /// null.
        /// </summary>
        public ChartLine()
        {
            _series = new List<ChartLineSerie>();
            _gridLines = new List<Line>();

            SerieColors = new Color[] {	
			                Color.FromArgb(255,84,121,255),
			                Color.FromArgb(255,48,255,93),
			                Color.FromArgb(255,240,3,255),
			                Color.FromArgb(255,255,198,0),
			                Color.FromArgb(255,22,230,249)};
            InitializeComponent();
         
			// Setting OffsetX and OffsetY to 0 matches their registered default, so WPF fires no
			// change callback for them. UpdateSliders therefore syncs all four sliders explicitly.
			RangeX = DefaultRangeX;
            OffsetX = DefaultOffsetX;
            OffsetY = DefautlOffsetY;
            UpdateSliders();
            
            // DrawGrid reads GridBrush only when it creates lines, so a later change shows up at
            // the next DrawGrid.
            GridBrush = DefaultGridBrush;

            _timer = new System.Windows.Threading.DispatcherTimer();
            // Must run after the timer exists, because the setter writes _timer.Interval.
            HmiFrequency = DefaultHmiFrequency;
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Start();
            // Stops refreshing while the control is off-screen. On reload the timer restarts only
            // if it was running before, so a chart the user paused stays paused.
            Unloaded += (s, e) => { _resumeOnLoad = _timer.IsEnabled; _timer.Stop(); };
            Loaded += (s, e) => { if (_resumeOnLoad) { _resumeOnLoad = false; _timer.Start(); } };

            InitializeOutOfBound();

            // Preview event, so a drag over a Border is seen before child elements handle the
            // mouse.
            PreviewMouseMove += new MouseEventHandler(chart_MouseMove);
        }

        Brush DefaultGridBrush = Brushes.Gray;
        /// <summary>
        /// Marks which palette slots are held by a polyline. CreateSerie sets a slot and
        /// RemoveSerie clears it.
        /// </summary>
        bool[] SerieColorsUsed = new bool[MaxSeries];
        /// <summary>
        /// Cursor position and slider values at the start of a drag.
        /// </summary>
        Point _lastPoint, _lastSliderValue;
        /// <summary>
        /// True while a left-button drag over a Border is in progress.
        /// </summary>
        bool _wasPressed;

        /// <summary>
        /// Dragging vertically shifts the selected serie's Y offset through sliderOffsetY, whose
        /// ValueChanged handler applies the change. The first pressed move records the start point,
        /// and later moves offset the slider from the start values. Any move with the button
        /// released ends the drag.
        /// </summary>
        private void chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Border)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point newPoint = e.GetPosition(this);
                    // One slider step per tenth of the chart height. For example, with a height of
                    // 400, dragging up 80 px adds 2 to the slider.
                    double ratioY = chart.ActualHeight / 10;
					if(_wasPressed)
                    {
						// Screen Y grows downward, so dragging upward increases the slider value.
						sliderOffsetY.Value = _lastSliderValue.Y + (_lastPoint.Y - newPoint.Y) / ratioY;
                    }
					else
					{
						_lastPoint = newPoint;
                        _lastSliderValue.X = sliderOffsetX.Value;
                        _lastSliderValue.Y = sliderOffsetY.Value;
						_wasPressed = true;
					}
						
                }
                else
                    _wasPressed = false;
            }
        }

        /// <summary>
        /// The panel's rendered width, which is 0 until layout has run.
        /// </summary>
        public double ChartWidth
        {
            get
            {
                return chart.ActualWidth;
            }
        }

        public double ChartHeight
        {
            get
            {
                return chart.ActualHeight;
            }
        }

        #region Commands
		public Visibility CommandsVisibility 
		{
			get
			{
				return (Visibility)GetValue(CommandsVisibilityProperty);
			}
			set
			{
				SetValue(CommandsVisibilityProperty, value);
			}
		}

        /// <summary>
        /// Stops tick-driven refreshes. The layout paths still call UpdateSeries(true), which then
        /// passes false to each serie's Refresh.
        /// </summary>
        public void Break()
		{
			_timer.Stop();
		}

        public void Start()
        {
            _timer.Start();
        }
        #endregion

        #region Serie Management

        /// <summary>
        /// Returns null once five series are registered. Otherwise it takes the first free palette
        /// slot, scanning circularly from _colorIndex: with slots 0 and 1 taken and _colorIndex at
        /// 1, it settles on 2. The polyline is added to the chart immediately, but the serie only
        /// joins _series through AddSerie.
        /// </summary>
        public ChartLineSerie CreateSerie(string path, System.Collections.Generic.Queue<ChartLinePoint> collection, Mutex mutex)
		{
			if (_series.Count >= MaxSeries)
				return null;

            
			Polyline polyline = new Polyline();

			while(SerieColorsUsed[_colorIndex])
			{
				_colorIndex++;
				if(_colorIndex >= MaxSeries)
					_colorIndex = 0;
			}

			polyline.Stroke = new SolidColorBrush(SerieColors[_colorIndex]);
			polyline.StrokeThickness = 2;
			polyline.FillRule = FillRule.EvenOdd;
			// The slot is stored as a boxed int, and RemoveSerie casts it back to free the slot.
			polyline.Tag = _colorIndex;
			SerieColorsUsed[_colorIndex] = true;
            chart.Children.Add(polyline);

            return new ChartLineSerie(path, this, polyline);
		}

        /// <summary>
        /// Appends the serie, adds and selects its legend entry, and subscribes to its color and
        /// bound events. RemoveSerie reverses every one of these steps.
        /// </summary>
        public void AddSerie(ChartLineSerie serie)
        {
            _series.Add(serie);
            AddToSerieName(serie);
            AddToOutOfBound(serie);

            serie.ColorChanged += new EventHandler(serie_ColorChanged);
        }

        /// <summary>
        /// Repaints the Y slider swatches with the color of the currently selected serie, which
        /// need not be the sender.
        /// </summary>
        void serie_ColorChanged(object sender, EventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(((ChartLineSerieName)serieName.SelectedItem).Serie.Color);
            rectOffsetY.Fill = brush;
            rectRangeY.Fill = brush;
        }

        /// <summary>
        /// Carries the removed serie's Path.
        /// </summary>
        public event EventHandler<ChartLineSerieRemoveEventArgs> SerieRemoved;

        /// <summary>
        /// Removes the polyline, frees the color slot, drops the legend entry, then unsubscribes
        /// and clears the serie from both out-of-bound lists.
        /// </summary>
        public void RemoveSerie(ChartLineSerie serie)
        {
            // Computed before removal, so selection moves to the previous entry. Selected index 3
            // becomes 2, and indexes 0 or 1 become 0.
            int effectiveIndex = serieName.SelectedIndex < 1 ? 0 : serieName.SelectedIndex - 1;

            chart.Children.Remove(serie.Polyline);
            SerieColorsUsed[(int)serie.Polyline.Tag] = false;
            _series.Remove(serie);
            UpdateLegend();

            if (serieName.Items.Count > 0)
                serieName.SelectedIndex = effectiveIndex;

            if (SerieRemoved != null)
                SerieRemoved(this,new ChartLineSerieRemoveEventArgs(serie.Path));
            
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal.
            serie.ColorChanged -= new EventHandler(serie_ColorChanged);
            serie.UnderBoundChanged -= new EventHandler(serie_UnderBoundChanged);
            serie.OverBoundChanged -= new EventHandler(serie_OverBoundChanged);
            // Clears any over- or under-bound entry, so the lists no longer show the removed
            // serie.
            ManageOutOfBound(false, _serieOverBounds, serie);
            ManageOutOfBound(false, _serieUnderBounds, serie);
        }

        public IEnumerable<ChartLineSerie> Series
        {
            get
            {
                return _series;
            }
        }

        #endregion
        
        /// <summary>
        /// Operator precedence reads this as _timer != null &amp;&amp; (IsEnabled | updatePoints).
        /// Every caller passes true, so series refresh whenever the timer exists, and Refresh is
        /// told whether the timer is running.
        /// </summary>
        void UpdateSeries(bool updatePoints)
        {
            if (_timer != null && _timer.IsEnabled | updatePoints)
            {
                foreach (var serie in Series)
                {
                    // Locks the serie object itself. Code that changes a serie's data under the
                    // same lock cannot run during Refresh.
                    lock (serie)
                        serie.Refresh(_timer.IsEnabled);
                }
            }

        }

        void timer_Tick(object sender, EventArgs e)
        {
			UpdateSeries(true);
        }

        #region Events

		/// <summary>
		/// The buttons go through the commands, so the button states and the CanExecute checks stay
		/// in step with the toolbar.
		/// </summary>
		void Run_Click(object sender, RoutedEventArgs e)
		{
            CommandStart.Execute(null);
		}

		void Stop_Click(object sender, RoutedEventArgs e)
		{
            CommandStop.Execute(null);
		}

		void Export_Click(object sender, RoutedEventArgs e)
		{
			CommandExport.Execute(null);
		}

        #endregion

        #region Datacontext

        /// <summary>
        /// Drops legend entries whose serie is no longer in _series. It walks backward so removals
        /// do not shift the indexes still to be visited.
        /// </summary>
        public void UpdateLegend()
        {
            for (int i = serieName.Items.Count - 1; i >= 0; i--)
            {
                ChartLineSerieName ls = (ChartLineSerieName)serieName.Items[i];
                if (!_series.Contains(ls.Serie))
                    serieName.Items.Remove(ls);
            }
        }

        void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveCurrentItem();
        }

        /// <summary>
        /// Acts on the entry recorded by the last right-click on a legend row.
        /// </summary>
        void RemoveCurrentItem()
        {
            if (_currentSerieName != null)
            {
                RemoveSerie(_currentSerieName.Serie);
                _currentSerieName = null;
            }
        }

        ChartLineSerieName _currentSerieName = null;

        /// <summary>
        /// Records which legend row the context menu is opening for.
        /// </summary>
        void StackPanel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChartLineSerieName ls = (ChartLineSerieName)((Grid)sender).DataContext;
            _currentSerieName = ls;
        }

        #endregion

        #region Slider Managment

        /// <summary>
        /// The flag stays set across all four updates so that no slider handler writes back into
        /// the properties.
        /// </summary>
        public void UpdateSliders()
        {
            _updatingSlider = true;
            UpdateSliderRangeX();
            UpdateSliderRangeY();
            UpdateSliderOffsetX();
            UpdateSliderOffsetY();
            _updatingSlider = false;
        }

        /// <summary>
        /// The slider works in seconds: 5000 ms shows as 5.
        /// </summary>
        void UpdateSliderRangeX()
        {
            if(sliderRangeX != null)
                sliderRangeX.Value = ValueToSlider(RangeX, true, false);
        }

        /// <summary>
        /// ValueToSlider returns a 0-based ScaleY index, and +1 makes it 1-based. RangeY 100 gives
        /// index 6 and slider 7, and SliderToValue maps 7 back to ScaleY[6] = 100.
        /// </summary>
        void UpdateSliderRangeY()
        {
            if(serieName.SelectedIndex != -1 && sliderRangeY != null)
                sliderRangeY.Value = ValueToSlider((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY, false, false) + 1;
        }

        void UpdateSliderOffsetX()
        {
            if (sliderOffsetX != null)
            {
                // Shifted so that an offset of 0 sits at the slider's Maximum. With Maximum 60,
                // OffsetX -10000 gives -10 + 60 = 50.
                sliderOffsetX.Value = ValueToSlider(OffsetX, true, true) + sliderOffsetX.Maximum;
            }
        }

        void UpdateSliderOffsetY()
        {
            // The center of the slider's range stands for a zero offset; see ValueToSlider.
            if(serieName.SelectedIndex != -1 && sliderOffsetY != null)
                sliderOffsetY.Value = ValueToSlider((serieName.SelectedItem as ChartLineSerieName).Serie.OffsetY, false, true);
        }

        #endregion

        public Brush GridBrush
        {
            get;
            set;
        }

        #region Layout

        /// <summary>
        /// Runs on load and resize. UpdateAxis already refreshes the series, then the grid is
        /// rebuilt and the series refresh once more.
        /// </summary>
        void UpdateChartLayout()
        {
            UpdateAxis();
            DrawGrid();
            UpdateSeries(true);
        }

        /// <summary>
        /// Only lines tracked in _gridLines are removed, so the series polylines stay on the panel.
        /// The horizontal lines are aligned to the offset line, which is drawn solid; the other
        /// lines are dashed.
        /// </summary>
        void DrawGrid()
        {
            foreach (Line line in _gridLines)
                chart.Children.Remove(line);
            _gridLines.Clear();

            double ratioY = ChartHeight / 200;
            // OffsetY 0 puts the offset line at mid-height, and ±100 moves it to an edge. With
            // height 400: ratioY = 2 and offsetYG = 200.
            double offsetYG = ChartHeight - (100 + OffsetY) * ratioY;

            // Show ten horizontal lines
            double multipleYG = ChartHeight / GridRows;
            double xg = offsetYG;

            // A height of 0 before layout would make the modulo NaN and leave the while loop
            // adding zero forever.
            if (multipleYG != 0)
            {
                while (xg < 0)
                    xg += multipleYG;
                // Folds the start into [0, spacing). With height 400: spacing 40, xg = 200 % 40 =
                // 0, so lines fall at 0, 40, … 360, and the one at 200 is solid.
                xg = xg % multipleYG;
            }

            for (int i = 0; i < GridRows; i++)
            {
                Line line = new Line();
                line.Stroke = GridBrush;
                if (Math.Abs(xg - offsetYG) > 2)
                {
                    line.StrokeThickness = 0.5;
                    line.StrokeDashArray = new DoubleCollection(new double[] { 4, 4 });
                    line.StrokeDashCap = PenLineCap.Flat;
                }
                else
                    line.StrokeThickness = 1;
                // xg is measured from the bottom, so it is flipped into screen coordinates.
                line.Y1 = ChartHeight - xg;
                line.Y2 = ChartHeight - xg;
                line.X1 = 0;
                line.X2 = chart.ActualWidth;
                chart.Children.Add(line);
                _gridLines.Add(line);
                xg += multipleYG;
            }

            // Show nine vertical lines
            double xlO = chart.ActualWidth / 10;

            for (int i = 1; i <= GridColumns; i++)
            {
                double xl = i * xlO;
                Line line = new Line();
                line.Stroke = GridBrush;
                line.StrokeThickness = 1;
                line.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
                line.StrokeDashCap = PenLineCap.Flat;
                line.Y1 = 0;
                line.Y2 = chart.ActualHeight;
                line.X1 = xl;
                line.X2 = xl;
                chart.Children.Add(line);
                _gridLines.Add(line);
                // A short solid tick 10 px tall where each vertical line crosses the offset line.
                line = new Line();
                line.Stroke = GridBrush;
                line.StrokeThickness = 1;
                line.Y1 = ChartHeight - offsetYG - 5;
                line.Y2 = ChartHeight - offsetYG + 5;
                line.X1 = xl;
                line.X2 = xl;
                chart.Children.Add(line);
                _gridLines.Add(line);
            }
        }

        private List<Line> _gridLines;
        /// <summary>
        /// Bounds of the visible time window in milliseconds, set by UpdateAxis.
        /// </summary>
        private double _minX;
        private double _maxX;

        private void myGrid_Loaded(object sender, RoutedEventArgs e)
        {
			UpdateChartLayout();
        }

        private void myGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartLayout();
        }

        /// <summary>
        /// With OffsetX 0 and RangeX 5000, the labels read -5.0 and 0.0 seconds.
        /// </summary>
        void UpdateAxis()
        {
            //When update the Axis it force the series to update the points
            string format = "0.0";
            _maxX = OffsetX;
            _minX = _maxX - RangeX;
            labelXMin.Content = (_minX / 1000).ToString(format);
            labelXMax.Content = (_maxX / 1000).ToString(format);

            UpdateSeries(true);
        }
		#endregion

        #region Temporary Events
        
        /// <summary>
        /// Converts the slider's seconds into milliseconds for RangeX.
        /// </summary>
        void sliderRangeX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingSlider)
            {
                _updatingSlider = true;
                RangeX = SliderToValue(sliderRangeX.Value, true, false);
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        /// <summary>
        /// Also recomputes OffsetY from the offset slider, because one offset step equals a tenth
        /// of the range. Two steps from center give 20 at range 100 and 40 at range 200.
        /// </summary>
        void sliderRangeY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (serieName != null && serieName.SelectedIndex != -1 && !_updatingSlider)
            {
                _updatingSlider = true;
                (serieName.SelectedItem as ChartLineSerieName).Serie.RangeY = SliderToValue(sliderRangeY.Value, false, false);
                (serieName.SelectedItem as ChartLineSerieName).Serie.OffsetY = SliderToValue(sliderOffsetY.Value, false, true);
                UpdateTraceLabel(true, false);
                UpdateAxis();
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        void sliderOffsetX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingSlider)
            {
                _updatingSlider = true;
                // Undoes the Maximum shift applied in UpdateSliderOffsetX before converting to
                // milliseconds.
                OffsetX = SliderToValue(sliderOffsetX.Value - sliderOffsetX.Maximum, true, true);
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        void sliderOffsetY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (serieName != null && serieName.SelectedIndex != -1 && !_updatingSlider)
            {
                _updatingSlider = true;
                (serieName.SelectedItem as ChartLineSerieName).Serie.OffsetY = SliderToValue(sliderOffsetY.Value, false, true);
                UpdateTraceLabel(true, false);
                UpdateAxis();
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        /// <summary>
        /// Inverse of ValueToSlider. X gives seconds × 1000. Y range gives ScaleY[slider - 1]. Y
        /// offset counts steps from the center, truncated toward zero, times RangeY / 10. With
        /// Maximum 20 the center is 10.5: slider 13 gives 2 steps and slider 8 gives -2.
        /// </summary>
        double SliderToValue(double slider, bool axisX, bool offset)
        {
		    if(axisX) 
			    return slider * 1000;
            if(!offset)
                return ScaleY[(int)(slider - 1)];
            
            return ((int)(slider - (sliderOffsetY.Maximum + 1) / 2))* ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY / 10);
        }

        /// <summary>
        /// For Y range, returns the first 0-based index whose scale is at least the value, falling
        /// back to 1 above 50000. For offset, a RangeY of 0 returns 0 so there is no division by
        /// zero. Value 20 with RangeY 100 gives 2 + center.
        /// </summary>
        double ValueToSlider(double value, bool axisX, bool offset)
        {
			if(axisX) 
				return value / 1000;
            if (!offset)
            {
                for (int i = 0; i < ScaleY.Count(); i++)
                {
                    if (value <= ScaleY[i])
                        return i;
                }
                return 1;
            }   
            if ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY == 0)
                return 0;
            else
                return value / ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY / 10) + (sliderOffsetY.Maximum + 1) / 2;
        }

        #endregion

        #region Custom Factor
        private void TextBoxFactor_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateCustomFactor();
        }

        private void TextBoxCustomOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateCustomOffset();
        }

        private void TextBoxFactor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateCustomFactor();            
            }
        }

        private void TextBoxCustomOffset_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpdateCustomOffset();
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so a decimal point is expected whatever the user's
        /// locale. On failure it shows an error and puts the serie's current factor back in the
        /// box. A legend selection is required.
        /// </summary>
        private void UpdateCustomFactor()
        {
            double value;
            if (double.TryParse(TextBoxCustomFactor.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY = value;
            }
            else
            {
                ConceptMessage.ShowError(String.Format("The factor must be a double. \"{0}\" is not valid.",TextBoxCustomFactor.Text));
                TextBoxCustomFactor.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void UpdateCustomOffset()
        {
            double value;
            if (double.TryParse(TextBoxCustomOffset.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY = value;
            }
            else
            {
                ConceptMessage.ShowError(String.Format("The custom offset must be a double. \"{0}\" is not valid.", TextBoxCustomOffset.Text));
                TextBoxCustomOffset.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Checks the selection and whether the text box has been assigned before reading the
        /// selected serie.
        /// </summary>
        private void UpdateTextBoxCustomFactor()
        {
            if (serieName.SelectedIndex != -1 && TextBoxCustomFactor!=null)
                TextBoxCustomFactor.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY.ToString(CultureInfo.InvariantCulture); 
        }

        private void UpdateTextBoxCustomOffset()
        {
            if (serieName.SelectedIndex != -1 && TextBoxCustomOffset != null)
                TextBoxCustomOffset.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region Legend

        /// <summary>
        /// Relies on _colorIndex still holding the slot picked by the preceding CreateSerie. The
        /// new entry becomes the selection.
        /// </summary>
        void AddToSerieName(ChartLineSerie serie)
        {
            serieName.Items.Add(new ChartLineSerieName(serie,_colorIndex));
            serieName.SelectedIndex = serieName.Items.Count - 1;
            if (serieName.SelectedIndex==-1)
                serieName.SelectedIndex = 0;
        }

        void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChartLineSerieName serieName = ((Rectangle)sender).DataContext as ChartLineSerieName;

            ShowLegendProperties(serieName);
        }

        /// <summary>
        /// Opens a modal editor bound to the legend entry. Unless the dialog returns true, the
        /// saved color and offset are put back. On OK, the serie raises ColorChanged so the slider
        /// swatches repaint.
        /// </summary>
        void ShowLegendProperties(ChartLineSerieName serieName)
        {
            if (serieName != null)
            {
                ChartLegendEditor ce = new ChartLegendEditor();
                ce.SerieLegend = serieName;

                SolidColorBrush oldBrush = serieName.Brush;
                double oldOffsetY = serieName.OffsetY;

                if (ModalHelper.Show(ce, "Configure the serie") != true)
                {
                    serieName.Brush.Color = oldBrush.Color;
                    serieName.OffsetY = oldOffsetY;
                }
                else
                {
                    serieName.Serie.DoColorChanged();
                }
            }
        }

        void MenuItemProperties_Click(object sender, RoutedEventArgs e)
        {
            ShowLegendProperties(_currentSerieName);
        }

        /// <summary>
        /// Enables the Y controls only when something is selected, then fills the text boxes,
        /// sliders and labels from the selected serie.
        /// </summary>
        void serieName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool enabled = serieName.SelectedIndex != -1;
            sliderRangeY.IsEnabled = enabled;
            sliderOffsetY.IsEnabled = enabled;
            TextBoxCustomFactor.IsEnabled = enabled;
            TextBoxCustomOffset.IsEnabled = enabled;
            UpdateTextBoxCustomFactor();
            UpdateTextBoxCustomOffset();
            UpdateSliderOffsetY();
            UpdateSliderRangeY();
            UpdateTraceLabel(enabled, false);
        }

        /// <summary>
        /// Shows the range per division and the offset in divisions. RangeY 200 with OffsetY 60
        /// shows "20.0" and "3". When onlyText is true, the swatch colors are left unchanged.
        /// </summary>
        void UpdateTraceLabel(bool isEnabled, bool onlyText)
        {
            if (isEnabled)
            {
                var sl_name = serieName.SelectedItem as ChartLineSerieName;
                double height = sl_name.Serie.RangeY / 10;
                labelRangeY.Content = string.Format("{0}",height.ToString("0.0"));
                labelOffsetY.Content = string.Format("{0}", (sl_name.Serie.OffsetY / height).ToString("0"));

                if (onlyText)
                    return;

                SolidColorBrush brush = new SolidColorBrush(sl_name.Serie.Color);
                rectOffsetY.Fill = brush;
                rectRangeY.Fill = brush;
            }
            else
            {
                labelRangeY.Content = string.Empty;
                labelOffsetY.Content = string.Empty;
            }
        }

        #endregion

        #region OutOfBound

        /// <summary>
        /// The list boxes are bound to ObservableCollections, so adding or removing entries updates
        /// them directly.
        /// </summary>
        void InitializeOutOfBound()
        {
            _serieOverBounds = new ObservableCollection<ChartLineOutOfBound>();
            _serieUnderBounds = new ObservableCollection<ChartLineOutOfBound>();

            listboxOverBounds.ItemsSource = _serieOverBounds;
            listboxUnderBounds.ItemsSource = _serieUnderBounds;
        }

        void AddToOutOfBound(ChartLineSerie serie)
        {
            serie.UnderBoundChanged += new EventHandler(serie_UnderBoundChanged);
            serie.OverBoundChanged += new EventHandler(serie_OverBoundChanged);
        }

        void serie_UnderBoundChanged(object sender, EventArgs e)
        {
            var serie = sender as ChartLineSerie;
            if (serie != null)
            {
                ManageOutOfBound(serie.IsUnderBound, _serieUnderBounds, serie);
            }
        }

        void serie_OverBoundChanged(object sender, EventArgs e)
        {
            var serie = sender as ChartLineSerie;
            if (serie != null)
            {
                ManageOutOfBound(serie.IsOverBound, _serieOverBounds, serie);
            }
        }

        /// <summary>
        /// Adds an entry when the serie is out of bound and has none yet, so entries are never
        /// duplicated. Otherwise it removes the serie's entry if one exists. Series are matched by
        /// reference.
        /// </summary>
        void ManageOutOfBound(bool isOutOfBound, ObservableCollection<ChartLineOutOfBound> serieOutOfBound, ChartLineSerie serie)
        {
            if (isOutOfBound)
            {
                bool found=false;
                foreach (var item in serieOutOfBound)
                {
                    if (item.Serie == serie)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    serieOutOfBound.Add(new ChartLineOutOfBound(serie));
            }
            else
            {
                ChartLineOutOfBound outBound=null;
                foreach (var item in serieOutOfBound)
                {
                    if (item.Serie == serie)
                    {
                        outBound = item;
                        break;
                    }
                }

                if (outBound != null)
                {
                    serieOutOfBound.Remove(outBound);
                }
            }
        }

        void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { 
        }

        private ObservableCollection<ChartLineOutOfBound> _serieOverBounds;
        private ObservableCollection<ChartLineOutOfBound> _serieUnderBounds;
        #endregion

        #region Commands
        /// <summary>
        /// Each command is created on first access, together with its handlers.
        /// </summary>
        WpfCommand _commandStart, _commandStop, _commandExport;

        /// <summary>
        /// Executing starts the timer, disables Play and Export, and enables Pause. CanExecute is
        /// refused while Play is disabled, so Start and Stop alternate.
        /// </summary>
        public WpfCommand CommandStart
        {
            get
            {
                if (_commandStart == null)
                {
                    _commandStart = new WpfCommand();

                    _commandStart.Executed += (sender, e) => 
                    {
                        Start();
                        buttonExport.IsEnabled = false;
                        buttonPlay.IsEnabled = false;
                        buttonPause.IsEnabled = true;
                    };

                    _commandStart.CanExecuteChecking += (sender, e) =>
                    {
                        e.Cancel = !buttonPlay.IsEnabled;
                    };
                }

                return _commandStart;
            }
        }

        /// <summary>
        /// Mirror of Start: stops the timer and re-enables Play and Export. It is refused while
        /// Pause is disabled.
        /// </summary>
        public WpfCommand CommandStop
        {
            get
            {
                if (_commandStop == null)
                {
                    _commandStop = new WpfCommand();

                    _commandStop.Executed += (sender, e) =>
                    {
                        Break();
                        buttonExport.IsEnabled = true;
                        buttonPlay.IsEnabled = true;
                        buttonPause.IsEnabled = false;
                    };

                    _commandStop.CanExecuteChecking += (sender, e) =>
                    {
                        e.Cancel = !buttonPause.IsEnabled;
                    };
                }

                return _commandStop;
            }
        }

        /// <summary>
        /// Export is possible only while stopped. It builds one row per point index up to the
        /// longest serie, with a Time and a Values column per serie Path. Time is in seconds from
        /// that serie's first point, and shorter series get nulls. Series that share a Path write
        /// to the same columns.
        /// </summary>
        public WpfCommand CommandExport
        {
            get
            {
                if (_commandExport == null)
                {
                    _commandExport = new WpfCommand();

                    _commandExport.Executed += (sender, e) =>
                    {
                       var csv = new CsvExport();

                       // DefaultIfEmpty(0) keeps Max from throwing when there are no series; in
                       // that case there are no rows.
                       for (int i = 0; i < Series.Select(serie => serie.Points.Count()).DefaultIfEmpty(0).Max(); i++)
                       {
                           csv.AddRow();
                           foreach (var item in Series)
                           {
                               if (i < item.Points.Count())
                               {
                                   csv[String.Format("Time {0}", item.Path)] = (item.Points.ElementAt(i).Time - item.Points.First().Time).TotalSeconds;
                                   csv[String.Format("Values {0}", item.Path)] = item.Points.ElementAt(i).Value;
                               }
                               else
                               {
                                   csv[String.Format("Time {0}", item.Path)] = null;
                                   csv[String.Format("Values {0}", item.Path)] = null;
                               }
                           }
                       }

                       var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                       dialog.Filter = "Comma-separated values (*.csv)|*.csv";
                       dialog.DefaultExt = "csv";
                       // Nothing is written if the user cancels the dialog.
                       if (dialog.ShowDialog() == true)
                       {
                           var cvsFile = dialog.FileName;
                           csv.ExportToFile(cvsFile);
                       }
                    };

                    _commandExport.CanExecuteChecking += (sender, e) =>
                    {
                        e.Cancel = !buttonExport.IsEnabled;
                    };
                }

                return _commandExport;
            }
        }

        /// <summary>
        /// Yields start, stop, a separator and export. Each enumeration builds new items and
        /// images, but they all share the same lazily created commands.
        /// </summary>
        public IEnumerable<ApplicationFunctionItem> Toolbar
        {
            get
            {
                yield return new ApplicationFunctionCommand(
                    new IntlText("Concept.Utils.Wpf.ChartLine.Start", "Start"), 
                    new BitmapImage(new Uri("pack://application:,,,/Concept.Utils.Wpf;component/Images/Play.png")),
                    CommandStart, null);
                yield return new ApplicationFunctionCommand(
                    new IntlText("Concept.Utils.Wpf.ChartLine.Stop", "Stop"), 
                    new BitmapImage(new Uri("pack://application:,,,/Concept.Utils.Wpf;component/Images/Pause.png")), 
                    CommandStop, null);
                yield return new ApplicationFunctionSeparator();
                yield return new ApplicationFunctionCommand(
                    new IntlText("Concept.Utils.Wpf.ChartLine.Export", "Export to csv"),
                    new BitmapImage(new Uri("pack://application:,,,/Concept.Utils.Wpf;component/Images/Export.png")), 
                    CommandExport, null);
            }
        }
        #endregion        
    }
}
