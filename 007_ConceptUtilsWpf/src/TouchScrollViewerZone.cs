using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Scroll viewer that a press-move-release scrolls, with the mouse or a finger: the content
    /// follows the move once it is longer than MinimalMove (DetectingMove, then Moving), and on
    /// release a <see cref="ScrollViewerAnimation"/> goes on at the release speed and slows down.
    /// </summary>
    public class TouchScrollViewerZone : ScrollViewer
    {
        /// <summary>Move below which a press is still a click on the content, as BaseTouchHelper's default.</summary>
        private const double MinimalMove = 5;

        private readonly ScrollViewerAnimation _animation;
        private TouchScrollViewerStates _state;
        private Point _pressPoint;
        private Point _lastPoint;
        private DateTime _lastTime;
        /// <summary>Speed of the last move, in pixels per millisecond.</summary>
        private Vector _speed;

        public TouchScrollViewerZone()
        {
            _animation = new ScrollViewerAnimation(this);
        }

        /// <summary>Scrolls the content along with a horizontal move of the given distance.</summary>
        public void ScrollViewerMoveHorizontal(double move)
        {
            ScrollToHorizontalOffset(HorizontalOffset - move);
        }

        /// <summary>Scrolls the content along with a vertical move of the given distance.</summary>
        public void ScrollViewerMoveVertical(double move)
        {
            ScrollToVerticalOffset(VerticalOffset - move);
        }

        // A finger reaches the zone as the mouse events Windows makes from it, as with
        // MouseTouchHelper. A move is marked handled only while the content follows it; taking
        // the capture then also takes it from a button pressed in the content.

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            Press(e.GetPosition(this), e.OriginalSource);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && Move(e.GetPosition(this)))
            {
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (Release())
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A press stops the inertia and starts detecting a move, unless it is on a scroll bar,
        /// which scrolls by itself.
        /// </summary>
        private void Press(Point point, object source)
        {
            _animation.Stop();
            _state = VisualTreeHelpers.FindFirstAncestorOrSelf<ScrollBar>(source as DependencyObject) == null
                ? TouchScrollViewerStates.DetectingMove : TouchScrollViewerStates.Normal;
            _pressPoint = _lastPoint = point;
            _lastTime = DateTime.Now;
            _speed = new Vector();
        }

        /// <summary>
        /// Scrolls the content with the move once it has gone past MinimalMove; true while it does.
        /// </summary>
        private bool Move(Point point)
        {
            if (_state == TouchScrollViewerStates.DetectingMove && (point - _pressPoint).Length > MinimalMove)
                _state = TouchScrollViewerStates.Moving;
            if (_state != TouchScrollViewerStates.Moving)
                return false;

            DateTime now = DateTime.Now;
            Vector move = point - _lastPoint;
            double elapsed = (now - _lastTime).TotalMilliseconds;
            // The move Windows repeats when the capture is taken is no move and keeps the speed.
            if (elapsed > 0 && move.Length > 0)
                _speed = move / elapsed;
            _lastPoint = point;
            _lastTime = now;
            ScrollViewerMoveHorizontal(move.X);
            ScrollViewerMoveVertical(move.Y);
            return true;
        }

        /// <summary>Ends the press; after a move the content goes on at the release speed. True after a move.</summary>
        private bool Release()
        {
            bool wasMoving = _state == TouchScrollViewerStates.Moving;
            _state = TouchScrollViewerStates.Normal;
            if (wasMoving)
                _animation.Start(_speed);
            return wasMoving;
        }
    }
}
