/*
 * Drives the shared drag tracking from mouse events. InitializeMouseTouch sets the start point and
 * begins detection, MoveMousePoint feeds throttled positions and captures the mouse when a drag
 * starts, and RemoveMouseTouch releases the capture and ends the gesture. A flag set when
 * capturing or releasing makes the next MoveMousePoint or RemoveMouseTouch call only clear it.
 */
using System.Windows;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    public class MouseTouchHelper : BaseTouchHelper
    {
        public static bool ForceMouseTouch { get; set; }

        private bool _captureMouseGeneratedEvent;

        public MouseTouchHelper(FrameworkElement elementToTouch)
            : base(elementToTouch)
        {
        }

        public void InitializeMouseTouch(MouseEventArgs e)
        {
            Point touchPoint = e.GetPosition(_ElementToTouch);

            InitialTouchPoint = touchPoint;
            TouchMoveState = TouchMoveStates.DetectingMove;
        }

        /// <summary>
        /// Returns false on the call that starts the drag. The next throttled call only clears the
        /// capture flag and returns true without moving the point, and later calls return true
        /// while Moving.
        /// </summary>
        public bool MoveMousePoint(MouseEventArgs e)
        {
            // make visible the following control pointer only if the movetimer is completed 
            if (IsMinimalMovePointIntervalTimeElapsed)
            {
                Point touchPoint = e.GetPosition(_ElementToTouch);
                if (!_captureMouseGeneratedEvent)
                {
                    if (MovePoint(MousePointId, touchPoint))
                    {
                        AddDebugPoint(MousePointId, touchPoint);
                        StartTouch();
                        _captureMouseGeneratedEvent = true;
                        _ElementToTouch.CaptureMouse();
                    }
                    if (TouchMoveState == TouchMoveStates.Moving)
                    {
                        MoveDebugPoint(MousePointId, touchPoint);
                    }
                }
                else
                    _captureMouseGeneratedEvent = false;

                return !_captureMouseGeneratedEvent && TouchMoveState == TouchMoveStates.Moving;
            }
            return false;
        }

        /// <summary>
        /// When the flag is clear, this releases capture and returns the result of EndTouch; when
        /// the flag is set, the call only clears it and the gesture stays open.
        /// </summary>
        public bool RemoveMouseTouch()
        {
            RemoveDebugPoint(MousePointId);
            bool effectiveTouch = false;
            if (!_captureMouseGeneratedEvent)
            {
                _captureMouseGeneratedEvent = true;
                _ElementToTouch.ReleaseMouseCapture();
                effectiveTouch = EndTouch();
            }
            else
                _captureMouseGeneratedEvent = false;
            return effectiveTouch;
        }
    }
}
