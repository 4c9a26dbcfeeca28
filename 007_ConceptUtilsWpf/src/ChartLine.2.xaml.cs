/*
 * Plots up to five live data series as polylines on a canvas. Sliders, dependency properties and
 * mouse drags drive the time window and each serie's vertical scale. A DispatcherTimer calls
 * UpdateSeries on each tick, which locks each serie and asks it to refresh its polyline; Loaded
 * and Unloaded pause and resume that timer. Series are made with CreateSerie and then registered
 * with AddSerie, which lists them in the legend and hooks their color and bound events. The shared
 * _updatingSlider flag breaks the loop between slider ValueChanged handlers and property-changed
 * callbacks, so each change is written back only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Concept.Utils.Wpf;
using System.Windows.Input;
using Microsoft.Win32;
using System.Globalization;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Chart line, the axe x are the last RangeX ms
    /// </summary>
    public partial class ChartLine : UserControl
    {
        /// <summary>
        /// Ladder of Y ranges indexed by the Y range slider value minus one, so slider 1 gives 1
        /// and slider 7 gives ScaleY[6] = 100.
        /// </summary>
        public static int[] ScaleY = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000 };
        public static readonly DependencyProperty CommandsVisibilityProperty = DependencyProperty.Register("CommandsVisibility", typeof(Visibility), typeof(ChartLine), new PropertyMetadata(Visibility.Visible));

        #region variables
        private const int DefaultRangeX = 5000;
        private const int DefaultOffsetX = 0;
        private const int DefautlOffsetY = 0;
        private const int DefaultRefreshInterval = 10;
        private const int DefaultHmiFrequency = 100;
        /// <summary>
        /// Refresh rate in ticks per second, stored only as the timer interval. The setter clamps:
        /// below 10 gives a 100 ms interval (10 Hz), above 100 gives 10 ms (100 Hz), otherwise 1000
        /// / value with integer division, so 30 becomes 33 ms and the getter then reports
        /// Math.Round(1000 / 33) = 30. Both accessors need _timer to exist.
        /// </summary>
        public int HmiFrequency
        {
            get
            {
                return (int)Math.Round(1000 / _timer.Interval.TotalMilliseconds);
            }
            set
            {
                if (value < DefaultRefreshInterval)
                    _timer.Interval = TimeSpan.FromMilliseconds(DefaultHmiFrequency);
                else if (value > DefaultHmiFrequency)
                    _timer.Interval = TimeSpan.FromMilliseconds(DefaultRefreshInterval);
                else
                    _timer.Interval = TimeSpan.FromMilliseconds(1000 / value);
            }
        }

        private const int GridRows = 10;
        private const int GridColumns = 9;
        public const int MaxSeries = 5;
        /// <summary>
        /// Mouse position captured when a drag on the chart starts; later moves are measured
        /// against it.
        /// </summary>
        Point _lastPoint;
        Point _lastSliderValue;
        /// <summary>
        /// True from the first pressed move over a Border until the next move that is not one.
        /// </summary>
        bool _wasPressed = false;
        /// <summary>
        /// Legend entry under the last right click, used by the context menu's remove and
        /// properties items.
        /// </summary>
        ChartLineSerieName _currentSerieName;
        /// <summary>
        /// Color slot most recently chosen by CreateSerie; AddToSerieName reads it for the legend
        /// entry, so AddSerie should follow the CreateSerie that produced that serie.
        /// </summary>
        int _colorIndex;

        /// <summary>
        /// Palette indexed by color slot; CreateSerie reads entries 0 to MaxSeries - 1.
        /// </summary>
        public Color[] SerieColors { get; set; }

        #endregion

        #region field
        DispatcherTimer _timer;
        List<ChartLineSerie> _series;

        /// <summary>
        /// Set while code writes slider values or the axis properties itself, so the resulting
        /// ValueChanged handlers and property callbacks do not write the value back again.
        /// </summary>
        bool _updatingSlider;
        /// <summary>
        /// Lines drawn by the last DrawGrid, kept so the next DrawGrid can take them off the
        /// canvas.
        /// </summary>
        List<Line> _gridLines;
        /// <summary>
        /// Whether the timer was running at Unloaded, so Loaded restarts it only in that case.
        /// </summary>
        private bool _resumeOnLoad;
        Brush DefaultGridBrush = Brushes.Gray;
        /// <summary>
        /// One flag per color slot; CreateSerie sets it and RemoveSerie clears it through the slot
        /// stored in the polyline's Tag.
        /// </summary>
        bool[] SerieColorsUsed = new bool[MaxSeries];

        /// <summary>
        /// Visible time window in milliseconds as computed by UpdateAxis: _maxX is OffsetX and
        /// _minX lies RangeX before it.
        /// </summary>
        double _minX, _maxX;

        #endregion

        #region Property
        /// <summary>
        /// Constructor
        /// </summary>
        public ChartLine()
        {
            _series = new List<ChartLineSerie>();
            _gridLines = new List<Line>();

            SerieColors = new Color[] { Color.FromArgb(255, 84, 121, 255), Color.FromArgb(255, 48, 255, 93), Color.FromArgb(255, 240, 3, 255), Color.FromArgb(255, 255, 198, 0), Color.FromArgb(255, 22, 230, 249) };

            InitializeComponent();

            // These run the property callbacks while _timer is still null, so UpdateSeries skips
            // its refresh. OffsetX and OffsetY set to 0 equal the default and raise no callback,
            // which is why UpdateSliders is called explicitly afterwards.
            RangeX = DefaultRangeX;
            OffsetX = DefaultOffsetX;
            OffsetY = DefautlOffsetY;

            UpdateSliders();

            GridBrush = DefaultGridBrush;

            _timer = new DispatcherTimer();
            // HmiFrequency writes _timer.Interval, so it must come after the timer is created.
            HmiFrequency = DefaultHmiFrequency;

            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Start();
            // A control taken out of the visual tree stops refreshing; when loaded again it
            // resumes only if it was running, so a chart paused with Stop stays paused.
            Unloaded += (s, e) => { _resumeOnLoad = _timer.IsEnabled; _timer.Stop(); };
            Loaded += (s, e) => { if (_resumeOnLoad) { _resumeOnLoad = false; _timer.Start(); } };


            // Needs the two list boxes created by InitializeComponent.
            InitializeOutOfBound();

            // The preview event lets the chart see the drag even when a child element handles the
            // move.
            PreviewMouseMove += new MouseEventHandler(chart_MouseMove);
        }

        /// <summary>
        /// Vertical drag: while the left button is held over a Border, the Y offset slider follows
        /// the mouse, one slider step per tenth of the chart height. With a 400 px chart, dragging
        /// up 80 px from the start adds 2 to the slider value captured at the start. Any move
        /// without the button, or over another element, ends the drag.
        /// </summary>
        void chart_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Border && e.LeftButton == MouseButtonState.Pressed) 
            {
                Point actual = e.GetPosition(this);

                if (_wasPressed)
                {
                    // Translate the Y offset
                    sliderOffsetY.Value = _lastSliderValue.Y + ((_lastPoint.Y - actual.Y) / (chart.ActualHeight / 10));
                }
                else
                {
                    // The first pressed move only records the anchor; the slider moves from the
                    // second move on.
                    _lastPoint = actual;
                    _lastSliderValue.X = sliderOffsetX.Value;
                    _lastSliderValue.Y = sliderOffsetY.Value;

                    _wasPressed = true;
                }
            } 
            else
            {
                _wasPressed = false;
            }
        }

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

        public Visibility CommandsVisibility
        {
            get { return (Visibility)GetValue(CommandsVisibilityProperty); }
            set { SetValue(CommandsVisibilityProperty, value); }
        }

        #endregion

        #region Break
        public void Break()
        {
            _timer.Stop();
        }
        #endregion

        #region Start
        public void Start()
        {
            _timer.Start();
        }
        #endregion

        #region CreateSerie
        /// <summary>
        /// Allocates the polyline and a free color slot but does not register the serie; the caller
        /// passes the result to AddSerie, which adds it to Series. Returns null once MaxSeries
        /// series are registered. The slot search starts at the last chosen slot and wraps at
        /// MaxSeries, and the slot goes in the polyline's Tag so RemoveSerie can free it.
        /// </summary>
        public ChartLineSerie CreateSerie(
            string path,
            Queue<ChartLinePoint> collection, Mutex mutex)
        {
            if (_series.Count < MaxSeries)
            {
                Polyline polyline = new Polyline();

                //SerieColors maximum equals MaxSeries;
                while (SerieColorsUsed[_colorIndex])
                {
                    _colorIndex++;
                    if (_colorIndex >= MaxSeries)
                        _colorIndex = 0;
                }

                polyline.Stroke = new SolidColorBrush(SerieColors[_colorIndex]);
                polyline.StrokeThickness = 2;
                polyline.FillRule = FillRule.EvenOdd;
                polyline.Tag = _colorIndex;
                SerieColorsUsed[_colorIndex] = true;

                chart.Children.Add(polyline);
                
                return new ChartLineSerie(path, this, polyline);
            }
            return null;
        }
        #endregion

        #region RemoveSerie
        /// <summary>
        /// Adds the serie to Series, then adds and selects a legend entry with the color slot of
        /// the latest CreateSerie, then subscribes to its color and bound events.
        /// </summary>
        public void AddSerie(ChartLineSerie serie)
        {
            _series.Add(serie);
            AddToSerieName(serie);
            AddToOutOfBound(serie);
            serie.ColorChanged += new EventHandler(serie_ColorChanged);
        }

        /// <summary>
        /// Repaints the Y swatches with the selected serie's color, whichever serie raised the
        /// event.
        /// </summary>
        void serie_ColorChanged(object sender, EventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(((ChartLineSerieName)serieName.SelectedItem).Serie.Color);
            rectOffsetY.Fill = brush;
            rectRangeY.Fill = brush;
        }

        public void RemoveSerie(ChartLineSerie serie)
        {
            int previousIndex;

            previousIndex = serieName.SelectedIndex;
            // The selection moves one entry up from the current one, clamped to 0: index 2 becomes
            // 1, while 0 or -1 (nothing selected) become 0.
            previousIndex = previousIndex < 1 ? 0 : previousIndex - 1;

            chart.Children.Remove(serie.Polyline);
            // Frees the color slot so a later CreateSerie can reuse it.
            SerieColorsUsed[(int)serie.Polyline.Tag] = false;

            _series.Remove(serie);
            UpdateLegend();

            // Selection is restored only while entries remain.
            if (serieName.Items.Count > 0)
                serieName.SelectedIndex = previousIndex;

            if (SerieRemoved != null)
                SerieRemoved(this, new ChartLineSerieRemoveEventArgs(serie.Path));

            // Unsubscribing with fresh delegates works because delegates with the same target and
            // method compare equal. Clearing both bound lists last drops any warning the serie
            // still showed.
            serie.ColorChanged -= new EventHandler(serie_ColorChanged);
            serie.UnderBoundChanged -= new EventHandler(serie_UnderBoundChanged);
            serie.OverBoundChanged -= new EventHandler(serie_OverBoundChanged);
            ManageOutOfBound(false, _serieOverBounds, serie);
            ManageOutOfBound(false, _serieUnderBounds, serie);
        }

        #endregion

        #region UpdateChart
        public IEnumerable<ChartLineSerie> Series
        {
            get
            {
                return _series;
            }
        }

        /// <summary>
        /// Rafraichissement des données affichées.
        /// </summary>
        /// <param name="updatePoints">signifie que l'ensemble des points doivent être recalculés (sur le déplacement des axes X, ou leur zoom).</param>
        private void UpdateSeries(bool updatePoints)
        {
            // The | operator binds tighter than &&, so this reads _timer != null && (IsEnabled |
            // updatePoints); the null check covers property callbacks during construction, before
            // the timer exists. Each Refresh runs under a lock on the serie, excluding any other
            // code that locks the same object, and is told whether the timer is running.
            if (_timer != null && _timer.IsEnabled | updatePoints)
            {
                foreach (ChartLineSerie serie in Series)
                {
                    lock (serie)
                    {
                        serie.Refresh(_timer.IsEnabled);
                    }
                }
            }
        }

        #endregion
        #region event

        /// <summary>
        /// Ticks pass true, so each tick refreshes every serie.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            UpdateSeries(true);
        }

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

        public event EventHandler<ChartLineSerieRemoveEventArgs> SerieRemoved;

        /// <summary>
        /// Removes legend entries whose serie is no longer in Series, walking backwards so a
        /// removal does not shift entries still to be visited.
        /// </summary>
        public void UpdateLegend()
        {
            for (int i = serieName.Items.Count - 1; i >= 0; i--)
            {
                ChartLineSerieName serieItem = (ChartLineSerieName)serieName.Items[i];

                if (!_series.Contains(serieItem.Serie))
                {
                    serieName.Items.Remove(serieItem);
                }
            }
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveCurrentItem();
        }

        /// <summary>
        /// Remove actual item
        /// </summary>
        private void RemoveCurrentItem()
        {
            if (_currentSerieName != null)
            {
                RemoveSerie(_currentSerieName.Serie);
                _currentSerieName = null;
            }
        }

        /// <summary>
        /// A right click on a legend row records its entry for the context menu's remove and
        /// properties items.
        /// </summary>
        private void StackPanel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChartLineSerieName serieName = (ChartLineSerieName)((Grid)sender).DataContext;
            _currentSerieName = serieName;
        }

        #endregion slider

        #region UpdateSlider

        /// <summary>
        /// Update Sliders from a non fonction variable
        /// </summary>
        public void UpdateSliders()
        {
            // The flag keeps the four slider ValueChanged handlers from writing the values back
            // into the properties they were read from.
            _updatingSlider = true;
            UpdateSliderRangeX();
            UpdateSliderRangeY();
            UpdateSliderOffsetX();
            UpdateSliderOffsetY();
            _updatingSlider = false;
        }

        private void UpdateTextBoxCustomFactor()
        {
            // With no selected serie there is nothing to show; the Y controls are disabled in that
            // state.
            if (serieName.SelectedIndex == -1)
                return;

            // Invariant culture matches the parser in UpdateCustomFactor, so the text round-trips
            // whatever the user's culture.
            if (TextBoxCustomFactor != null)
                TextBoxCustomFactor.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY.ToString(CultureInfo.InvariantCulture);
        }

        private void UpdateTextBoxCustomOffset()
        {
            if (serieName.SelectedIndex == -1)
                return;

            if (TextBoxCustomOffset != null)
                TextBoxCustomOffset.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY.ToString(CultureInfo.InvariantCulture);
        }

        private void UpdateSliderRangeX()
        {
            if (sliderRangeX != null)
                sliderRangeX.Value = ValueToSlider(RangeX, true, false);
        }

        private void UpdateSliderRangeY()
        {
            if (serieName.SelectedIndex == -1)
                return;

            // ValueToSlider returns a ScaleY index and SliderToValue subtracts 1, hence the +1:
            // RangeY 100 is index 6, slider 7, and back to ScaleY[6] = 100.
            if (sliderRangeY != null)
                sliderRangeY.Value = ValueToSlider((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY, false, false) + 1;
        }

        private void UpdateSliderOffsetX()
        {
            // The X offset slider reads seconds shifted so its Maximum stands for offset 0; with a
            // Maximum of 60, OffsetX of -10000 ms puts the slider at 50.
            if (sliderOffsetX != null)
                sliderOffsetX.Value = ValueToSlider(OffsetX, true, true) + sliderOffsetX.Maximum;
        }

        private void UpdateSliderOffsetY()
        {
            if (serieName.SelectedIndex == -1)
                return;

            // The Y offset slider counts tenths of the selected serie's RangeY from the middle of
            // its scale; see ValueToSlider.
            if (sliderOffsetY != null)
                sliderOffsetY.Value = ValueToSlider((serieName.SelectedItem as ChartLineSerieName).Serie.OffsetY, false, true);
        }

        #endregion

        #region Axis
        public Brush GridBrush
        {
            get;
            set;
        }

        /// <summary>
        /// Mise à jour du graphique
        /// </summary>
        private void UpdateChartLayout()
        {
            // Runs on load and on resize, since the grid and the polylines depend on the chart's
            // actual size.
            UpdateAxis();
            DrawGrid();
            UpdateSeries(true);
        }

        /// <summary>
        /// Dessine la grille
        /// </summary>
        private void DrawGrid()
        {
            // Old grid lines leave the canvas before rebuilding, so only the current set is shown.
            foreach (Line line in _gridLines)
                chart.Children.Remove(line);
            _gridLines.Clear();


            // factorY maps 200 units onto the chart height, and the Y axis sits at (100 + OffsetY)
            // units. With a 400 px chart, factorY is 2; OffsetY 0 gives yAxisPosition 200, the
            // middle, and OffsetY 50 gives 100.
            double factorY = ChartHeight / (GridRows * 20);
            double yAxisPosition = ChartHeight - (((GridRows * 10) + OffsetY) * factorY);

            double spaceY = (ChartHeight / GridRows);
            double gridY = yAxisPosition;

            // With zero height the while loop would never end and the modulo would give NaN.
            // Otherwise gridY is made nonnegative, then reduced into [0, spaceY): yAxisPosition
            // 100 with spaceY 40 gives 20, so rows fall at 20, 60, 100, ..., 380 and one lands on
            // the axis.
            if (spaceY != 0)
            {
                while (gridY < 0)
                    gridY += spaceY;
                gridY %= spaceY;
            }

            //grille sur l'axe Y
            for (int i = 0; i < GridRows; i++)
            {
                Line line = new Line();
                line.Stroke = GridBrush;

                // The row within 2 px of the axis is drawn as a solid 1 px line; the others are
                // thin dashes.
                if (Math.Abs(gridY - yAxisPosition) > 2)
                {
                    line.StrokeThickness = 0.5;
                    line.StrokeDashArray = new DoubleCollection(new double[] { 4, 4 });
                    line.StrokeDashCap = PenLineCap.Flat;
                }
                else
                    line.StrokeThickness = 1;

                // Rows are placed at ChartHeight - gridY, so the axis row is drawn (100 + OffsetY)
                // * factorY from the top, 300 px in the example above.
                line.Y1 = ChartHeight - gridY;
                line.Y2 = ChartHeight - gridY;
                line.X1 = 0;
                line.X2 = chart.ActualWidth;

                chart.Children.Add(line);

                _gridLines.Add(line);

                gridY += spaceY;
            }

            // The width is split into GridColumns + 1 parts, so the 9 vertical lines fall inside
            // the chart and none on its edges; a 500 px width puts them at 50 to 450.
            double spaceX = (chart.ActualWidth / (GridColumns + 1));

            //grille sur l'axe X
            for (int i = 1; i <= GridColumns; i++)
            {
                double gridX = i * spaceX;
                Line line = new Line();
                line.Stroke = GridBrush;
                line.StrokeThickness = 1;
                line.StrokeDashArray = new DoubleCollection(new double[] { 2, 2 });
                line.StrokeDashCap = PenLineCap.Flat;

                line.Y1 = 0;
                line.Y2 = chart.ActualHeight;
                line.X1 = gridX;
                line.X2 = gridX;

                chart.Children.Add(line);

                _gridLines.Add(line);

                // A 10 px solid tick centred on the drawn axis row marks each column.
                line = new Line();
                line.Stroke = GridBrush;
                line.StrokeThickness = 1;

                line.Y1 = ChartHeight - yAxisPosition - 5;
                line.Y2 = ChartHeight - yAxisPosition + 5;
                line.X1 = gridX;
                line.X2 = gridX;

                chart.Children.Add(line);
                _gridLines.Add(line);

            }
        }


        private void myGrid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateChartLayout();
        }

        private void myGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartLayout();
        }

        /// <summary>
        /// Mise à jour des labels des axes de la timeline.
        /// </summary>
        private void UpdateAxis()
        {
            // Labels show the window in seconds with one decimal, formatted in the current
            // culture; OffsetX -2000 with RangeX 5000 gives -7.0 and -2.0.
            string formatX = "0.0";
            _maxX = OffsetX;
            _minX = _maxX - RangeX;

            labelXMin.Content = (_minX / 1000).ToString(formatX);
            labelXMax.Content = (_maxX / 1000).ToString(formatX);

            UpdateSeries(true);
        }

        #endregion

        #region Lines
        /// <summary>
        /// Callbacks run only when the value changes. Each updates the axis and, unless a slider
        /// handler set the flag, moves the matching slider to the new value.
        /// </summary>
        public static readonly DependencyProperty RangeXProperty =
            DependencyProperty.Register("RangeX", typeof(double), typeof(ChartLine),
            new PropertyMetadata(new PropertyChangedCallback((sender, e) =>
            {
                ChartLine scope = sender as ChartLine;
                if (scope != null)
                {
                    scope.UpdateAxis();

                    if (!scope._updatingSlider)
                    {
                        scope._updatingSlider = true;
                        scope.UpdateSliderRangeX();
                        scope._updatingSlider = false;
                    }
                }
            })));

        /// <summary>
        /// Amplitude de la dimension X
        /// </summary>
        public double RangeX
        {
            get { return (double)GetValue(RangeXProperty); }
            set { SetValue(RangeXProperty, value); }
        }

        /// <summary>
        /// Unlike the X properties, a change here also redraws the grid.
        /// </summary>
        public static readonly DependencyProperty RangeYProperty =
            DependencyProperty.Register("RangeY", typeof(double), typeof(ChartLine),
            new PropertyMetadata(new PropertyChangedCallback((sender, e) =>
            {
                ChartLine scope = sender as ChartLine;
                if (scope != null)
                {
                    scope.UpdateAxis();
                    scope.DrawGrid();

                    if (!scope._updatingSlider)
                    {
                        scope._updatingSlider = true;
                        scope.UpdateSliderRangeY();
                        scope._updatingSlider = false;
                    }
                }
            })));

        public static readonly DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(double), typeof(ChartLine),
            new PropertyMetadata(new PropertyChangedCallback((sender, e) =>
            {
                ChartLine scope = sender as ChartLine;
                if (scope != null)
                {
                    scope.UpdateAxis();

                    if (!scope._updatingSlider)
                    {
                        scope._updatingSlider = true;
                        scope.UpdateSliderOffsetX();
                        scope._updatingSlider = false;
                    }
                }
            })));

        /// <summary>
        /// Grid row positions depend on OffsetY, so the grid is rebuilt. The slider synced here is
        /// the Y offset slider, read from the selected serie rather than from this property.
        /// </summary>
        public static readonly DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(double), typeof(ChartLine),
            new PropertyMetadata(new PropertyChangedCallback((sender, e) =>
            {
                ChartLine scope = sender as ChartLine;
                if (scope != null)
                {
                    scope.UpdateAxis();
                    scope.DrawGrid();

                    if (!scope._updatingSlider)
                {
                        scope._updatingSlider = true;
                        scope.UpdateSliderOffsetY();
                        scope._updatingSlider = false;
                }
            }
            })));

        /// <summary>
        /// Temps du décalage à gauche du graphique par rapport à l'actuel temps de référence en millisecondes.
        /// </summary>
        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            set { SetValue(OffsetXProperty, value); }
        }

        /// <summary>
        /// Valeur du décalage en axe Y
        /// </summary>
        public double OffsetY 
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, value); }
        }

        /// <summary>
        /// Raised only after the user moves a slider; setting the properties from code does not
        /// raise it.
        /// </summary>
        public event EventHandler LayoutChanged;

        private void DoLayoutChanged()
        {
            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }

        #endregion

        #region RangeXEvents
        /// <summary>
        /// The flag is set before RangeX is assigned so the RangeX callback leaves the slider
        /// alone.
        /// </summary>
        private void sliderRangeX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingSlider)
            {
                _updatingSlider = true;
                RangeX = SliderToValue(sliderRangeX.Value, true, false);
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        private void sliderRangeY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Without a selected serie there is no target; the null check covers calls made before
            // serieName is set.
            if (serieName == null || serieName.SelectedIndex == -1)
                return;

            if (!_updatingSlider)
            {
                // The offset is recomputed too because one offset step is RangeY / 10: a slider
                // one step above centre meant 10 with RangeY 100 and means 20 with RangeY 200.
                _updatingSlider = true;

                (serieName.SelectedItem as ChartLineSerieName).Serie.RangeY = SliderToValue(sliderRangeY.Value, false, false);
                (serieName.SelectedItem as ChartLineSerieName).Serie.OffsetY = SliderToValue(sliderOffsetY.Value, false, true);

                UpdateTraceLabel(true, false);

                UpdateAxis();
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        private void sliderOffsetX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_updatingSlider)
            {
                _updatingSlider = true;
                // Slider position minus its Maximum is in seconds, so the rightmost position is
                // offset 0 and every other position is a negative offset in milliseconds.
                OffsetX = SliderToValue(sliderOffsetX.Value - sliderOffsetX.Maximum, true, true);
                DoLayoutChanged();
                _updatingSlider = false;
            }
        }

        private void sliderOffsetY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (serieName == null || serieName.SelectedIndex == -1)
                return;

            if (!_updatingSlider)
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
        /// Three mappings: X sliders go from seconds to milliseconds; the Y range slider is a
        /// 1-based index into ScaleY; the Y offset slider counts RangeY / 10 steps from the centre
        /// (Maximum + 1) / 2, truncated toward zero. With Maximum 20 (centre 10.5) and RangeY 100,
        /// slider 12 gives (int)1.5 = 1, so 10, and slider 9 gives (int)-1.5 = -1, so -10. The
        /// offset case needs a selected serie.
        /// </summary>
        private double SliderToValue(double slider, bool axisX, bool offset)
        {
            if (axisX)
                return slider * 1000;
            else if (!offset)
                return ScaleY[(int)(slider - 1)];
            else 
                return ((int)(slider - ((sliderOffsetY.Maximum + 1) / 2))) * ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY / 10);
        }

        /// <summary>
        /// Inverse of SliderToValue. The range case returns the index of the first ScaleY entry at
        /// or above the value, and a value above 50000 falls through to 1. The offset case divides
        /// by the step and adds the centre without truncating, and returns 0 when RangeY is 0
        /// instead of dividing by zero.
        /// </summary>
        private double ValueToSlider(double value, bool axisX, bool offset)
        {
            if (axisX)
                return value / 1000;
            else if (!offset)
            {
                for (int i = 0; i < ScaleY.Count(); i++)
                {
                    if (value <= ScaleY[i])
                        return i;
                }
            }
            else 
            {
                if ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY != 0)
                    return (value / ((serieName.SelectedItem as ChartLineSerieName).Serie.RangeY / 10)) + ((sliderOffsetY.Maximum + 1) / 2);
                else
                    return 0;
            }
            return 1;
        
        }

        private void TextBoxFactor_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateCustomFactor();
        }

        private void TextBoxCustomOffset_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateCustomOffset();
        }

        /// <summary>
        /// Return commits the value just as losing focus does.
        /// </summary>
        private void TextBoxFactor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                UpdateCustomFactor();
        }

        private void TextBoxCustomOffset_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                UpdateCustomOffset();
        }

        /// <summary>
        /// Needs a selected serie, since the text box is disabled when none is selected. Invalid
        /// text shows an error and puts the serie's current factor back in the box.
        /// </summary>
        private void UpdateCustomFactor()
        {
            double factor;
            if (double.TryParse(TextBoxCustomFactor.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out factor))
                (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY = factor;
            else
            {
                ConceptMessage.ShowError(String.Format("The factor must be a double. \"{0}\" is not valid.", TextBoxCustomFactor.Text));
                TextBoxCustomFactor.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomFactorY.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Same parsing and recovery as UpdateCustomFactor, applied to the serie's CustomOffsetY.
        /// </summary>
        private void UpdateCustomOffset()
        {
            double customOffset;
            if (double.TryParse(TextBoxCustomOffset.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out customOffset))
                (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY = customOffset;
            else
            {
                ConceptMessage.ShowError(String.Format("The custom offset must be a double. \"{0}\" is not valid.", TextBoxCustomOffset.Text));
                TextBoxCustomOffset.Text = (serieName.SelectedItem as ChartLineSerieName).Serie.CustomOffsetY.ToString(CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Legend
        /// <summary>
        /// The new entry gets the color slot of the latest CreateSerie and becomes selected; the
        /// fallback to 0 covers a selection that did not take.
        /// </summary>
        void AddToSerieName(ChartLineSerie serie)
        {
            serieName.Items.Add(new ChartLineSerieName(serie, _colorIndex));
            serieName.SelectedIndex = serieName.Items.Count - 1;

            if (serieName.SelectedIndex == -1)
                serieName.SelectedIndex = 0;
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = (Rectangle)sender;
            ChartLineSerieName serieName = rectangle.DataContext as ChartLineSerieName;
            ShowLegendProperties(serieName);
        }

        /// <summary>
        /// Opens the editor modally. On cancel the entry's color and OffsetY are restored from the
        /// values saved before; on OK DoColorChanged is raised so serie_ColorChanged repaints the
        /// swatches.
        /// </summary>
        private void ShowLegendProperties(ChartLineSerieName serieName)
        {
            if (serieName != null)
            {
                ChartLegendEditor editor = new ChartLegendEditor();
                editor.SerieLegend = serieName;

                SolidColorBrush oldBrush = serieName.Brush;
                double oldRangeY = serieName.OffsetY;

                if (ModalHelper.Show(editor, "Configure the serie") != true)
                {
                    serieName.Brush.Color = oldBrush.Color;
                    serieName.OffsetY = oldRangeY;
                }
                else
                    serieName.Serie.DoColorChanged();
            }
        }

        private void MenuItemProperties_Click(object sender, RoutedEventArgs e)
        {
            ShowLegendProperties(_currentSerieName);
        }

        /// <summary>
        /// Y sliders and custom boxes are usable only with a selected serie. The slider setters
        /// below run outside _updatingSlider, so a slider whose value changes fires its
        /// ValueChanged handler, which writes that value back to the selected serie.
        /// </summary>
        private void serieName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool enable = serieName.SelectedIndex != -1;
            
            sliderRangeY.IsEnabled = enable;
            sliderOffsetY.IsEnabled = enable;
            TextBoxCustomFactor.IsEnabled = enable;
            TextBoxCustomOffset.IsEnabled = enable;

            UpdateTextBoxCustomFactor();
            UpdateTextBoxCustomOffset();
            UpdateSliderOffsetY();
            UpdateSliderRangeY();

            UpdateTraceLabel(enable, false);
        }

        /// <summary>
        /// The range label is one grid division, RangeY / 10 (RangeY 100 shows 10.0); the offset
        /// label counts divisions, OffsetY divided by that (OffsetY 30 shows 3). With onlyText
        /// false the swatches are repainted too. isEnabled true needs a selected serie.
        /// </summary>
        private void UpdateTraceLabel(bool isEnabled, bool onlyText)
        {
            if (isEnabled)
            {
                double range = (((ChartLineSerieName)serieName.SelectedItem).Serie.RangeY / 10);
                labelRangeY.Content = string.Format("{0}", range.ToString("0.0"));
                labelOffsetY.Content = string.Format("{0}", (((ChartLineSerieName)serieName.SelectedItem).Serie.OffsetY / range).ToString("0"));

                //Update Color
                if (!onlyText)
                {
                    SolidColorBrush brush = new SolidColorBrush(((ChartLineSerieName)serieName.SelectedItem).Serie.Color);
                    rectOffsetY.Fill = brush;
                    rectRangeY.Fill = brush;
                }
            }
            else
            {
                labelRangeY.Content = string.Empty;
                labelOffsetY.Content = string.Empty;
            }
        }

        #endregion

        #region  OutOfBound

        /// <summary>
        /// Series currently above or below their bounds, bound to the two list boxes;
        /// ManageOutOfBound keeps each serie at most once per list.
        /// </summary>
        ObservableCollection<ChartLineOutOfBound> _serieOverBounds;
        ObservableCollection<ChartLineOutOfBound> _serieUnderBounds;

        private void InitializeOutOfBound()
        {
            _serieOverBounds = new ObservableCollection<ChartLineOutOfBound>();
            _serieUnderBounds = new ObservableCollection<ChartLineOutOfBound>();

            listboxOverBounds.ItemsSource = _serieOverBounds;
            listboxUnderBounds.ItemsSource = _serieUnderBounds;
        }

        private void AddToOutOfBound(ChartLineSerie serie)
        {
            serie.UnderBoundChanged += new EventHandler(serie_UnderBoundChanged);
            serie.OverBoundChanged += new EventHandler(serie_OverBoundChanged);
        }

        void serie_UnderBoundChanged(object sender, EventArgs e)
        {
            ChartLineSerie serie = sender as ChartLineSerie;
            if (serie != null)
                ManageOutOfBound(serie.IsUnderBound, _serieUnderBounds, serie);
        }

        void serie_OverBoundChanged(object sender, EventArgs e)
        {
            ChartLineSerie serie = sender as ChartLineSerie;
            if (serie != null)
                ManageOutOfBound(serie.IsOverBound, _serieOverBounds, serie);
        }

        /// <summary>
        /// Keeps membership in step with the flag: true adds an entry if the serie has none, false
        /// removes its entry if it has one. Entries are matched by reference on Serie.
        /// </summary>
        private void ManageOutOfBound(bool isOutOfBound, ObservableCollection<ChartLineOutOfBound> serieOutOfBound, ChartLineSerie serie)
        {
            if (isOutOfBound)
            {
                bool found = false;
                foreach (ChartLineOutOfBound b in serieOutOfBound)
                {
                    if (b.Serie == serie)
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
                //Find the serie
                ChartLineOutOfBound item = null;
                foreach (ChartLineOutOfBound b in serieOutOfBound)
                {
                    if (b.Serie == serie)
                    {
                        item = b;
                        break;
                    }
                }

                if (item != null)
                    serieOutOfBound.Remove(item);

            }
        }
        #endregion

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Created on first access. Running disables Play and Export and enables Pause, and
        /// CanExecute is denied while Play is disabled, so the button states double as the command
        /// state.
        /// </summary>
        WpfCommand _commandStart;
        public WpfCommand CommandStart
        {
            get
            {
                if (_commandStart == null)
                {
                    _commandStart = new WpfCommand();
                    _commandStart.Executed += delegate
                    {
                        Start();
                        buttonExport.IsEnabled = false;
                        buttonPlay.IsEnabled = false;
                        buttonPause.IsEnabled = true;
                    };
                    _commandStart.CanExecuteChecking += (object sender, CancelEventArgs<object> e) => e.Cancel = ! buttonPlay.IsEnabled;
                }
                return _commandStart;
            }
        }   

        /// <summary>
        /// Stopping enables Play and Export and disables Pause; together with Start, this makes
        /// export reachable only while the chart is stopped.
        /// </summary>
        WpfCommand _commandStop;
        public WpfCommand CommandStop
        {
            get
            {
                if (_commandStop == null)
                {
                    _commandStop = new WpfCommand();
                    _commandStop.Executed += delegate
                    {
                        Break();
                        buttonExport.IsEnabled = true;
                        buttonPlay.IsEnabled = true;
                        buttonPause.IsEnabled = false;
                    };
                    _commandStop.CanExecuteChecking += (object sender, CancelEventArgs<object> e) => e.Cancel = ! buttonPause.IsEnabled;
                }
                return _commandStop;
            }
        }

        WpfCommand _commandExport;
        public WpfCommand CommandExport
        {
            get
            {
                if (_commandExport == null)
                {
                    _commandExport = new WpfCommand();
                    _commandExport.Executed += delegate
                    {
                        // One row per index up to the longest serie. Each serie fills two columns,
                        // time in seconds since its own first point and value, and leaves them
                        // null past its end; with 3 points and 1 point there are 3 rows, and the
                        // second serie's cells are null in rows 2 and 3.
                        CsvExport export = new CsvExport();
                        {
                            int maxLenth = Series.Any() ? Series.Max(serie => serie.Points.Count()) : 0;

                            for (int i = 0; i < maxLenth; i++)
                            {
                                export.AddRow();

                                foreach (ChartLineSerie serie in Series)
                                {
                                    if (i < serie.Points.Count())
                                    {
                                        export[String.Format("Time {0}", serie.Path)] = (serie.Points.ElementAt(i).Time - serie.Points.First().Time).TotalSeconds;
                                        export[String.Format("Values {0}", serie.Path)] = serie.Points.ElementAt(i).Value;
                                    }
                                    else
                                    {
                                        export[String.Format("Time {0}", serie.Path)] = null;
                                        export[String.Format("Values {0}", serie.Path)] = null;
                                    }
                                }
                            }

                            // The data is built before the dialog opens; cancelling the dialog
                            // writes nothing.
                            SaveFileDialog saveFileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                            saveFileDialog.Filter = "Comma-separated values (*.csv)|*.csv";
                            saveFileDialog.DefaultExt = "csv";

                            if (saveFileDialog.ShowDialog() == true)
                            {
                                string filename = saveFileDialog.FileName;
                                export.ExportToFile(filename);
                            }
                        }
                    };
                    _commandExport.CanExecuteChecking += (object sender, CancelEventArgs<object> e) => e.Cancel = !buttonExport.IsEnabled;
                }
                return _commandExport;
            }
        }

        /// <summary>
        /// Each enumeration builds new items, Start, Stop, a separator and Export, all bound to the
        /// same lazily created commands.
        /// </summary>
        public IEnumerable<ApplicationFunctionItem> Toolbar
        {
            get
            {
                yield return new ApplicationFunctionCommand(new IntlText("Concept.Utils.Wpf.ChartLine.Start", "Start"), new BitmapImage(new Uri(@"pack://application:,,,/Concept.Utils.Wpf;component/Images/Play.png")), CommandStart, null);
                yield return new ApplicationFunctionCommand(new IntlText("Concept.Utils.Wpf.ChartLine.Stop", "Stop"), new BitmapImage(new Uri(@"pack://application:,,,/Concept.Utils.Wpf;component/Images/Pause.png")), CommandStop, null);
                yield return new ApplicationFunctionSeparator();
                yield return new ApplicationFunctionCommand(new IntlText("Concept.Utils.Wpf.ChartLine.Export", "Export to csv"), new BitmapImage(new Uri(@"pack://application:,,,/Concept.Utils.Wpf;component/Images/Export.png")), CommandExport, null);
            }
        }
    }
}
