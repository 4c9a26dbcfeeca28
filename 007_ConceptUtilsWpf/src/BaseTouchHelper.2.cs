using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Abstract class for managing screen touches.
    /// </summary>
    public abstract class BaseTouchHelper
    {
        /// <summary>
        /// Sets the groups of active controls. Can be used to set the active background image
        /// layer when touching a foreground layer for exemple.
        /// </summary>
        private static readonly List<string> _activatedTouchGroups = new List<string>();

        /// <summary>
        /// Identifiers of the touch points that have an active debug adorner.
        /// </summary>
        private static readonly List<int> _activatedDebugTouchPointId = new List<int>();

        /// <summary>
        /// Pixels the resultant point must travel along a detected axis before the state changes
        /// from DetectingMove to Moving.
        /// </summary>
        private const int DefaultMinimalTouchMove = 5;
        private const int DefaultSpeedBuffersLength = 5;
        /// <summary>
        /// Fixed ids that keep the mouse point and the multitouch resultant point apart from real
        /// touch device ids in the adorner dictionaries.
        /// </summary>
        protected const int MousePointId = 10000;
        private const int MultiTouchResultPointId = 20000;
        /// <summary>
        /// Minimum gap between processed move events; for example, at a move event every 5 ms only
        /// about one in four is handled.
        /// </summary>
        private const int MinimalMovePointIntervalTimeMs = 20;


        /// <summary>
        /// Max of the recorded move points. Must be equal to the speed buffer length
        /// for consistency with the average speed calculation.
        /// </summary>
        private int _speedBufferslength;

        /// <summary>
        /// Whether the touch points are shown with debug adorners.
        /// </summary>       
        private bool _isTouchVisualDebugActive;

        /// <summary>
        /// Control to touch. Interraction events occuring on this 
        /// control are used to simulate touch devices.
        /// </summary>
        protected FrameworkElement _ElementToTouch;

        /// <summary>
        /// Layer of the adorner.
        /// </summary>
        private AdornerLayer _elementToTouchAdornerLayer;

        /// <summary>
        /// Used to calculate the average speed of a touch action.
        /// </summary>
        private DateTime _lastTouchPointTime;

        /// <summary>
        /// Last element with focus.
        /// </summary>
        private UIElement _lastElementWithFocus;

        /// <summary>
        /// Throttles move processing; see IsMinimalMovePointIntervalTimeElapsed.
        /// </summary>
        protected DownTimer _movePointTimer = new DownTimer();

        /// <summary>
        /// Adornments that follow the touch device points.
        /// </summary>
        private readonly Dictionary<int, TouchPointEllipseAdorner> _followingTouchPointsDictionary = new Dictionary<int, TouchPointEllipseAdorner>();

        /// <summary>
        /// Used to calculate the average speed of a touch action.
        /// </summary>
        private LimitedStack<Vector> _moveSpeedBuffer;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elementToTouch">A Framework Element to touch.</param>
        public BaseTouchHelper(FrameworkElement elementToTouch)
        {
            // MinimalTouchMove is set first, and the SpeedBuffersLength setter creates the speed
            // buffers; if the setter is skipped, _moveSpeedBuffer stays null and MovePoint throws.
            MinimalTouchMove = DefaultMinimalTouchMove;
            SpeedBuffersLength = DefaultSpeedBuffersLength;
            _ElementToTouch = elementToTouch;
            _ElementToTouch.Loaded += new RoutedEventHandler(ElementToTouch_Loaded);
        }

        /// <summary>
        /// Sets the minimal move in pixels for start moving.
        /// </summary>
        public uint MinimalTouchMove { get; set; }

        /// <summary>
        /// Sets wich touch moves vector is consider in the detections.
        /// </summary>
        /// <example>
        /// With TouchMovesDetections.Horizontal set, the horizontal dragging is detected
        /// via the MinimalTouchMove value but not the vertical dragging wich is still
        /// responsive for the underlying controls.
        /// </example>
        public TouchMovesDetections TouchMovesDetection { get; set; }

        /// <summary>
        /// Group of this instance. Only one instance of a group can be moving at a time.
        /// </summary>
        public string TouchGroup { get; set; }

        /// <summary>
        /// Sets the number of the recorded move speed and rotation speed point.
        /// </summary>
        public int SpeedBuffersLength
        {
            get { return _speedBufferslength; }
            set 
            {
                // Setting the same length again keeps the existing buffers and their recorded
                // samples.
                if (_speedBufferslength != value)
                {
                    _speedBufferslength = value;
                    ManageNewSpeedBufferLength();
                }
            }
        }

        /// <summary>
        /// Sets or gets whether the touch points are shown with debug adorners.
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

        /// <summary>
        /// Current action.
        /// </summary>
        public TouchMoveStates TouchMoveState { get; protected set; }

        /// <summary>
        /// Point where the moving started.
        /// </summary>
        public Point InitialTouchPoint { get; protected set; }

        /// <summary>
        /// Current point.
        /// </summary>
        public Point CurrentTouchPoint { get; private set; }

        /// <summary>
        /// Detected move vector during the last move action.
        /// </summary>
        public Vector TouchMoveVector { get; private set; }

        /// <summary>
        /// Average moving speed for the current user action.
        /// </summary>
        /// <returns>The Average moving speed.</returns>
        public Vector GetAverageMoveSpeed()
        {
            return CalculateMoveSpeedBufferAverage(_moveSpeedBuffer);
        }

        /// <summary>
        /// Adds a touch debug point.
        /// </summary>
        /// <param name="touchPointId">Device point identifier.</param>
        /// <param name="touchPoint">Device point origin position.</param>
        protected void AddDebugPoint(int touchPointId, Point touchPoint)
        {
            // Ids are also checked in the static list shared by all helpers, so a touch point
            // already shown by another helper gets no second marker.
            if (IsTouchVisualDebugActive)
                if (_elementToTouchAdornerLayer != null)
                    if (!_followingTouchPointsDictionary.ContainsKey(touchPointId) && (!_activatedDebugTouchPointId.Contains(touchPointId)))
                    {
                        _activatedDebugTouchPointId.Add(touchPointId);
                        _followingTouchPointsDictionary[touchPointId] = new TouchPointEllipseAdorner(_ElementToTouch);
                        _followingTouchPointsDictionary[touchPointId].Center = touchPoint;
                        _elementToTouchAdornerLayer.Add(_followingTouchPointsDictionary[touchPointId]);
                    }
        }

        /// <summary>
        /// Starts a touch action.
        /// </summary>
        protected void StartTouch()
        {
            // Resets the speed timing reference; without it, the first speed sample would be
            // divided by the time since the previous gesture.
            _lastTouchPointTime = DateTime.Now;
            _moveSpeedBuffer = new LimitedStack<Vector>(SpeedBuffersLength);
            // MouseTouchHelper calls this after the switch to Moving; its live vector is kept then.
            if (TouchMoveState == TouchMoveStates.None)
                TouchMoveVector = new Vector();
            _lastElementWithFocus = Keyboard.FocusedElement as UIElement;
        }

        /// <summary>
        /// Updates a previously added debug point.
        /// </summary>
        /// <param name="touchPointId">Device point identifier.</param>
        /// <param name="touchPoint">Device point position.</param>
        protected void MoveDebugPoint(int touchPointId, Point touchPoint)
        {
            if (_elementToTouchAdornerLayer != null)
                if (_followingTouchPointsDictionary.ContainsKey(touchPointId))
                    _followingTouchPointsDictionary[touchPointId].Center = touchPoint;
        }

        /// <summary>
        /// The getter has a side effect: when it returns true it re-arms the timer, so every read
        /// consumes the interval and should happen once per event.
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
                    return false;
            }
        }

        /// <summary>
        /// Updates a touch device point position.
        /// </summary>
        /// <param name="touchPointId">Touch device point identifier.</param>
        /// <param name="touchPoint">New touch device point position.</param>
        /// <returns>Moving or not.</returns>
        protected bool MovePoint(int touchPointId, Point touchPoint)
        {
            // Does nothing until a gesture has been started, so move events without a preceding
            // down event are ignored.
            if (TouchMoveState != TouchMoveStates.None)
            {
                // Multitouch result point debug adorner display
                if (touchPointId != MousePointId)
                    if (_elementToTouchAdornerLayer != null)
                        if (_followingTouchPointsDictionary.ContainsKey(MultiTouchResultPointId))
                            _followingTouchPointsDictionary[MultiTouchResultPointId].Center = touchPoint;

                Vector lastTouchMoveVector = TouchMoveVector;
                CurrentTouchPoint = touchPoint;
                // The move vector is always measured from the gesture start, not from the previous
                // point.
                TouchMoveVector = CurrentTouchPoint - InitialTouchPoint;

                DateTime now = DateTime.Now;
                // Speed is in pixels per millisecond. For example, 10 px more since the last
                // sample over 20 ms gives 0.5. Two samples with the same timestamp give no entry.
                double timeIntervalMs = now.Subtract(_lastTouchPointTime).TotalMilliseconds;
                if (timeIntervalMs > 0)
                    _moveSpeedBuffer.Push(new Vector(
                        (TouchMoveVector.X - lastTouchMoveVector.X) / timeIntervalMs,
                        (TouchMoveVector.Y - lastTouchMoveVector.Y) / timeIntervalMs));
                _lastTouchPointTime = now;

                // A move counts only on an axis that TouchMovesDetection allows, and only when it
                // exceeds the threshold strictly; a vertical-only drag leaves horizontal motion to
                // the underlying controls.
                bool horizontalMove = TouchMovesDetection != TouchMovesDetections.Vertical && Math.Abs(TouchMoveVector.X) > MinimalTouchMove;
                bool verticalMove = TouchMovesDetection != TouchMovesDetections.Horizontal && Math.Abs(TouchMoveVector.Y) > MinimalTouchMove;

                // The move is claimed only if this helper's group is not already moving. Otherwise
                // the state stays DetectingMove and the check repeats on the next move.
                if (TouchMoveState == TouchMoveStates.DetectingMove && (horizontalMove || verticalMove) && TryActivateTouchGroup())
                {
                    TouchMoveState = TouchMoveStates.Moving;
                    if (_elementToTouchAdornerLayer != null)
                        if (touchPointId != MousePointId)
                        {
                            // The green marker shows the averaged point of a multitouch gesture.
                            // It is only created while the adorner layer exists, so only in debug
                            // mode.
                            TouchPointEllipseAdorner adorner = new TouchPointEllipseAdorner(_ElementToTouch);
                            adorner.RenderBrush = new SolidColorBrush(Colors.Green);
                            adorner.RenderBrush.Opacity = 0.5;
                            adorner.Radius = 25;
                            adorner.Center = touchPoint;
                            _followingTouchPointsDictionary[MultiTouchResultPointId] = adorner;
                            _elementToTouchAdornerLayer.Add(_followingTouchPointsDictionary[MultiTouchResultPointId]);
                        }

                    // True only on the single event where the state switches to Moving; callers
                    // use it to start capture.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes a previously added debug point.
        /// </summary>
        /// <param name="touchPointId">Device point identifier.</param>
        protected void RemoveDebugPoint(int touchPointId)
        {
            if (_elementToTouchAdornerLayer != null)
                if (_followingTouchPointsDictionary.ContainsKey(touchPointId))
                {
                    _activatedDebugTouchPointId.Remove(touchPointId);
                    _elementToTouchAdornerLayer.Remove(_followingTouchPointsDictionary[touchPointId]);
                    _followingTouchPointsDictionary.Remove(touchPointId);
                }
        }

        /// <summary>
        /// Stops a touch action.
        /// </summary>
        /// <returns>Moving or not.</returns>
        protected bool EndTouch()
        {
            bool isStillMoving = false;
            if (TouchMoveState != TouchMoveStates.None)
            {
                // The return value tells callers whether the gesture had reached Moving, for
                // example to apply inertia from the average speed.
                isStillMoving = TouchMoveState == TouchMoveStates.Moving;
                TouchMoveState = TouchMoveStates.None;
                ClearAdorners();
                // Frees the group so another helper in the same group can start moving.
                if (isStillMoving)
                    ReleaseTouchGroup();
            }
            return isStillMoving;
        }

        /// <summary>
        /// Removes the visual debug adorner from its layer.
        /// </summary>
        private void ClearAdorners()
        {
            // Clear all existings adorners on frameworkElementToTouch
            if (_elementToTouchAdornerLayer != null)
            {
                // Every adorner on the element is removed, not just the ones this helper added.
                var frameworkElementToTouchAdorners = _elementToTouchAdornerLayer.GetAdorners(_ElementToTouch);
                if (frameworkElementToTouchAdorners != null)
                {
                    foreach (Adorner adorner in frameworkElementToTouchAdorners)
                        _elementToTouchAdornerLayer.Remove(adorner);
                }
            }
            // The shared debug id list has to be cleaned here too, or those ids could never get a
            // marker again.
            foreach (int touchPointId in _followingTouchPointsDictionary.Keys)
                _activatedDebugTouchPointId.Remove(touchPointId);
            _followingTouchPointsDictionary.Clear();
        }

        /// <summary>
        /// Virtual method for managing new speed buffers length setting.
        /// </summary>
        /// <remarks>
        /// Applies to _moveSpeedBuffer.
        /// </remarks>
        protected virtual void ManageNewSpeedBufferLength()
        {
            // The buffer is only recreated when the size actually changes, which discards earlier
            // samples.
            if (_moveSpeedBuffer == null || _moveSpeedBuffer.MaximumSize != SpeedBuffersLength)
                _moveSpeedBuffer = new LimitedStack<Vector>(SpeedBuffersLength);
        }

        /// <summary>
        /// The adorner layer can only be found once the element is in the visual tree, so debug
        /// mode enabled before loading is completed here.
        /// </summary>
        private void ElementToTouch_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsTouchVisualDebugActive)
                CreateTouchVisualDebugAdorner();
        }

        /// <summary>
        /// Activates the group in which this instance belongs.
        /// The groups allow to manage the independancy of the active touches between themselves.
        /// </summary>
        /// <returns>True if the group is active.</returns>
        private bool TryActivateTouchGroup()
        {
            // The group list is static, so groups are shared across all helper instances. A null
            // TouchGroup is a group of its own, shared by all helpers that leave it unset.
            if (!_activatedTouchGroups.Contains(TouchGroup))
            {
                _activatedTouchGroups.Add(TouchGroup);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Deactivates the group in which this instance belongs.
        /// </summary>
        private void ReleaseTouchGroup()
        {
            if (_activatedTouchGroups.Contains(TouchGroup))
                _activatedTouchGroups.Remove(TouchGroup);
        }

        private void CreateTouchVisualDebugAdorner()
        {
            // Can return null when no adorner layer is above the element; then all debug drawing
            // is skipped.
            _elementToTouchAdornerLayer = AdornerLayer.GetAdornerLayer(_ElementToTouch);
        }

        /// <summary>
        /// Removes the visual debug adorner from its layer.
        /// </summary>
        private void DeleteTouchVisualDebugAdorner()
        {
            if (_elementToTouchAdornerLayer != null)
            {
                foreach (TouchPointEllipseAdorner adorner in _followingTouchPointsDictionary.Values)
                    _elementToTouchAdornerLayer.Remove(adorner);

                _followingTouchPointsDictionary.Clear();
                _elementToTouchAdornerLayer = null;
            }
        }

        /// <summary>
        /// Calculates the average from a move speed vectors buffer.
        /// </summary>
        /// <param name="vectorsBuffer">Move speed buffer.</param>
        /// <returns>The average of move speeds.</returns>
        private Vector CalculateMoveSpeedBufferAverage(IEnumerable<Vector> vectorsBuffer)
        {
            double totalX = 0;
            double totalY = 0;
            // An empty buffer yields a zero vector instead of dividing by zero.
            int count = vectorsBuffer.Count();
            if (count > 0)
            {
                foreach (Vector vector in vectorsBuffer)
                {
                    totalX += vector.X;
                    totalY += vector.Y;
                }
                totalX = totalX / count;
                totalY = totalY / count;
            }
            return new Vector(totalX, totalY);
        }
    }
}
