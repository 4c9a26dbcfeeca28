using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents an update point
    /// </summary>
    public class ChartLinePoint
    {
        #region Constructor
        /// <summary>
        /// Construct the point
        /// </summary>
        /// <param name="time">The start time reference (usefull for update time diff)</param>
        /// <param name="value">The value</param>
        public ChartLinePoint(System.DateTime time, double value)
        {
            // Points are immutable once built. Time is later subtracted from DateTime.Now in
            // DrawSerie to get the point's age, so it must come from the same clock.
            this.Value = value;
            this.Time = time;
        }
        #endregion // Constructor

        #region Public properties
        /// <summary>
        /// The point value
        /// </summary>
        public double Value { get; private set; }

        /// <summary>
        /// The point time
        /// </summary>
        public System.DateTime Time { get; private set; }
        #endregion
    }

    /// <summary>
    /// Represents the given serie name
    /// </summary>
    public class ChartLineSerieName
    {

        #region Constructor
        /// <summary>
        /// Builds the instance
        /// </summary>
        /// <param name="serie">The serie</param>
        /// <param name="colorIndex">Index of selected color</param>
        public ChartLineSerieName(ChartLineSerie serie, int colorIndex)
        {
            // Exposes a serie's brush and vertical settings for binding. Every property except
            // ColorIndex reads and writes straight through to Serie and holds no state of its own.
            this.Serie = serie;
            this.ColorIndex = colorIndex;
        }
        #endregion // Constructor
        #region Public properties
        /// <summary>
        /// The serie
        /// </summary>
        public ChartLineSerie Serie { get; private set; }

        /// <summary>
        /// The serie color
        /// </summary>
        public SolidColorBrush Brush
        {
            get
            {
                // The cast throws InvalidCastException if the polyline stroke was set to a brush
                // other than a SolidColorBrush.
                return (SolidColorBrush)this.Serie.Brush;
            }
            set
            {
                this.Serie.Brush = value;
            }
        }

        public double OffsetY
        {
            get { return this.Serie.OffsetY; }
            set { this.Serie.OffsetY = value; }
        }

        public double RangeY
        {
            get { return this.Serie.RangeY; }
            set { this.Serie.RangeY = value; }
        }

        /// <summary>
        /// Index of selected color
        /// </summary>
        public int ColorIndex { get; set; }

        #endregion // Public properties
    }

    /// <summary>
    /// Represents the given out of bound serie
    /// </summary>
    public class ChartLineOutOfBound
    {
        #region Constructor
        /// <summary>
        /// Builds the instance
        /// </summary>
        /// <param name="serie">The serie</param>
        public ChartLineOutOfBound(ChartLineSerie serie)
        {
            // The same pass-through as ChartLineSerieName, without the vertical settings.
            this.Serie = serie;
        }
        #endregion // Constructor

        #region Public properties
        /// <summary>
        /// The serie
        /// </summary>
        public ChartLineSerie Serie { get; private set; }

        /// <summary>
        /// The serie color
        /// </summary>
        public SolidColorBrush Brush
        {
            get
            {
                return (SolidColorBrush)this.Serie.Brush;
            }
            set
            {
                this.Serie.Brush = value;
            }
        }
        #endregion // properties
    }

    /// <summary>
    /// ChartLineSerieRemoveEventArgs
    /// </summary>
    public class ChartLineSerieRemoveEventArgs : System.EventArgs
    {
        /// <summary>
        /// Builds the instance
        /// </summary>
        /// <param name="path">The serie path</param>
        public ChartLineSerieRemoveEventArgs(string path)
        {
            this.Path = path;
        }

        /// <summary>
        /// Gets the serie path
        /// </summary>
        public string Path { get; private set; }
    }

    /// <summary>
    /// ChartLineSerie
    /// </summary>
    public class ChartLineSerie : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Compared with point age in milliseconds in DrawSerie, so by default points older than
        /// 20000 ms (after the 100 ms shift) are dropped.
        /// </summary>
        private const int DefaultBufferTime = 20000;

        /// <summary>
        /// Minimum delay screen refresh about out of bound
        /// </summary>
        private const int OutOfBoundRefresh = 200;

        /// <summary>
        /// Property Path.
        /// </summary>
        public const string PathPropertyName = "Path";
        /// <summary>
        /// Path field.
        /// </summary>
        private string _path;

        /// <summary>
        /// Start time reference (usefull for update time diff)
        /// </summary>
        private System.DateTime _lastStartTime;
        /// <summary>
        /// Points of the serie
        /// </summary>
        private List<ChartLinePoint> _points;

        /// <summary>
        /// Custom Y Factor
        /// </summary>
        private double _customFactorY;

        /// <summary>
        /// Custom OffsetY
        /// </summary>
        private double _customOffsetY;

        /// <summary>
        /// Range Y
        /// </summary>
        private double _rangeY;

        /// <summary>
        /// OffsetY
        /// </summary>
        private double _offsetY;

        /// <summary>
        /// Under bound value
        /// </summary>
        private double _underBound;

        /// <summary>
        /// Over bound value
        /// </summary>
        private double _overBound;

        /// <summary>
        /// Determines whether serie under bound
        /// </summary>
        private bool _isUnderBound;

        /// <summary>
        /// Determines whether serie over bound
        /// </summary>
        private bool _isOverBound;

        /// <summary>
        /// Out of bound timer
        /// </summary>
        private UpTimer _outOfBoundTimer;

        /// <summary>
        /// Thread locker
        /// </summary>
        private object _locker = new object();

        #endregion // fields

        #region Constructor
        /// <summary>
        /// Construct from polyline and path
        /// </summary>
        /// <param name="path">The serie path</param>
        /// <param name="chartline">The charline container</param>
        /// <param name="polyline">The polyline drawing</param>
        public ChartLineSerie(string path, ChartLine chartline, System.Windows.Shapes.Polyline polyline)
        {
            // Points become visible only after Refresh. The timer starts here, so the first
            // out-of-bound check waits a full OutOfBoundRefresh after construction. CustomFactorY
            // and CustomOffsetY go through their setters, whose events have no subscribers yet.
            this.Path = path;
            this.ChartLine = chartline;
            this.Polyline = polyline;
            this.BufferTime = DefaultBufferTime;
            this._points = new List<ChartLinePoint>();
            _outOfBoundTimer = new UpTimer();
            _outOfBoundTimer.Start();
            this.CustomFactorY = 1.0D;
            this.CustomOffsetY = 0.0D;
        }
        #endregion // Constructor

        #region Public properties
        /// <summary>
        /// Gets points
        /// </summary>
        public IEnumerable<ChartLinePoint> Points
        {
            get
            {
                // Returns the live list, not a copy. DrawSerie removes expired entries from it.
                return this._points;
            }
        }

        /// <summary>
        /// Gets the charline container
        /// </summary>
        public ChartLine ChartLine { get; internal set; }

        /// <summary>
        /// Serie path
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }

            set
            {
                // Raises PropertyChanged only on an actual change.
                if (this._path != value)
                {
                    this._path = value;
                    this.DoPropertyChanged(PathPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets custom Y factor
        /// </summary>
        public double CustomFactorY
        {
            get
            {
                return this._customFactorY;
            }
            set
            {
                // Raises CustomFactorChanged on every assignment, even when the value is
                // unchanged. CustomOffsetY, OffsetY and RangeY behave the same way.
                this._customFactorY = value;
                this.DoCustomFactorChanged();
            }
        }

        /// <summary>
        /// Gets or sets custom OffsetY
        /// </summary>
        public double CustomOffsetY
        {
            get
            {
                return this._customOffsetY;
            }
            set
            {
                this._customOffsetY = value;
                this.DoCustomOffsetFactorChanged();
            }
        }

        /// <summary>
        /// Gets or sets OffsetY
        /// </summary>
        public double OffsetY
        {
            get
            {
                return this._offsetY;
            }
            set
            {
                this._offsetY = value;
                this.DoOffsetChanged();
            }
        }

        /// <summary>
        /// Gets or sets RangeY
        /// </summary>
        public double RangeY
        {
            get
            {
                return this._rangeY;
            }
            set
            {
                // RangeY is the visible value span and divides ChartHeight in DrawSerie. Being
                // double division, zero gives an infinite factor rather than an exception.
                this._rangeY = value;
                this.DoRangeChanged();
            }
        }

        /// <summary>
        /// Gets or sets buffer time
        /// </summary>
        public int BufferTime { get; set; }

        #region Color

        /// <summary>
        /// Gets or sets the serie color
        /// </summary>
        public Color Color
        {
            get
            {
                return ((SolidColorBrush)this.Brush).Color;
            }
            set
            {
                ((SolidColorBrush)this.Brush).Color = value;
                // ColorChanged is raised only from this setter. The assignment above changes the
                // brush in place, so every holder of that brush sees the new colour; a frozen
                // brush, such as one from Brushes, throws InvalidOperationException there.
                this.DoColorChanged();
            }
        }

        /// <summary>
        /// Gets or sets serie brush
        /// </summary>
        public Brush Brush
        {
            get
            {
                return this.Polyline.Stroke;
            }

            set
            {
                // Replaces the polyline stroke directly and raises no ColorChanged.
                this.Polyline.Stroke = value;
            }
        }
        #endregion // Color
        #endregion // Public properties

        #region Events
        /// <summary>
        /// Interface INotifyPropertyChanged implementation for view binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event on Color changed
        /// </summary>
        public event System.EventHandler ColorChanged;
        /// <summary>
        /// Event on CustomFactor changed
        /// </summary>
        public event System.EventHandler CustomFactorChanged;

        /// <summary>
        /// Event on CustomOffset changed
        /// </summary>
        public event System.EventHandler CustomOffsetChanged;

        /// <summary>
        /// Event on OffsetY changed
        /// </summary>
        public event System.EventHandler OffsetYChanged;
        /// <summary>
        /// Event on OverBound changed
        /// </summary>
        public event System.EventHandler OverBoundChanged;

        /// <summary>
        /// Event on UnderBound changed
        /// </summary>
        public event System.EventHandler UnderBoundChanged;

        /// <summary>
        /// Event on RangeY changed
        /// </summary>
        public event System.EventHandler RangeYChanged;
        #endregion // Events

        #region Interface
        /// <summary>
        /// Add given point
        /// </summary>
        /// <param name="point">The point</param>
        public void AddPoint(ChartLinePoint point)
        {
            // Shares _locker with DrawSerie, so points may be added from another thread while a
            // refresh prunes the list. Null points are ignored and the order of addition is kept.
            lock (_locker)
            {
                if (point != null)
                {
                    this._points.Add(point);
                }
            }
        }

        /// <summary>
        /// Task on screen refreshing
        /// </summary>
        public void Refresh(bool updatePoints)
        {
            // Drawing comes first so that the bound check below scans the freshly built polyline.
            DrawSerie(updatePoints);

            //Check bounding refresh only if enough time
            if (_outOfBoundTimer.Time > OutOfBoundRefresh)
            {
                // The bound scan and its events run only once the timer reading exceeds
                // OutOfBoundRefresh. The timer restarts only after a scan.
                this.UpdateOutOfBound();
                _outOfBoundTimer.Reset();
                _outOfBoundTimer.Start();
            }
        }

        /// <summary>
        /// Overbound value.
        /// If serie is under bound, nothing is set
        /// </summary>
        public double OverBound
        {
            get
            {
                return _overBound;
            }
            private set
            {
                if (this._overBound != value)
                {
                    this._overBound = value;
                    // over only ever holds zero or a negative Y, so a negative value means some
                    // point sits above the top edge.
                    this.IsOverBound = this._overBound < 0;
                }
            }
        }

        /// <summary>
        /// Underbound value
        /// If serie is over bound, nothing is set
        /// </summary>
        public double UnderBound
        {
            get
            {
                return _underBound;
            }
            private set
            {
                if (this._underBound != value)
                {
                    this._underBound = value;
                    // Compared with the current ChartHeight only when the value changes, so a
                    // height change alone leaves IsUnderBound as it was.
                    this.IsUnderBound = this._underBound > this.ChartLine.ChartHeight;
                }
            }
        }

        /// <summary>
        /// Determines whether serie over bound
        /// </summary>
        public bool IsOverBound
        {
            get
            {
                return this._isOverBound;
            }
            private set
            {
                if (this._isOverBound != value)
                {
                    this._isOverBound = value;
                    // Raised only when the flag actually flips, not on every scan.
                    if( this.OverBoundChanged != null )
                    {
                        this.OverBoundChanged(this, System.EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether serie under bound
        /// </summary>
        public bool IsUnderBound
        {
            get
            {
                return this._isUnderBound;
            }
            private set
            {
                if (this._isUnderBound != value)
                {
                    this._isUnderBound = value;
                    if (this.UnderBoundChanged != null)
                    {
                        this.UnderBoundChanged(this, System.EventArgs.Empty);
                    }
                }
            }
        }
        #endregion // Interface

        #region Private behavior
        /// <summary>
        /// Updates outbound values
        /// </summary>
        private void UpdateOutOfBound()
        {
            // Both start at zero, which reads as in bounds, so an empty polyline clears both
            // flags. over keeps the smallest Y above the top edge and under keeps the largest Y
            // below the bottom edge.
            double under = 0.0D;
            double over = 0.0D;
            // Parse polyline
            foreach (Point p in this.Polyline.Points)
            {
                // Y is no visible if < 0 
                over = (p.Y < 0) ? System.Math.Min(over, p.Y) : over;

                // Y is no visible if > chart height
                under = (p.Y > this.ChartLine.ChartHeight) ? System.Math.Max(under, p.Y) : under;
            }

            // UnderBound is assigned before OverBound, so UnderBoundChanged handlers run first
            // when both flags flip.
            this.UnderBound = under;
            this.OverBound = over;
        }

        internal System.Windows.Shapes.Polyline Polyline { get; private set; }

        internal void DoColorChanged()
        {
            if (this.ColorChanged != null)
            {
                this.ColorChanged(this, System.EventArgs.Empty);
            }
        }

        private void DoCustomFactorChanged()
        {
            if (this.CustomFactorChanged != null)
            {
                this.CustomFactorChanged(this, System.EventArgs.Empty);
            }
        }

        private void DoCustomOffsetFactorChanged()
        {
            if (this.CustomOffsetChanged != null)
            {
                this.CustomOffsetChanged(this, System.EventArgs.Empty);
            }
        }

        private void DoOffsetChanged()
        {
            if (this.OffsetYChanged != null)
            {
                this.OffsetYChanged(this, System.EventArgs.Empty);
            }
        }

        private void DoRangeChanged()
        {
            if (this.RangeYChanged != null)
            {
                this.RangeYChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Is called by plot chart : refresh drawing
        /// </summary>
        /// <param name="updatePoint">Determines whether polyline update points</param>
        private void DrawSerie(bool updatePoint)
        {

            // Clean previous polyline points
            this.Polyline.Points.Clear();

            // Prepare a new start time
            if (updatePoint)
            {
                // When updatePoint is false, the previous start time is reused. Points then keep
                // their positions instead of scrolling, and expiry is measured from that earlier
                // time.
                this._lastStartTime = System.DateTime.Now;
            }

            // Pixels per millisecond of X range. For example, ChartWidth 400 over RangeX 20000
            // gives 0.02.
            double xFactor = this.ChartLine.ChartWidth / this.ChartLine.RangeX;
            // Serie Visible := RangeY
            double yFactor = this.ChartLine.ChartHeight / this.RangeY;
            int index = 0;

            lock (_locker)
            {
                while (index < _points.Count)
                {
                    ChartLinePoint point = this._points[index];

                    // Determines bufferTime between points and start update time
                    double posX = (this._lastStartTime - point.Time).TotalMilliseconds - 100;

                    // If older than defined period
                    if (posX > this.BufferTime)
                    {
                        // Delete it from serie points
                        this._points.RemoveAt(index);
                    }
                    else
                    {
                        // The index advances only for kept points, because RemoveAt shifts the
                        // next point into the current slot.
                        index++;
                        // posX is the point's age minus 100 ms. Newest points land at the right
                        // edge and move left as they age: RangeX 20000, posX 5000, OffsetX 0 and
                        // xFactor 0.02 give x = 300.
                        double x = (this.ChartLine.RangeX - posX - this.ChartLine.OffsetX) * xFactor;

                        // Get y0 -lineY
                        double y = this.ChartLine.ChartHeight - (this.RangeY / 2 + point.Value * this.CustomFactorY - this.ChartLine.OffsetY + this.OffsetY + this.CustomOffsetY) * yFactor;
                        // Allow only positive x
                        if (x > 0)
                        {
                            // Y is not clipped, so it may fall outside 0..ChartHeight for
                            // UpdateOutOfBound to report. A zero value with no offsets sits at
                            // mid-height; for example, ChartHeight 200, RangeY 10 and value 2.5
                            // give y = 200 - (5 + 2.5) * 20 = 50. Points with x <= 0 are not drawn
                            // but stay in the list until they are older than BufferTime.
                            this.Polyline.Points.Add(new System.Windows.Point(x, y));
                        }
                    }
                }
            }
        }

        #region INotifyPropertyChanged implementation
        /// <summary>
        /// Method to raise the PropertyChanged event
        /// </summary>
        /// <param name="name">The propery changed name</param>
        protected void DoPropertyChanged(string name) 
        {
            if (this.PropertyChanged != null)
            {
	            this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        #endregion // Behavior
    }
}
