/*
 * Slides a panel out from a bar when the user clicks or drags the bar, or when code calls Open and
 * Close. VisibleArea is the one value that drives the display: the storyboard animates it, mouse
 * drags set it directly, and every change moves the move part through its margins. When IsOver is
 * false, each change also resizes the control. A press on PART_Bar starts a preview, moving past a
 * 10-pixel threshold turns it into a drag, and on release a Speed sample of recent moves decides
 * between open and close. The drag and animation paths use both template parts, so the template is
 * expected to supply PART_Bar and PART_Move.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    [TemplatePart(Name = ElementMove, Type = typeof(Panel))]
    [TemplatePart(Name = ElementBar, Type = typeof(Panel))]
    public class NotificationBar : HeaderedContentControl
    {
        #region Constructor

        /// <summary>
        /// Points the default style key at this type, so the theme style keyed to NotificationBar
        /// is used instead of the HeaderedContentControl style.
        /// </summary>
        static NotificationBar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationBar), new FrameworkPropertyMetadata(typeof(NotificationBar)));
        }

        /// <summary>
        /// Builds one reusable 300 ms eased animation of VisibleArea, targeted at this control.
        /// AnimateOpen and AnimateClose only change its To value and restart the storyboard. IsOver
        /// starts true, so by default the panel overlays its neighbours instead of growing the
        /// control.
        /// </summary>
        public NotificationBar()
        {
            _moveAnimation = new DoubleAnimation();
            _moveAnimation.Duration = TimeSpan.FromMilliseconds(300);
            _moveAnimation.EasingFunction = new PowerEase();
            _storyboard = new Storyboard();
            _storyboard.Children.Add(_moveAnimation);
            _storyboard.Completed += _storyboard_Completed;
            Storyboard.SetTarget(_moveAnimation, this);
            Storyboard.SetTargetProperty(_moveAnimation, new PropertyPath(VisibleAreaProperty));
            // Speed.Value only uses moves recorded within 250 ms of the newest sample.
            _speed = new Speed(TimeSpan.FromMilliseconds(250));
            IsOver = true;
            Loaded += NotificationBar_Loaded;
        }

        /// <summary>
        /// Runs after each open or close animation and sets the final IsOpen. The bar counts as
        /// open only when more than NbPixelToMove (10) pixels are shown, which replaces the
        /// provisional IsOpen set when the animation began.
        /// </summary>
        private void _storyboard_Completed(object sender, EventArgs e)
        {
            IsOpen = VisibleArea > NbPixelToMove;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the NotificationBar.
        /// </summary>
        public void Close()
        {
            AnimateClose();
        }

        /// <summary>
        /// Open the NotificationBar with a given size.
        /// </summary>
        /// <param name="size">The open size.</param>
        public void Open(double size)
        {
            // Only resizes a bar that is already open and is neither being pressed nor closing; on
            // a closed bar the call does nothing.
            if (IsOpen && !_isPreviewMoving && !_isClosing)
            {
                AnimateOpen(size);
            }
        }

        #endregion

        #region Dependency property

        /// <summary>
        /// When IsOver is true, the move part overflows past the control's bounds and covers its
        /// neighbours. When it is false, OnVisibleAreaChanged grows the control's Height or Width
        /// by VisibleArea.
        /// </summary>
        public static readonly DependencyProperty IsOverProperty = DependencyProperty.Register("IsOver", typeof(bool), typeof(NotificationBar), new UIPropertyMetadata());
        public static readonly DependencyProperty ExpandDirectionProperty = DependencyProperty.Register("ExpandDirection", typeof(ExpandDirection), typeof(NotificationBar), new UIPropertyMetadata());
        /// <summary>
        /// VisibleArea is how many pixels the panel is slid out beyond the bar. Drags keep it
        /// between 0 and getMaximumVisibleArea, and its change callback redraws the layout.
        /// </summary>
        public static readonly DependencyProperty VisibleAreaProperty = DependencyProperty.Register("VisibleArea", typeof(double), typeof(NotificationBar), new UIPropertyMetadata(new PropertyChangedCallback((s, e) => (s as NotificationBar).OnVisibleAreaChanged(e))));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(NotificationBar), new UIPropertyMetadata(false));

        public bool IsOver
        {
            get { return (bool)GetValue(IsOverProperty); }
            set { SetValue(IsOverProperty, value); }
        }

        public ExpandDirection ExpandDirection
        {
            get { return (ExpandDirection)GetValue(ExpandDirectionProperty); }
            set { SetValue(ExpandDirectionProperty, value); }
        }

        public double VisibleArea
        {
            get { return (double)GetValue(VisibleAreaProperty); }
            set { SetValue(VisibleAreaProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Inside a DockPanel the bar expands away from its docked edge: Bottom gives Up, Left
        /// gives Right, and so on. Under any other parent the ExpandDirection set on the control is
        /// kept.
        /// </summary>
        private void NotificationBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (Parent is DockPanel)
            {
                switch (DockPanel.GetDock(this))
                {
                    case Dock.Bottom:
                        ExpandDirection = ExpandDirection.Up;
                        break;
                    case Dock.Left:
                        ExpandDirection = ExpandDirection.Right;
                        break;
                    case Dock.Right:
                        ExpandDirection = ExpandDirection.Left;
                        break;
                    case Dock.Top:
                        ExpandDirection = ExpandDirection.Down;
                        break;
                    default:
                        break;
                }
                // Reapplied because the axis that gets a fixed size depends on ExpandDirection,
                // which may have just changed.
                updateHeight();
            }
        }

        /// <summary>
        /// A press stops any running animation and arms a preview drag. The value is read before
        /// Stop and written back afterwards, because stopping a storyboard removes the animated
        /// value and would snap VisibleArea back to its base value.
        /// </summary>
        private void _barPart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isPreviewMoving = true;
            _isAlreadyOpen = false;
            // Positions are taken relative to the window so they stay comparable while the bar
            // itself moves.
            _window = Window.GetWindow(this);

            _lastPosition = getNewPosition(e.GetPosition(_window));

            var currentVisibleArea = VisibleArea;
            _storyboard.Stop();
            VisibleArea = currentVisibleArea;
            _totalMove = 0;
            _speed.Reset();
            _movePart.Opacity = 1;

            // A closed bar first sizes the move part against the parent panel, so the drag range
            // is known.
            if (!IsOpen)
            {
                InitializeOpen();
            }
            IsOpen = VisibleArea > 0;
        }

        /// <summary>
        /// Before the 10-pixel threshold, moves only add up in _totalMove. After it, each move
        /// changes VisibleArea directly, clamped to 0..getMaximumVisibleArea, and is recorded for
        /// the release speed.
        /// </summary>
        private void _barPart_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMoving)
            {
                // Capture is taken once, on the first real drag move, so the drag keeps receiving
                // moves after the pointer leaves the bar.
                if (!_isMouseCaptured)
                {
                    BarPart.CaptureMouse();
                    _isMouseCaptured = true;
                }

                updateMoveAndPosition(e);

                double visibleArea = VisibleArea + _lastMove;
                // A closing move is applied only while the pointer is on the collapsed half of the
                // bar, and an opening move only while it is on the far half. This keeps the bar
                // still until the pointer has caught up with its middle. Example, Down with a 40
                // px bar: a move up with the pointer at Y 30 is ignored, and at Y 10 it is
                // applied.
                if (_lastMove < 0)
                {
                    //Bar MOVE UP
                    e.GetPosition(BarPart);
                    if (isMouseBeforeBar(e))
                    {
                        VisibleArea = getValueInBounds(0, getMaximumVisibleArea(), visibleArea);
                        _speed.Add(_lastMove);
                    }
                }
                else
                {
                    //Bar MOVE DOWN
                    e.GetPosition(BarPart);
                    if (!isMouseBeforeBar(e))
                    {
                        VisibleArea = getValueInBounds(0, getMaximumVisibleArea(), visibleArea);
                        _speed.Add(_lastMove);
                    }
                }
            }
            else if (_isPreviewMoving)
            {
                updateMoveAndPosition(e);
                _totalMove += _lastMove;
                // Example: moves of 4, 3 and 3 pixels reach 10 and start the drag; these moves
                // themselves do not change VisibleArea.
                if (Math.Abs(_totalMove) >= NbPixelToMove)
                {
                    _isMoving = true;
                }
            }
            IsOpen = VisibleArea > 0;
        }

        /// <summary>
        /// On release, a drag is judged by its speed. Below MinimumSpeedToSlide (15), the bar
        /// toggles on IsOpen, which the moves kept as VisibleArea &gt; 0; otherwise a positive
        /// speed opens and a negative one closes. A press without a drag simply toggles.
        /// </summary>
        private void _barPart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isMoving)
            {
                // The zero sample stamps the release time, so a pause before letting go pulls the
                // weighted speed towards zero.
                _speed.Add(0);
                var speed = _speed.Value;
                if (Math.Abs(speed) < MinimumSpeedToSlide)
                {
                    if (IsOpen)
                    {
                        AnimateClose();
                    }
                    else
                    {
                        AnimateOpen();
                    }
                }
                else
                {
                    if (speed > 0)
                    {
                        AnimateOpen();
                    }
                    else
                    {
                        AnimateClose();
                    }
                }
            }
            else if (_isPreviewMoving)
            {
                if (IsOpen)
                {
                    AnimateClose();
                }
                else
                {
                    AnimateOpen();
                }
            }

            if (VisibleArea == 0)
            {
                _movePart.Opacity = 0;
            }
            _isMoving = false;
            BarPart.ReleaseMouseCapture();
            _isMouseCaptured = false;

            _isPreviewMoving = false;

            // This IsOpen is provisional because the animation has only just started;
            // _storyboard_Completed sets the final value.
            IsOpen = VisibleArea > NbPixelToMove;
        }

        /// <summary>
        /// The clip rectangle uses the control's own size, so it is rebuilt on every resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            updateClip();
        }

        #endregion

        #region Template elements

        private const string ElementMove = "PART_Move";
        private const string ElementBar = "PART_Bar";

        #endregion

        #region Control template

        /// <summary>
        /// Looks up both parts. Mouse handlers are attached only when PART_Bar exists, and the move
        /// part starts invisible until some area is shown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _movePart = GetTemplateChild(ElementMove) as Panel;
            BarPart = GetTemplateChild(ElementBar) as Panel;

            if (BarPart != null)
            {
                updateHeight();
                BarPart.MouseDown += _barPart_MouseDown;
                BarPart.MouseMove += _barPart_MouseMove;
                BarPart.MouseUp += _barPart_MouseUp;
            }
            if (_movePart != null)
            {
                _movePart.Opacity = 0;
            }
        }

        /// <summary>
        /// Every VisibleArea change, animated or dragged, lands here. After Open(size), the move
        /// part's length is set to that size first. With IsOver false, the control's length along
        /// the expand axis becomes the bar length plus VisibleArea, floored at 0; for example, a 40
        /// px bar with 120 px shown makes the control 160 px tall.
        /// </summary>
        private void OnVisibleAreaChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_isAlreadyOpen)
            {
                updateMovePartMargins();
            }
            else
            {
                updateMovePartMarginsOpen();
            }
            if (!IsOver)
            {
                if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
                {
                    var height = BarPart.ActualHeight + VisibleArea;
                    Height = height > 0 ? height : 0;
                }
                else
                {
                    var width = BarPart.ActualWidth + VisibleArea;
                    Width = width > 0 ? width : 0;
                }
            }

            if (VisibleArea > 0)
            {
                _movePart.Opacity = 1;
            }
            else
            {
                _movePart.Opacity = 0;
            }
        }

        #endregion

        #region Private

        private bool _isMouseCaptured;
        private double _lastMove;
        /// <summary>
        /// Set by a press on the bar and cleared on release. The press stays a preview until the
        /// 10-pixel threshold sets _isMoving.
        /// </summary>
        private bool _isPreviewMoving;
        private Panel _movePart;
        public Panel BarPart;
        private DoubleAnimation _moveAnimation;
        private Storyboard _storyboard;
        private Window _window;
        /// <summary>
        /// Last pointer coordinate along the expand axis, in window coordinates.
        /// </summary>
        private double _lastPosition;
        private double _totalMove;
        private bool _isMoving;
        /// <summary>
        /// Set only by Open(size) and cleared by the other animations. While it is set, _size is
        /// reapplied to the move part on every VisibleArea change.
        /// </summary>
        private bool _isAlreadyOpen;
        private double _size;
        /// <summary>
        /// Set by AnimateClose and cleared only by AnimateOpen; Open(size) is refused while it is
        /// set.
        /// </summary>
        private bool _isClosing;
        private Speed _speed;

        /// <summary>
        /// Walks up the visual tree to the nearest Panel ancestor, which the clip and the move-part
        /// sizing are measured against.
        /// </summary>
        private Panel getParentPanel()
        {
            var parent = VisualTreeHelper.GetParent(this);
            while (!(parent is Panel))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return ((Panel)parent);
        }

        /// <summary>
        /// Fixes the control's size on the expand axis to the bar's declared size and leaves the
        /// other axis automatic (NaN).
        /// </summary>
        private void updateHeight()
        {
            if (BarPart != null)
            {
                if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
                {
                    Height = BarPart.Height;
                    Width = double.NaN;
                }
                else
                {
                    Height = double.NaN;
                    Width = BarPart.Width;
                }
            }
        }

        /// <summary>
        /// Places the move part so that its last bar-length sits under the bar and VisibleArea more
        /// of it is revealed. Example, Down with a 300 px move part and a 40 px bar: VisibleArea 0
        /// gives a top margin of -260, and VisibleArea 260 gives 0. With IsOver, the opposite
        /// margin goes negative by VisibleArea, so the part overflows the control instead of
        /// needing it to grow.
        /// </summary>
        private void updateMovePartMargins()
        {
            var left = _movePart.Margin.Left;
            var top = _movePart.Margin.Top;
            var right = _movePart.Margin.Right;
            var bottom = _movePart.Margin.Bottom;

            if (ExpandDirection == ExpandDirection.Down)
            {
                top = -_movePart.Height + (BarPart.ActualHeight) + VisibleArea;
                bottom = 0;
                if (IsOver)
                {
                    bottom = -VisibleArea;
                }
            }
            else if (ExpandDirection == ExpandDirection.Up)
            {
                bottom = -_movePart.Height + (BarPart.ActualHeight) + VisibleArea;
                top = 0;
                if (IsOver)
                {
                    top = -VisibleArea;
                }
            }
            else if (ExpandDirection == ExpandDirection.Right)
            {
                left = -_movePart.Width + (BarPart.ActualWidth) + VisibleArea;
                right = 0;
                if (IsOver)
                {
                    right = -VisibleArea;
                }
            }
            else if (ExpandDirection == ExpandDirection.Left)
            {
                right = -_movePart.Width + (BarPart.ActualWidth) + VisibleArea;
                left = 0;
                if (IsOver)
                {
                    left = -VisibleArea;
                }
            }
            _movePart.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// Applies the size requested by Open(size) to the move part before positioning it.
        /// </summary>
        private void updateMovePartMarginsOpen()
        {
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                _movePart.Height = _size;
            }
            else
            {
                _movePart.Width = _size;
            }
            updateMovePartMargins();
        }

        /// <summary>
        /// Animates VisibleArea to 0 from wherever it currently is; IsOpen drops to false at once.
        /// </summary>
        private void AnimateClose()
        {
            _isClosing = true;
            _isAlreadyOpen = false;
            _moveAnimation.To = 0;
            _storyboard.Begin();
            IsOpen = false;
        }

        /// <summary>
        /// Targets the full slide range, which is the move part length minus the bar length, e.g.
        /// 300 - 40 = 260.
        /// </summary>
        private void AnimateOpen()
        {
            _isClosing = false;
            _isAlreadyOpen = false;
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                _moveAnimation.To = _movePart.Height - (BarPart.ActualHeight);
            }
            else
            {
                _moveAnimation.To = _movePart.Width - (BarPart.ActualWidth);
            }
            IsOpen = true;
            _storyboard.Begin();
        }

        /// <summary>
        /// Targets the caller's size minus the bar; for example, Open(300) with a 40 px bar
        /// animates to 260. _size is kept so OnVisibleAreaChanged can resize the move part on each
        /// step.
        /// </summary>
        private void AnimateOpen(double size)
        {
            _isClosing = false;
            _isAlreadyOpen = true;
            _size = size;
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                _moveAnimation.To = size - (BarPart.ActualHeight);
            }
            else
            {
                _moveAnimation.To = size - (BarPart.ActualWidth);
            }
            IsOpen = true;
            _storyboard.Begin();
        }


        /// <summary>
        /// Clears the margin and measures the part against the parent panel. Vertically the part
        /// then takes the parent's full height; horizontally it takes its own desired width.
        /// Margins and clip are then refreshed for the new length.
        /// </summary>
        private void InitializeOpen()
        {
            var parentPanel = getParentPanel();
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                _movePart.Height = double.NaN;
                _movePart.Margin = new Thickness();
                _movePart.Measure(new Size(parentPanel.ActualWidth, parentPanel.ActualHeight));
                _movePart.Height = parentPanel.ActualHeight;
            }
            else
            {
                _movePart.Width = double.NaN;
                _movePart.Margin = new Thickness();
                _movePart.Measure(new Size(parentPanel.ActualWidth, parentPanel.ActualHeight));
                _movePart.Width = _movePart.DesiredSize.Width;
            }
            updateMovePartMargins();
            updateClip();
        }

        /// <summary>
        /// Lets the control draw outside its own bounds towards the expand side, up to the parent
        /// panel's size, and cuts off everything beyond that. Example, Up with a 600 px parent and
        /// a 40 px control: the clip runs from y -600 to 40.
        /// </summary>
        private void updateClip()
        {
            var parentPanel = getParentPanel();
            if (ExpandDirection == ExpandDirection.Up)
            {
                Clip = new RectangleGeometry(new Rect(0, -parentPanel.ActualHeight, ActualWidth, parentPanel.ActualHeight + ActualHeight));
            }
            else if (ExpandDirection == ExpandDirection.Down)
            {
                Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, parentPanel.ActualHeight));
            }
            else if (ExpandDirection == ExpandDirection.Left)
            {
                Clip = new RectangleGeometry(new Rect(-parentPanel.ActualWidth, 0, parentPanel.ActualWidth + ActualWidth, ActualHeight));
            }
            else if (ExpandDirection == ExpandDirection.Right)
            {
                Clip = new RectangleGeometry(new Rect(0, 0, parentPanel.ActualWidth, ActualHeight));
            }
        }

        /// <summary>
        /// Stores the pointer's move along the expand axis, with the sign flipped for Up and Left
        /// so that a positive _lastMove always means opening. Example, Up: Y going from 200 to 190
        /// gives +10.
        /// </summary>
        private void updateMoveAndPosition(MouseEventArgs e)
        {
            var newPosition = getNewPosition(e.GetPosition(_window));
            _lastMove = newPosition - _lastPosition;
            _lastPosition = newPosition;
            if (ExpandDirection == ExpandDirection.Left || ExpandDirection == ExpandDirection.Up)
            {
                _lastMove *= -1;
            }
        }

        /// <summary>
        /// Tells whether the pointer is on the collapsed half of the bar, measured from the bar's
        /// midpoint in the bar's own coordinates.
        /// </summary>
        private bool isMouseBeforeBar(MouseEventArgs e)
        {
            var position = e.GetPosition(BarPart);
            switch (ExpandDirection)
            {
                case ExpandDirection.Down:
                    return position.Y < (BarPart.ActualHeight / 2);
                case ExpandDirection.Left:
                    return position.X > (BarPart.ActualWidth / 2);
                case ExpandDirection.Right:
                    return position.X < (BarPart.ActualWidth / 2);
                case ExpandDirection.Up:
                    return position.Y > (BarPart.ActualHeight / 2);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clamps value into min..max, checking min first.
        /// </summary>
        private double getValueInBounds(double min, double max, double value)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// Half of the slide range, e.g. (300 - 40) / 2 = 130.
        /// </summary>
        private double getMiddleOfContent()
        {
            double middle = 0;
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                middle = (_movePart.Height - BarPart.ActualHeight) / 2;
            }
            else
            {
                middle = (_movePart.Width - BarPart.ActualWidth) / 2;
            }
            return middle;
        }

        private double getNewPosition(Point point)
        {
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                return point.Y;
            }
            else
            {
                return point.X;
            }
        }

        /// <summary>
        /// Upper bound for a dragged VisibleArea; it is the same length AnimateOpen targets.
        /// </summary>
        private double getMaximumVisibleArea()
        {
            if (ExpandDirection == ExpandDirection.Up || ExpandDirection == ExpandDirection.Down)
            {
                return (_movePart.Height - (BarPart.ActualHeight));
            }
            else
            {
                return (_movePart.Width - (BarPart.ActualWidth));
            }
        }

        #endregion

        #region Property

        /// <summary>
        /// NbPixelToMove is both the drag-start threshold and the least visible area for the bar to
        /// count as open after a release or an animation.
        /// </summary>
        private const double NbPixelToMove = 10;
        private const double MinimumSpeedToSlide = 15.0;

        #endregion
    }

    #region Speed OBJECT

    /// <summary>
    /// Estimates drag speed from (move, time) samples added by the bar's mouse handlers.
    /// </summary>
    class Speed
    {
        private List<MoveAndTime> _moveAndTimes;

        public Speed(TimeSpan lastTimeSpan)
        {
            LastTimeSpan = lastTimeSpan;
            _moveAndTimes = new List<MoveAndTime>();
        }

        private TimeSpan LastTimeSpan { get; set; }

        /// <summary>
        /// Takes the samples within LastTimeSpan of the newest one, and always at least the last
        /// two. It averages their moves, each weighted by the whole milliseconds since the previous
        /// sample, and multiplies by 1000; the oldest selected sample only supplies a start time.
        /// Example: moves 5, 5 and 0 at 0, 10 and 30 ms give (5·10 + 0·20) / 30 · 1000 ≈ 1667.
        /// Fewer than two samples give 0.
        /// </summary>
        public double Value
        {
            get
            {
                if (_moveAndTimes.Count <= 1)
                {
                    return 0;
                }

                int pixel = 0;
                double total = 0;
                DateTime start = _moveAndTimes[_moveAndTimes.Count - 1].time;

                int index = 0;
                for (int i = 0; i < _moveAndTimes.Count; i++)
                {
                    if (start.Subtract(_moveAndTimes[i].time) < LastTimeSpan)
                    {
                        index = i;
                        break;
                    }
                }
                // If only the newest sample is recent, this steps back one so that at least one
                // interval is used.
                if (index == _moveAndTimes.Count - 1)
                {
                    index--;
                }

                for (int i = index + 1; i < _moveAndTimes.Count; i++)
                {
                    var mt = _moveAndTimes[i];
                    var millisec = (int)mt.time.Subtract(_moveAndTimes[i - 1].time).TotalMilliseconds;
                    total += _moveAndTimes[i].move * millisec;
                    pixel += millisec;
                }
                return (total / pixel) * 1000;
            }
        }

        public void Add(double _lastMove)
        {
            _moveAndTimes.Add(new MoveAndTime { move = _lastMove, time = DateTime.Now });
        }

        public void Reset()
        {
            _moveAndTimes.Clear();
        }

        private struct MoveAndTime
        {
            public double move;
            public DateTime time;
        }
    }

    #endregion
}
