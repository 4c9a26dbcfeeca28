using System.Windows.Input;
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Class for managing screen mouse buttons - dragging simulation.
    /// </summary>
    public class MouseTouchHelper : BaseTouchHelper
    {
        /// <summary>
        /// Toggled around capture and release calls so that the event raised by capturing or
        /// releasing the mouse is skipped once.
        /// </summary>
        private bool _captureMouseGeneratedEvent;

        public static bool ForceMouseTouch { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="elementToTouch">A Framework Element to touch.</param>
        public MouseTouchHelper(FrameworkElement elementToTouch)
            : base(elementToTouch)
        { }

        /// <summary>
        /// Digests a mouse down event.
        /// </summary>
        /// <param name="e">The MouseEventArgs of the event.</param>
        public void InitializeMouseTouch(MouseEventArgs e)
        {
            // The start point is recorded only; nothing starts moving until MoveMousePoint passes
            // the threshold.
            var initialTouchPoint = e.GetPosition(_ElementToTouch);

            InitialTouchPoint = initialTouchPoint;
            TouchMoveState = TouchMoveStates.DetectingMove;
        }

        /// <summary>
        /// Digest a mouse move event to calculate dragging speed.
        /// </summary>
        /// <param name="e">The MouseEventArgs of the event.</param>
        /// <returns>True if the move it occuring on the mouse button.</returns>
        public bool MoveMousePoint(MouseEventArgs e)
        {
            if (IsMinimalMovePointIntervalTimeElapsed)
            {
                Point capturedTouchMouse = e.GetPosition(_ElementToTouch);
                if (!_captureMouseGeneratedEvent)
                {
                    if (MovePoint(MousePointId, capturedTouchMouse))
                    {
                        AddDebugPoint(MousePointId, capturedTouchMouse);
                        // Here StartTouch resets the timing only after Moving is reached, so the
                        // earlier speed samples used the previous gesture's timestamp.
                        StartTouch();
                        _captureMouseGeneratedEvent = true;
                        // Capture keeps move and up events flowing after the pointer leaves the
                        // element. The event this raises is then skipped through
                        // _captureMouseGeneratedEvent.
                        _ElementToTouch.CaptureMouse();
                    }
                    if (TouchMoveState == TouchMoveStates.Moving)
                        MoveDebugPoint(MousePointId, capturedTouchMouse);
                }
                else
                    _captureMouseGeneratedEvent = false;
                return !_captureMouseGeneratedEvent && TouchMoveState == TouchMoveStates.Moving;
            }
            else
                return false;
        }

        /// <summary>
        /// Handles mouse up. Returns true if a drag had reached Moving, so callers can tell a drag
        /// from a click.
        /// </summary>
        public bool RemoveMouseTouch()
        {
            RemoveDebugPoint(MousePointId);

            bool result = false;
            if (!_captureMouseGeneratedEvent)
            {
                // The flag is set before releasing capture so the event that the release raises is
                // skipped.
                _captureMouseGeneratedEvent = true;
                // Possible cause : mouse runaway (not released mouse after dragging loop ?)
                _ElementToTouch.ReleaseMouseCapture();
                result = EndTouch();
            }
            else
                _captureMouseGeneratedEvent = false;
            return result;
        }
    }
}
