/*
 * Tracks a gesture made with several fingers: their average position drives the shared drag
 * tracking, and the angle between two of them gives a rotation. AddTouchPoint records each finger
 * and starts detection when exactly MinimalTouchPoints fingers are down. MoveTouchPoint updates a
 * finger, feeds the average point to MovePoint, captures all fingers once a drag starts, and
 * measures the rotation angle and its speed. RemoveTouchPoint ends the gesture when fewer fingers
 * than the minimum remain, and all three methods share one dictionary of finger positions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace Concept.Utils.Wpf
{
    public class MultiTouchHelper : BaseTouchHelper
    {
        // Minimal rotation needed to start the touch operation
        private const int DefaultMinimalTouchRotation = 5;
        /// <summary>
        /// Degrees the rotation must exceed, measured from the starting angle, before the state
        /// becomes Rotating.
        /// </summary>
        public double MinimalTouchRotation { get; set; }

        // Numbers of finger on the control
        private const int DefaultMinimalTouchPoints = 2;
        /// <summary>
        /// Exact finger count that starts detection; the gesture ends when fewer fingers remain.
        /// </summary>
        public uint MinimalTouchPoints { get; set; }

        public TouchRotationStates TouchRotationState { get; private set; }

        public double InitialTouchAngle { get; private set; }
        public double CurrentTouchAngle { get; private set; }

        /// <summary>
        /// Rotation since detection started, in degrees within -180..180.
        /// </summary>
        public double TouchAngleDelta { get; private set; }

        #region private members
        /// <summary>
        /// Latest position of each finger in element coordinates, keyed by device.
        /// </summary>
        private readonly Dictionary<TouchDevice, Point> _touchDevicePoints = new Dictionary<TouchDevice, Point>();

        /// <summary>
        /// Set only while the fingers are being captured, so any MoveTouchPoint call made during
        /// that capture changes nothing and returns false.
        /// </summary>
        private bool _captureTouchGeneratedEvent;

        private LimitedStack<double> _rotationSpeedBuffer;

        private DateTime _lastTouchPointTime;
        #endregion

        /// <summary>
        /// The base constructor has already set SpeedBuffersLength, which runs the override below
        /// and creates the rotation buffer.
        /// </summary>
        public MultiTouchHelper(FrameworkElement elementToTouch)
            : base(elementToTouch)
        {
            MinimalTouchRotation = DefaultMinimalTouchRotation;
            MinimalTouchPoints = DefaultMinimalTouchPoints;
        }

        /// <summary>
        /// Example with the default of two: the first finger is only recorded; the second starts
        /// detection at the fingers' midpoint and angle; a third finger before any drag has started
        /// ends the detection. Once a drag is Moving, more fingers are simply added to the average.
        /// </summary>
        public void AddTouchPoint(TouchEventArgs e)
        {
            Point touchPoint = e.GetTouchPoint(_ElementToTouch).Position;

            AddDebugPoint(e.TouchDevice.Id, touchPoint);

            _touchDevicePoints[e.TouchDevice] = touchPoint;
            if (_touchDevicePoints.Count == MinimalTouchPoints && TouchMoveState == TouchMoveStates.None)
            {
                StartTouch();
                TouchMoveState = TouchMoveStates.DetectingMove;
                TouchRotationState = TouchRotationStates.DetectingRotation;
                InitialTouchPoint = CalculateResultantPoint(_touchDevicePoints.Values);
                InitialTouchAngle = CalculateResultantAngle(_touchDevicePoints.Values);
                TouchAngleDelta = 0;
            }
            if (_touchDevicePoints.Count != MinimalTouchPoints && TouchMoveState == TouchMoveStates.DetectingMove)
            {
                EndTouch();
                TouchMoveState = TouchMoveStates.None;
            }
        }

        public bool MoveTouchPoint(TouchEventArgs e)
        {
            // make visible the following control pointer only if the movetimer is completed 
            if (IsMinimalMovePointIntervalTimeElapsed)
            {
                Point touchPoint = e.GetTouchPoint(_ElementToTouch).Position;
                MoveDebugPoint(e.TouchDevice.Id, touchPoint);
                if (!_captureTouchGeneratedEvent)
                {
                    if (TouchMoveState != TouchMoveStates.None)
                    {
                        _touchDevicePoints[e.TouchDevice] = touchPoint;

                        // Only the MovePoint call that starts the drag returns true, so the
                        // capture happens once per gesture; unlike in the mouse helper, this call
                        // itself then returns true.
                        if (MovePoint(e.TouchDevice.Id, CalculateResultantPoint(_touchDevicePoints.Values)))
                        {
                            _captureTouchGeneratedEvent = true;
                            foreach (TouchDevice device in _touchDevicePoints.Keys)
                            {
                                _ElementToTouch.CaptureTouch(device);
                            }
                            _captureTouchGeneratedEvent = false;
                        }

                        //Calculate the rotation speed
                        double lastTouchAngleDelta = TouchAngleDelta;
                        CurrentTouchAngle = CalculateResultantAngle(_touchDevicePoints.Values);
                        // Measured from the angle at the start and wrapped to -180..180. Example:
                        // going from 170° to -170° gives a delta of 20.
                        TouchAngleDelta = WrapDegrees(CurrentTouchAngle - InitialTouchAngle);

                        DateTime now = DateTime.Now;
                        var timeDelta = now.Subtract(_lastTouchPointTime).TotalMilliseconds;
                        // Rotation speed in degrees per millisecond; the change is wrapped again
                        // so that a jump across ±180 counts as a small turn.
                        _rotationSpeedBuffer.Push((WrapDegrees(TouchAngleDelta - lastTouchAngleDelta) / timeDelta));
                        _lastTouchPointTime = now;

                        if (TouchRotationState == TouchRotationStates.DetectingRotation && Math.Abs(TouchAngleDelta) > MinimalTouchRotation)
                        {
                            TouchRotationState = TouchRotationStates.Rotating;
                        }
                    }

                }

                return !_captureTouchGeneratedEvent && TouchMoveState == TouchMoveStates.Moving;
            }

            return false;
        }

        /// <summary>
        /// Lifting one of three fingers with a minimum of two keeps the gesture going on the
        /// remaining pair. Dropping below the minimum clears every finger and returns the result of
        /// EndTouch; a device that was never recorded only loses its debug ellipse.
        /// </summary>
        public bool RemoveTouchPoint(TouchEventArgs e)
        {
            RemoveDebugPoint(e.TouchDevice.Id);
            bool effectiveTouch = false;
            if (_touchDevicePoints.ContainsKey(e.TouchDevice))
            {
                _touchDevicePoints.Remove(e.TouchDevice);
                if (_touchDevicePoints.Count < MinimalTouchPoints)
                {
                    _touchDevicePoints.Clear();

                    effectiveTouch = EndTouch();
                }
            }
            return effectiveTouch;
        }

        public double GetAverageRotationSpeed()
        {
            return CalculateAngleSpeedBufferAverage(_rotationSpeedBuffer);
        }

        /// <summary>
        /// Applies the same size rule to the rotation buffer as the base applies to the speed
        /// buffer.
        /// </summary>
        protected override void ManageNewSpeedBufferLength()
        {
            base.ManageNewSpeedBufferLength();
            if (_rotationSpeedBuffer == null || _rotationSpeedBuffer.MaximumSize != SpeedBuffersLength)
                _rotationSpeedBuffer = new LimitedStack<double>(SpeedBuffersLength);
        }

        /// <summary>
        /// One correction is enough for a difference of two Atan2 angles, which lies in -360..360:
        /// -190 becomes 170 and 200 becomes -160.
        /// </summary>
        private static double WrapDegrees(double degrees)
        {
            if (degrees > 180)
                return degrees - 360;
            if (degrees < -180)
                return degrees + 360;
            return degrees;
        }

        /// <summary>
        /// Mean of the rotation speed samples, or 0 when there are none.
        /// </summary>
        private double CalculateAngleSpeedBufferAverage(IEnumerable<double> angleSpeeds)
        {
            double average = 0;
            int count = angleSpeeds.Count();
            if (count > 0)
            {
                foreach (double speed in angleSpeeds)
                    average += speed;

                return average / count;
            }
            else
                return 0;
        }


        /// <summary>
        /// Average of the points: (0,0) and (10,20) give (5,10); no points give (0,0).
        /// </summary>
        private Point CalculateResultantPoint(IEnumerable<Point> multiPoints)
        {
            double resultX = 0;
            double resultY = 0;
            int count = multiPoints.Count();
            if (count > 0){
                foreach (Point item in multiPoints)
                {
                    resultX = resultX + item.X;
                    resultY = resultY + item.Y;
                }

                resultX /= count;
                resultY /= count;
            }
            return new Point(resultX, resultY);
        }

        /// <summary>
        /// Angle in degrees of the line from the second point to the first, taken from the
        /// dictionary's first two values; any further fingers are ignored. Example: (0,10) and
        /// (0,0) give 90, which points down the screen because WPF's Y grows downward. Fewer than
        /// two points give 0.
        /// </summary>
        private double CalculateResultantAngle(IEnumerable<Point> multiPoints)
        {
            double resultDegrees = 0;
            List<Point> listMultiPoints = multiPoints.ToList();

            if (listMultiPoints.Count >= 2)
            {
                double deltaX = (listMultiPoints[0].X - (listMultiPoints[1]).X);
                resultDegrees = (Math.Atan2((listMultiPoints[0].Y - listMultiPoints[1].Y), deltaX) * 180 / Math.PI);
            }
            return resultDegrees;
        }

    }
}
