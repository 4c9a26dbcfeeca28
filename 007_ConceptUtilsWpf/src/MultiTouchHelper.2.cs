using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Class for managing multitouch dragging and rotation simulation.
    /// </summary>
    public class MultiTouchHelper : BaseTouchHelper
    {
        private const int DefaultMinimalTouchRotation = 5;
        private const int DefaultMinimalTouchPoints = 2;

        /// <summary>
        /// The flag is set around the CaptureTouch calls so events raised during capture are not
        /// handled.
        /// </summary>
        private bool _captureTouchGeneratedEvent;
        private LimitedStack<double> _rotationSpeedBuffer;
        /// <summary>
        /// Used to calculate the average speed of a touch action.
        /// </summary>
        private DateTime _lastTouchPointTime;
        /// <summary>
        /// Last known position of each touch device. The gesture uses the average of all these
        /// positions and the angle between two of them.
        /// </summary>
        private readonly Dictionary<TouchDevice, Point> _touchDevicePoints = new Dictionary<TouchDevice, Point>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elementToTouch">A Framework Element to touch.</param>
        public MultiTouchHelper(FrameworkElement elementToTouch)
            : base(elementToTouch)
        {
            // MinimalTouchPoints is an exact count: a gesture only starts when exactly this many
            // fingers are down.
            MinimalTouchRotation = DefaultMinimalTouchRotation;
            MinimalTouchPoints = DefaultMinimalTouchPoints;
        }

        /// <summary>
        /// Sets the minimal touch pointes for starting moving or rotation.
        /// </summary>
        public uint MinimalTouchPoints { get; set; }

        /// <summary>
        /// Sets the minimal touch rotation in degrees for start rotating.
        /// </summary>
        public double MinimalTouchRotation { get; set; }

        /// <summary>
        /// State of the rotation action.
        /// </summary>
        public TouchRotationStates TouchRotationState { get; private set; }

        /// <summary>
        /// The initial touch angle point where rotation started.
        /// </summary>
        public double InitialTouchAngle { get; private set; }

        /// <summary>
        /// The current angle touch point.
        /// </summary>
        public double CurrentTouchAngle { get; private set; }

        /// <summary>
        /// The angle difference since the rotation started.
        /// </summary>
        public double TouchAngleDelta { get; private set; }

        /// <summary>
        /// Digest multiple touch points down event.
        /// </summary>
        /// <param name="e">The TouchEventArgs of the event.</param>
        public void AddTouchPoint(TouchEventArgs e)
        {
            Point touchPoint = e.GetTouchPoint(_ElementToTouch).Position;

            AddDebugPoint(e.TouchDevice.Id, touchPoint);

            _touchDevicePoints[e.TouchDevice] = touchPoint;
            // The gesture starts when the count reaches MinimalTouchPoints; the start point and
            // angle come from the fingers present at that moment.
            if (_touchDevicePoints.Count == MinimalTouchPoints && TouchMoveState == TouchMoveStates.None)
            {
                StartTouch();
                TouchMoveState = TouchMoveStates.DetectingMove;
                TouchRotationState = TouchRotationStates.DetectingRotation;
                InitialTouchPoint = CalculateResultantPoint(_touchDevicePoints.Values);
                InitialTouchAngle = CalculateResultantAngle(_touchDevicePoints.Values);
                TouchAngleDelta = 0;
            }
            // An extra finger during detection cancels the gesture; once Moving, more fingers only
            // shift the resultant point.
            if (_touchDevicePoints.Count != MinimalTouchPoints && TouchMoveState == TouchMoveStates.DetectingMove)
            {
                EndTouch();
                TouchMoveState = TouchMoveStates.None;
            }
        }

        /// <summary>
        /// Digest touch points move event to calculate dragging and rotating speeds.
        /// </summary>
        /// <param name="e">The TouchEventArgs of the event.</param>
        /// <returns>True if the move it occuring on the mouse button.</returns>
        public bool MoveTouchPoint(TouchEventArgs e)
        {
            if (IsMinimalMovePointIntervalTimeElapsed)
            {
                Point touchPoint = e.GetTouchPoint(_ElementToTouch).Position;

                MoveDebugPoint(e.TouchDevice.Id, touchPoint);

                if (!_captureTouchGeneratedEvent)
                {
                    if (TouchMoveState != TouchMoveStates.None)
                    {
                        // Other fingers keep their last positions; only the moving device is
                        // updated before averaging.
                        _touchDevicePoints[e.TouchDevice] = touchPoint;

                        // The device id is passed to MovePoint, but only the averaged point is
                        // used for the movement itself.
                        if (MovePoint(e.TouchDevice.Id, CalculateResultantPoint(_touchDevicePoints.Values)))
                        {
                            _captureTouchGeneratedEvent = true;
                            foreach (TouchDevice touchDevice in _touchDevicePoints.Keys)
                            {
                                _ElementToTouch.CaptureTouch(touchDevice);
                            }
                            _captureTouchGeneratedEvent = false;
                        }

                        // Multitouch rotation detection
                        double lastAngleDelta = TouchAngleDelta;
                        CurrentTouchAngle = CalculateResultantAngle(_touchDevicePoints.Values);
                        // Atan2 wraps at ±180 degrees, so the step since the last delta is brought
                        // into -180..180 before it is accumulated.
                        double angleStep = CurrentTouchAngle - InitialTouchAngle - lastAngleDelta;
                        angleStep -= 360.0 * Math.Round(angleStep / 360.0);
                        TouchAngleDelta = lastAngleDelta + angleStep;

                        DateTime now = DateTime.Now;
                        double timeIntervalMs = now.Subtract(_lastTouchPointTime).TotalMilliseconds;
                        _rotationSpeedBuffer.Push((TouchAngleDelta - lastAngleDelta) / timeIntervalMs);
                        _lastTouchPointTime = now;

                        // Rotation and move detection are independent: a gesture can rotate
                        // without moving, and the reverse.
                        if (TouchRotationState == TouchRotationStates.DetectingRotation && Math.Abs(TouchAngleDelta) > MinimalTouchRotation)
                            TouchRotationState = TouchRotationStates.Rotating;
                    }
                }
                return !_captureTouchGeneratedEvent && TouchMoveState == TouchMoveStates.Moving;
            }
            else
                return false;
        }

        /// <summary>
        /// Digest a touch point up event.
        /// </summary>
        /// <returns>Moving or not.</returns>
        public bool RemoveTouchPoint(TouchEventArgs e)
        {
            RemoveDebugPoint(e.TouchDevice.Id);

            bool result = false;
            // Devices that arrived with no gesture tracked still get their debug marker removed
            // above.
            if (_touchDevicePoints.ContainsKey(e.TouchDevice))
            {
                _touchDevicePoints.Remove(e.TouchDevice);
                // Dropping below the minimum ends the whole gesture; the remaining fingers are
                // forgotten and must be placed again.
                if (_touchDevicePoints.Count < MinimalTouchPoints)
                {
                    _touchDevicePoints.Clear();
                    result = EndTouch();
                }
            }
            return result;
        }

        /// <summary>
        /// Calculates the average of the last recorded angle speeds.
        /// </summary>
        /// <returns>The average angle speed</returns>
        public double GetAverageRotationSpeed()
        {
            return (double)CalculateAngleSpeedBufferAverage(_rotationSpeedBuffer);
        }

        protected override void ManageNewSpeedBufferLength()
        {
            base.ManageNewSpeedBufferLength();
            if (_rotationSpeedBuffer == null || _rotationSpeedBuffer.MaximumSize != SpeedBuffersLength)
                _rotationSpeedBuffer = new LimitedStack<double>(SpeedBuffersLength);
        }

        /// <summary>
        /// Calculates the average from an angle speed buffer.
        /// </summary>
        /// <param name="angleSpeeds">Angle speed buffer.</param>
        /// <returns>The average of angle speeds.</returns>
        private double CalculateAngleSpeedBufferAverage(IEnumerable<double> angleSpeeds)
        {
            double total = 0;
            int count = angleSpeeds.Count();
            if (count > 0)
            {
                foreach (double angleSpeed in angleSpeeds)
                    total += angleSpeed;
                return total / count;

            }
            return 0;
        }

        /// <summary>
        /// Calculates the resultant point from multiple touch points.
        /// </summary>
        /// <param name="multiPoints">Multiple touch points.</param>
        /// <returns>The resultant point.</returns>
        private Point CalculateResultantPoint(IEnumerable<Point> multiPoints)
        {
            double totalX = 0;
            double totalY = 0;
            int count = multiPoints.Count();
            if (count > 0)
            {
                foreach (Point point in multiPoints)
                {
                    totalX += point.X;
                    totalY += point.Y;
                }
                totalX = totalX / count;
                totalY = totalY / count;
            }
            return new Point(totalX, totalY);
        }

        /// <summary>
        /// Calculates the resultant angle from multiple touch points.
        /// </summary>
        /// <param name="multiPoints">Multiple touch points.</param>
        /// <returns>The resultant angle.</returns>
        private double CalculateResultantAngle(IEnumerable<Point> multiPoints)
        {
            double result = 0;
            List<Point> multiPointsList = multiPoints.ToList();
            if (multiPointsList.Count >= 2)
            {
                // Only the first two points in dictionary order give the angle, so with three or
                // more fingers the pair used depends on insertion order. For example, points (0,0)
                // and (10,10) give -135 degrees.
                double x = multiPointsList[0].X - multiPointsList[1].X;
                double y = multiPointsList[0].Y - multiPointsList[1].Y;
                result = Math.Atan2(y, x) * 180.0 / Math.PI;
            }
            return result;
        }
    }
}
