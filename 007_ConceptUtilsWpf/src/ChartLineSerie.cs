using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// One plotted line of a ChartLine. It keeps timestamped samples and maps them onto Polyline
    /// points on each Refresh. It raises events when points fall above or below the drawing area.
    /// </summary>
    public class ChartLineSerie : INotifyPropertyChanged
    {
        // One mean buffer : 20 seconds.
        private const int DefaultBufferTime = 20000;
        // One out of bound refresh every 200 ms.
        private const int OutOfBoundRefresh = 200;

        /// <summary>
        /// Guards _points, which AddPoint appends to and DrawSerie reads and prunes.
        /// </summary>
        private object _locker = new object();

        #region Boilerplate
        public event EventHandler ColorChanged;
        public event EventHandler CustomFactorChanged;
        public event EventHandler CustomOffsetChanged;
        public event EventHandler OffsetYChanged;
        public event EventHandler OverBoundChanged;
        public event EventHandler UnderBoundChanged;
        public event EventHandler RangeYChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public const string PathPropertyName = "Path";
        string _path;

        // Last start point, as the polyline is drawn reversed, it
        // will point to the newer value's dates.
        private DateTime _lastStartTime;
        // Full acquisitions history of a vector.
        private List<ChartLinePoint> _points;
        private double _customFactorY;
        private double _customOffsetY;
        private double _rangeY;
        private double _offsetY;

        // Is the serie out of the chart bound ?
        private double _underBound;
        /// <summary>
        /// The deepest point above the top (most negative Y) and the deepest below the bottom
        /// (largest Y beyond ChartHeight); each is 0 when no point is out that way.
        /// </summary>
        private double _overBound;
        private bool _isUnderBound;
        private bool _isOverBound;

        private UpTimer _outOfBoundTimer;
        #endregion
        #region Get/Set
        public IEnumerable<ChartLinePoint> Points { get { return _points; } }

        internal Polyline Polyline { get; private set; }
        public ChartLine ChartLine { get; internal set; }


        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                if (_path != value)
                {
                    _path = value;
                    DoPropertyChanged(PathPropertyName);
                }
            }
        }

        public double CustomFactorY
        {
            get { return _customFactorY; }
            set
            {
                _customFactorY = value;
                DoCustomFactorChanged();
            }
        }

        public double CustomOffsetY
        {
            get { return _customOffsetY; }
            set
            {
                _customOffsetY = value;
                DoCustomOffsetFactorChanged();
            }
        }

        public double OffsetY
        {
            get { return _offsetY; }
            set
            {
                _offsetY = value;
                DoOffsetChanged();
            }
        }

        public double RangeY
        {
            get { return _rangeY; }
            set
            {
                _rangeY = value; DoRangeChanged();
            }
        }

        /// <summary>
        /// In milliseconds, like DefaultBufferTime. DrawSerie drops samples older than BufferTime
        /// plus 100 ms.
        /// </summary>
        public int BufferTime { get; set; }

        /// <summary>
        /// Gets or sets the serie color.
        /// Proxy to Brush.
        /// </summary>
        public Color Color
        {
            get
            {
                // Brush must be a SolidColorBrush or this cast throws. The setter changes that
                // brush in place.
                return ((SolidColorBrush)Brush).Color;
            }
            set
            {
                ((SolidColorBrush)Brush).Color = value;
                DoColorChanged();
            }
        }

        /// <summary>
        /// The line brush.
        /// </summary>
        public Brush Brush
        {
            get { return Polyline.Stroke; }
            set { Polyline.Stroke = value; }
        }
        #endregion
        #region Events

        /// <summary>
        /// Brush and Color read straight from polyline, so it must not be null.
        /// </summary>
        public ChartLineSerie(string path, ChartLine chartline, Polyline polyline)
        {
            this.Path = path;
            this.ChartLine = chartline;
            this.Polyline = polyline;

            this.BufferTime = DefaultBufferTime;

            _points = new List<ChartLinePoint>();

            _outOfBoundTimer = new UpTimer();
            _outOfBoundTimer.Start();
            this.CustomFactorY = 1.0;
            this.CustomOffsetY = 0.0;
        }

        public void AddPoint(ChartLinePoint point)
        {
            lock (_locker)
            {
                if (point != null)
                    _points.Add(point);
            }
        }

        /// <summary>
        /// With updatePoints false the x axis stays anchored at the previous _lastStartTime, so the
        /// line does not scroll, though pruning still runs against that time.
        /// </summary>
        public void Refresh(bool updatePoints)
        {
            DrawSerie(updatePoints);
            

            // Try to update out of bound indicators every 200ms, enough for human eyes.
            if (_outOfBoundTimer.Time > OutOfBoundRefresh)
            {
                // Runs after DrawSerie because it scans the freshly built Polyline points.
                UpdateOutOfBound();
                _outOfBoundTimer.Reset();
                _outOfBoundTimer.Start();
            }
        }

        public double OverBound
        {
            get { return _overBound; }
            private set
            {
                if (_overBound != value)
                {
                    _overBound = value;
                    // Y grows downward, so only a negative minimum means a point above the top
                    // edge.
                    IsOverBound = _overBound < 0;
                }
            }
        }

        public double UnderBound
        {
            get { return _underBound; }
            private set
            {
                if (_underBound != value)
                {
                    _underBound = value;
                    IsUnderBound = _underBound > ChartLine.ChartHeight;
                }
            }
        }

        public bool IsOverBound
        {
            get { return _isOverBound; }
            private set
            {
                if (_isOverBound != value)
                {
                    _isOverBound = value;
                    if (OverBoundChanged != null)
                        OverBoundChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool IsUnderBound
        {
            get { return _isUnderBound; }
            private set
            {
                if (_isUnderBound != value)
                {
                    _isUnderBound = value;
                    if (UnderBoundChanged != null)
                        UnderBoundChanged(this, EventArgs.Empty);
                }
            }
        }
		
		// The the serie is out of bound if points values are out of chart height.
        private void UpdateOutOfBound()
        {
            // Reset on each pass so the bounds fall back to 0 once all points are inside again.
            double newUnderBound = 0;
            double newOverBound = 0;

            foreach (var v in Polyline.Points)
            {
                // Chart height point is on the bottom, so > height is under bound.
                newOverBound = v.Y < 0 ? Math.Min(newOverBound, v.Y) : newOverBound;
                // For example, ChartHeight 200 with points at Y 230 and 260 gives UnderBound 260.
                newUnderBound = v.Y > ChartLine.ChartHeight ? Math.Max(newUnderBound, v.Y) : newUnderBound;
            }
            UnderBound = newUnderBound;
            OverBound = newOverBound;
        }        
        #endregion
        #region Drawing
        // Events activators.
        internal void DoColorChanged()
        {
            if (ColorChanged != null) ColorChanged(this, EventArgs.Empty);
        }
        private void DoCustomFactorChanged()
        {
            if (CustomFactorChanged != null) CustomFactorChanged(this, EventArgs.Empty);
        }

        private void DoCustomOffsetFactorChanged()
        {
            if (CustomOffsetChanged != null) CustomOffsetChanged(this, EventArgs.Empty);
        }

        private void DoOffsetChanged()
        {
            if (OffsetYChanged != null)
                OffsetYChanged(this, EventArgs.Empty);
        }

        private void DoRangeChanged()
        {
            if (RangeYChanged != null)
                RangeYChanged(this, EventArgs.Empty);
        }

        // Repaint the serie.
        private void DrawSerie(bool updatePoint)
        {
            // Get width and height factors per unit to place points easely on the control.
            // The new control factors will apply right away to allow unit conversions.
            Polyline.Points.Clear();

            // Last start time is used as 0 in the sample time x axis. SampleAge will be < 0.
            if (updatePoint)
                _lastStartTime = DateTime.Now;

            // Pixels per millisecond. ChartWidth 400 over RangeX 10000 gives 0.04, so a sample
            // aged 2000 with OffsetX 0 lands at x = 8000 * 0.04 = 320.
            double w = ChartLine.ChartWidth / ChartLine.RangeX;
            // Pixels per value unit. ChartHeight 200 over RangeY 100 gives 2.
            double h = ChartLine.ChartHeight / RangeY;

            
            int i = 0;
            lock (_locker)
            {
                // An index loop, because pruned points are removed mid-walk; i only advances past
                // kept points.
                while (i < _points.Count)
                {
                    // Hide the line's last 100 ms to make it appear earlier (like end caputuring holes).
                    var point = _points[i];
                    // Samples younger than 100 ms get a negative age, which puts x past
                    // ChartWidth.
                    var sampleAge = (_lastStartTime - point.Time).TotalMilliseconds - 100;
                    // Pruned samples are gone from Points for good, even if RangeX or BufferTime
                    // grows later.
                    if (sampleAge > BufferTime)
                    {
                        _points.RemoveAt(i);
                        continue;
                    }

                    // With h = 2, value 10, factor 1 and all offsets 0: y = 200 - (50 + 10) * 2 =
                    // 80, while value 0 sits at mid-height, y = 100. Points with x <= 0 stay
                    // buffered but are not drawn.
                    i++;

                    //  1) Substract time delta x from RangeX, we do a reverse x axis scaling.
                    //  2) Substract ChartLine.OffsetX from X.
                    //  3) Scale post y axis picture with the control's width.
                    double x = (ChartLine.RangeX - sampleAge - ChartLine.OffsetX) * w;

                    // 1) Half RangeY is the serie Y = 0 when value is 0.
                    // 2) Add Y axis value factored by CustomFactorY.
                    // 3) Substract ChartLine.OffsetY, for an independant chartline vertical scale.
                    // 4) Add YAxisOffset, to move line.
                    // 5) Add Custom offset.
                    // 6) Scale with height to match control size.
                    // 7) Invert vertical position as positive point is on the Polyline top.
                    double y = ChartLine.ChartHeight - (RangeY / 2.0 + (point.Value * CustomFactorY) - ChartLine.OffsetY + OffsetY + CustomOffsetY) * h;

                    // Clip out of bound points, some sample are drawn out of the control.
                    // Wpf draws a line from inner to outer bounds.
                    if (x >
                        0)
                        Polyline.Points.Add(new Point(x, y));
                }
            }
        }

        #endregion
        #region Commands
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
