/*
 * Tracks one drag gesture on a FrameworkElement for the mouse and multi-touch helpers, and can
 * draw ellipses over the touch points for debugging. A subclass sets InitialTouchPoint, moves
 * TouchMoveState to DetectingMove, feeds each new point to MovePoint and calls EndTouch when the
 * gesture finishes. MovePoint measures the offset from the initial point, records speed samples,
 * and switches to Moving once the offset passes MinimalTouchMove on an axis that
 * TouchMovesDetection allows. The switch also needs the helper's TouchGroup, which is held in a
 * static list shared by every helper, so only one helper per group value can be Moving at a time.
 * The debug ellipses live in the element's adorner layer, which is looked up only while
 * IsTouchVisualDebugActive is true.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Linq;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// EndTouch returns the helper to None from either of the other states, and reports true only
    /// when it was Moving.
    /// </summary>
    public abstract class BaseTouchHelper
    {
        /// <summary>
        /// Point id used for the mouse; MovePoint compares against it so a mouse drag never gets
        /// the green result ellipse.
        /// </summary>
        protected const int MousePointId = 10000;

        #region Private static fields
        /// <summary>
        /// Touch groups that are dragging right now, shared by all helpers in the process. A group
        /// value is added when a helper enters Moving and removed by EndTouch, so no other helper
        /// with the same value can start a drag until then. A null TouchGroup is a value like any
        /// other here.
        /// </summary>
        private static readonly List<string> _activatedTouchGroups = new List<string>();

        /// <summary>
        /// Point ids that already have a debug ellipse in any helper; AddDebugPoint checks this
        /// list so one id is not drawn twice across helpers.
        /// </summary>
        private static readonly List<int> _activatedDebugTouchPointId = new List<int>();
        /// <summary>
        /// Dictionary key for the green ellipse that follows the combined point of a touch drag.
        /// </summary>
        private const int MultiTouchResultPointId = 20000;
        /// <summary>
        /// Minimum gap, in milliseconds, between the move events that the subclasses act on.
        /// </summary>
        private const int MinimalMovePointIntervalTimeMs = 20;
        #endregion

        #region Common settings properties
        // Minimal move needed to start the touch operation
        private const int DefaultMinimalTouchMove = 5;
        /// <summary>
        /// Offset in element units that the drag must exceed on an allowed axis before it becomes
        /// Moving; MovePoint compares it strictly.
        /// </summary>
        public uint MinimalTouchMove { get; set; }

        // Buffer's length for speed calculation
        private const int DefaultSpeedBuffersLength = 5;
        private int _speedBufferslength;
        /// <summary>
        /// Number of recent speed samples kept and averaged; setting a different value recreates
        /// the speed buffers, which drops their samples.
        /// </summary>
        public int SpeedBuffersLength
        {
            get { return _speedBufferslength; }
            set
            {
                if (_speedBufferslength != value)
                {
                    _speedBufferslength = value;
                    ManageNewSpeedBufferLength();
                }
            }
        }

        /// <summary>
        /// Horizontal or Vertical limits which axis can start a drag; any other value lets either
        /// axis start it.
        /// </summary>
        public TouchMovesDetections TouchMovesDetection { get; set; }

        /// <summary>
        /// Key into the shared group list; helpers with equal TouchGroup values block each other's
        /// drags.
        /// </summary>
        public string TouchGroup { get; set; }

        private bool _isTouchVisualDebugActive;
        /// <summary>
        /// Turning this on looks up the element's adorner layer so ellipses can be drawn; turning
        /// it off removes this helper's ellipses and forgets the layer.
        /// </summary>
        public bool IsTouchVisualDebugActive
        {
            get { return _isTouchVisualDebugActive; }
            set
            {
                if (_isTouchVisualDebugActive != value)
                {
                    _isTouchVisualDebugActive = value;
                    if (_isTouchVisualDebugActive)
                        CreateTouchVisualDebugAdorner();
                    else
                        DeleteTouchVisualDebugAdorner();
                }
            }
        }
        #endregion

        /// <summary>
        /// Element the gesture is measured on; every point is in its coordinates.
        /// </summary>
        protected FrameworkElement _ElementToTouch;
        #region Touch Move Properties
        public TouchMoveStates TouchMoveState { get; protected set; }

        public Point InitialTouchPoint { get; protected set; }
        public Point CurrentTouchPoint { get; private set; }

        /// <summary>
        /// Offset of CurrentTouchPoint from InitialTouchPoint, updated by each MovePoint call while
        /// a gesture is active.
        /// </summary>
        public Vector TouchMoveVector { get; private set; }

        /// <summary>
        /// Mean of the buffered per-move velocities, in element units per millisecond; (0,0) when
        /// the buffer holds no samples.
        /// </summary>
        public Vector GetAverageMoveSpeed()
        {
            return CalculateMoveSpeedBufferAverage(_moveSpeedBuffer);
        }

        #endregion

        #region Private members

        #region Multi touch single point follower 
        private AdornerLayer _elementToTouchAdornerLayer;
        /// <summary>
        /// Debug ellipses keyed by point id, plus the green result ellipse under
        /// MultiTouchResultPointId.
        /// </summary>
        private readonly Dictionary<int, TouchPointEllipseAdorner> _followingTouchPointsDictionary = new Dictionary<int, TouchPointEllipseAdorner>();
        #endregion

        /// <summary>
        /// Time of the last speed sample; MovePoint divides each change of offset by the
        /// milliseconds elapsed since it.
        /// </summary>
        private DateTime _lastTouchPointTime;

        private UIElement _lastElementWithFocus;

        /// <summary>
        /// Holds the last SpeedBuffersLength velocity samples. The SpeedBuffersLength setter
        /// creates it in the constructor, so MovePoint can push into it even before StartTouch
        /// runs.
        /// </summary>
        private LimitedStack<Vector> _moveSpeedBuffer;
        protected DownTimer _movePointTimer = new DownTimer();
        #endregion

        /// <summary>
        /// Setting SpeedBuffersLength here runs ManageNewSpeedBufferLength, including a subclass
        /// override, so the buffers exist before any move. The adorner layer is looked up again on
        /// Loaded because it may not be found before the element is in a visual tree.
        /// </summary>
        public BaseTouchHelper(FrameworkElement elementToTouch)
        {
            MinimalTouchMove = DefaultMinimalTouchMove;
            SpeedBuffersLength = DefaultSpeedBuffersLength;

            _ElementToTouch = elementToTouch;
            _ElementToTouch.Loaded += ElementToTouch_Loaded;
        }

        /// <summary>
        /// Adds a red ellipse for a new point id, only while debugging is on and a layer was found;
        /// an id already shown by this or another helper is left alone.
        /// </summary>
        protected void AddDebugPoint(int touchPointId, Point touchPoint)
        {
            if (IsTouchVisualDebugActive && _elementToTouchAdornerLayer != null)
            {
                if (!_followingTouchPointsDictionary.ContainsKey(touchPointId) && !_activatedDebugTouchPointId.Contains(touchPointId))
                {
                    _activatedDebugTouchPointId.Add(touchPointId);
                    _followingTouchPointsDictionary[touchPointId] = new TouchPointEllipseAdorner(_ElementToTouch);
                    _followingTouchPointsDictionary[touchPointId].Center = touchPoint;
                    _elementToTouchAdornerLayer.Add(_followingTouchPointsDictionary[touchPointId]);
                }
            }
        }

        /// <summary>
        /// Restarts speed measurement from now with an empty buffer, so samples taken before this
        /// call no longer count in the average.
        /// </summary>
        protected void StartTouch()
        {
            _lastTouchPointTime = DateTime.Now;
            _moveSpeedBuffer = new LimitedStack<Vector>(SpeedBuffersLength);
            // MouseTouchHelper calls this after the switch to Moving; its live vector is kept then.
            if (TouchMoveState == TouchMoveStates.None)
                TouchMoveVector = new Vector();

            _lastElementWithFocus = Keyboard.FocusedElement as UIElement;
        }

        protected void MoveDebugPoint(int touchPointId, Point touchPoint)
        {
            if (_elementToTouchAdornerLayer != null)
            {
                if (_followingTouchPointsDictionary.ContainsKey(touchPointId))
                    (_followingTouchPointsDictionary[touchPointId]).Center = touchPoint;
            }
        }

        /// <summary>
        /// Not free of side effects: when the timer reports Elapsed, reading this sets the timer's
        /// Time to MinimalMovePointIntervalTimeMs and returns true. Read it once per event, as the
        /// subclasses do, to thin out move events.
        /// </summary>
        protected bool IsMinimalMovePointIntervalTimeElapsed
        {
            get
            {
                if (_movePointTimer.Elapsed)
                {
                    _movePointTimer.Time = MinimalMovePointIntervalTimeMs;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only on the call that switches DetectingMove to Moving; later calls still
        /// update the point, vector and speed but return false. In state None it does nothing.
        /// Example: InitialTouchPoint (100,100) and point (106,102) give a vector of (6,2); 6 &gt;
        /// 5 starts a drag unless detection is Vertical.
        /// </summary>
        protected bool MovePoint(int touchPointId, Point touchPoint)
        {
            if (TouchMoveState != TouchMoveStates.None)
            {
                // does not move the multi point helper if the is a mouse event
                if (touchPointId != MousePointId && _elementToTouchAdornerLayer != null)
                {
                    if (_followingTouchPointsDictionary.ContainsKey(MultiTouchResultPointId))
                    {
                        (_followingTouchPointsDictionary[MultiTouchResultPointId]).Center = touchPoint;
                    }
                }
                Vector lastTouchMoveVector = TouchMoveVector;

                CurrentTouchPoint = touchPoint;
                TouchMoveVector = (CurrentTouchPoint - InitialTouchPoint);

                // Calculate the movement speed
                DateTime now = DateTime.Now;
                // Velocity is the change of vector divided by elapsed milliseconds: a vector of
                // (2,0) followed 20 ms later by (6,2) pushes (0.2,0.1). The > 0 check skips
                // samples with the same timestamp, which would divide by zero.
                double timeDelta = now.Subtract(_lastTouchPointTime).TotalMilliseconds;
                if (timeDelta > 0)
                    _moveSpeedBuffer.Push(new Vector((TouchMoveVector.X - lastTouchMoveVector.X) / timeDelta, (TouchMoveVector.Y - lastTouchMoveVector.Y) / timeDelta));
                _lastTouchPointTime = now;

                // The threshold is strict: with MinimalTouchMove at 5, a move of exactly 5 does
                // not start a drag. Horizontal moves are ignored only for Vertical, and vertical
                // moves only for Horizontal.
                bool horizontalMove = TouchMovesDetection != TouchMovesDetections.Vertical && Math.Abs(TouchMoveVector.X) > MinimalTouchMove;
                bool verticalMove = TouchMovesDetection != TouchMovesDetections.Horizontal && Math.Abs(TouchMoveVector.Y) > MinimalTouchMove;

                // TryActivateTouchGroup comes last so the group is claimed only when a move
                // actually qualifies; if another helper holds the group, the state stays
                // DetectingMove and later moves try again.
                if (TouchMoveState == TouchMoveStates.DetectingMove && (horizontalMove || verticalMove) && TryActivateTouchGroup())
                {
                    TouchMoveState = TouchMoveStates.Moving;

                    // The green ellipse marks the combined touch point, and later MovePoint calls
                    // move it.
                    if (_elementToTouchAdornerLayer != null && touchPointId != MousePointId)
                    {
                        var touchPointEllipseAdorner = new TouchPointEllipseAdorner(_ElementToTouch);
                        touchPointEllipseAdorner.RenderBrush = new SolidColorBrush(Colors.Green);
                        touchPointEllipseAdorner.RenderBrush.Opacity = 0.5;
                        touchPointEllipseAdorner.Radius = 25;
                        touchPointEllipseAdorner.Center = touchPoint;
                        _followingTouchPointsDictionary[MultiTouchResultPointId] = touchPointEllipseAdorner;
                        _elementToTouchAdornerLayer.Add(_followingTouchPointsDictionary[MultiTouchResultPointId]);
                    }
                    return true;
                }

            }
            return false;
        }

        protected void RemoveDebugPoint(int touchPointId)
        {
            if (_elementToTouchAdornerLayer != null)
            {

                if (_followingTouchPointsDictionary.ContainsKey(touchPointId))
                {
                    _activatedDebugTouchPointId.Remove(touchPointId);
                    _elementToTouchAdornerLayer.Remove(_followingTouchPointsDictionary[touchPointId]);

                    _followingTouchPointsDictionary.Remove(touchPointId);
                }
            }
        }

        /// <summary>
        /// Returns true when the gesture ended while Moving, meaning a drag happened; a gesture
        /// still detecting returns false. The group is released only in the Moving case because
        /// only that path claimed it.
        /// </summary>
        protected bool EndTouch()
        {
            bool effectiveTouch = false;
            if (TouchMoveState != TouchMoveStates.None)
            {
                effectiveTouch = TouchMoveState == TouchMoveStates.Moving;
                TouchMoveState = TouchMoveStates.None;

                ClearAdorners();
                if (effectiveTouch)
                    ReleaseTouchGroup();
            }
            return effectiveTouch;
        }

        /// <summary>
        /// Removes every adorner on the element in this layer, not only the ellipses this helper
        /// made, and frees this helper's point ids in the shared list.
        /// </summary>
        private void ClearAdorners()
        {
            if (_elementToTouchAdornerLayer != null)
            {
                var temp = _elementToTouchAdornerLayer.GetAdorners(_ElementToTouch);
                if (temp != null)
                    foreach (Adorner item in temp)
                        _elementToTouchAdornerLayer.Remove(item);
            }

            foreach (var key in _followingTouchPointsDictionary.Keys)
                _activatedDebugTouchPointId.Remove(key);

            _followingTouchPointsDictionary.Clear();
        }

        /// <summary>
        /// Keeps an existing buffer of the right size and otherwise replaces it, so a length change
        /// during a drag restarts the averaging.
        /// </summary>
        protected virtual void ManageNewSpeedBufferLength()
        {
            if (_moveSpeedBuffer == null || _moveSpeedBuffer.MaximumSize != SpeedBuffersLength)
                _moveSpeedBuffer = new LimitedStack<Vector>(SpeedBuffersLength);
        }

        #region Private methods
        void ElementToTouch_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsTouchVisualDebugActive)
            {
                CreateTouchVisualDebugAdorner();
            }
        }

        /// <summary>
        /// Claims the group only if no helper holds it yet; the caller stays in DetectingMove on
        /// false.
        /// </summary>
        private bool TryActivateTouchGroup()
        {
            if (!_activatedTouchGroups.Contains(TouchGroup))
            {
                _activatedTouchGroups.Add(TouchGroup);
                return true;
            }
            return false;
        }

        private void ReleaseTouchGroup()
        {
            if (_activatedTouchGroups.Contains(TouchGroup))
                _activatedTouchGroups.Remove(TouchGroup);
        }

        private void CreateTouchVisualDebugAdorner()
        {
            _elementToTouchAdornerLayer = AdornerLayer.GetAdornerLayer(_ElementToTouch);
        }

        /// <summary>
        /// Removes this helper's ellipses and forgets the layer, so AddDebugPoint, MoveDebugPoint
        /// and RemoveDebugPoint do nothing until debugging is turned on again.
        /// </summary>
        private void DeleteTouchVisualDebugAdorner()
        {
            if (_elementToTouchAdornerLayer != null)
            {
                foreach (TouchPointEllipseAdorner item in _followingTouchPointsDictionary.Values)
                {
                    _elementToTouchAdornerLayer.Remove(item);
                }
                _followingTouchPointsDictionary.Clear();
                _elementToTouchAdornerLayer = null;
            }
        }

        /// <summary>
        /// Plain mean of the samples: (0.2,0.1) and (0.4,0.3) give (0.3,0.2); an empty buffer gives
        /// (0,0).
        /// </summary>
        private Vector CalculateMoveSpeedBufferAverage(IEnumerable<Vector> vectorsBuffer)
        {
            double averageX = 0;
            double averageY = 0;

            int count = vectorsBuffer.Count();
            if (count > 0){
                foreach (Vector vector in vectorsBuffer)
                {
                    averageX += vector.X;
                    averageY += vector.Y;
                }

                averageX /= count;
                averageY /= count;
            }
            return new Vector(averageX, averageY);
        }
        #endregion

    }

    /// <summary>
    /// Filled circle drawn over the adorned element; it is excluded from hit testing so it never
    /// takes input from the element under it.
    /// </summary>
    public class TouchPointEllipseAdorner : Adorner
    {
        Point _center;
        Brush _renderBrush;
        double _radius;
        public TouchPointEllipseAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            RenderBrush = new SolidColorBrush(Colors.Red);
            RenderBrush.Opacity = 0.6;
            Radius = 15;
        }

        /// <summary>
        /// Each setter redraws only when the value actually changes.
        /// </summary>
        public Point Center
        {
            get { return _center; }
            set
            {
                if (_center != value)
                {
                    _center = value;
                    InvalidateVisual();
                }
            }
        }

        public Brush RenderBrush
        {
            get { return _renderBrush; }
            set
            {
                if (_renderBrush != value)
                {
                    _renderBrush = value;
                    InvalidateVisual();
                }
            }
        }

        public double Radius
        {
            set
            {
                if (_radius != value)
                {
                    _radius = value;
                    InvalidateVisual();
                }
            }
            get { return _radius; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // No pen is passed, so only the fill is drawn, centred on Center in the adorned
            // element's coordinates.
            drawingContext.DrawEllipse(RenderBrush, null, Center, Radius, Radius);
        }
    }
}
