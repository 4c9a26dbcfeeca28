/*
 * A dial-style Slider that draws tick graduations around a CirclePanel from the template and turns
 * a pointer by mouse drag, mapping the pointer angle linearly between MinimumAngle and
 * MaximumAngle onto Value between Minimum and Maximum. Pointer position is kept as a base offset
 * plus the angle gained during the current drag. A drag folds that gain into the offset when it
 * ends. Setting Value from outside recomputes the offset from Value, while a drag writes Value
 * under a flag so it does not snap the pointer back. Any change to range, angles or tick settings
 * rebuilds the graduations and re-syncs the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Concept.Utils.Wpf
{
    [TemplatePart(Name = ValuePanelPartName, Type = typeof(CirclePanel))]
    [TemplatePart(Name = PathClickPartName, Type = typeof(UIElement))]
    [TemplatePart(Name = GridAntiRotatePartName, Type = typeof(Grid))]
    [TemplatePart(Name = ArrowDisablePartName, Type = typeof(Path))]
    [TemplatePart(Name = GridRotateTransformPartName, Type = typeof(RotateTransform))]
    [TemplatePart(Name = GridAntiRotateTransformPartName, Type = typeof(RotateTransform))]
    public class WheelFinite : Slider
    {
        #region Public Members

        #region Public Constants

        /// <summary>
        /// Name of the rendered value.
        /// </summary>
        public const string ValuePanelPartName = "PART_ValuePanel";
        /// <summary>
        /// Represents the anchor on the handle and the angles that have been clicked.
        /// </summary>
        public const string PathClickPartName = "PART_PathClick";
        /// <summary>
        /// Represents the content of the wheel.
        /// </summary>
        public const string GridAntiRotatePartName = "PART_GridAntiRotate";
        /// <summary>
        /// Path visible when the wheel is disabled.
        /// </summary>
        public const string ArrowDisablePartName = "PART_ArrowDisable";
        /// <summary>
        /// Allows to rotate the pointer.
        /// </summary>
        public const string GridRotateTransformPartName = "PART_GridRotateTransform";
        /// <summary>
        /// Allows to keep the content readable, only the pointer rotates.
        /// </summary>
        public const string GridAntiRotateTransformPartName = "PART_GridAntiRotateTransform";
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment",
            typeof(double), typeof(WheelFinite),
            new UIPropertyMetadata(10d, (sender, e) => ((WheelFinite)sender).OnIncrementChanged((double)e.OldValue, (double)e.NewValue)));

        /// <summary>
        /// Main increment which defines how much there will be of large lines.
        /// </summary>
        public double Increment { get { return (double)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }

        /// <summary>
        /// Caps Increment at the range width. The nested set runs this callback again with the
        /// capped value, so the panel is redrawn in both calls.
        /// </summary>
        private void OnIncrementChanged(double oldValue, double newValue)
        {
            if (newValue > Maximum - Minimum)
                Increment = Maximum - Minimum;

            RedesignIncrementalElement();
        }

        public static readonly DependencyProperty MinimalIncrementValueProperty = DependencyProperty.Register(
            "MinimalIncrementValue", typeof(double), typeof(WheelFinite),
            new UIPropertyMetadata(0.1d, (sender, e) => ((WheelFinite)sender).OnMinimalIncrementValueChanged((double)e.OldValue, (double)e.NewValue)));

        public double MinimalIncrementValue { get { return (double)GetValue(MinimalIncrementValueProperty); } set { SetValue(MinimalIncrementValueProperty, value); } }

        /// <summary>
        /// Caps the rounding step at Increment. No redraw is needed because this value is only used
        /// when rounding Value in CalculateValue.
        /// </summary>
        private void OnMinimalIncrementValueChanged(double oldValue, double newValue)
        {
            if (newValue > Increment)
                MinimalIncrementValue = Increment;
        }

        public static readonly DependencyProperty MaximumAngleProperty = DependencyProperty.Register("MaximumAngle",
            typeof(double), typeof(WheelFinite),
            new UIPropertyMetadata(320d, (sender, e) => ((WheelFinite)sender).OnMaximumAngleChanged((double)e.OldValue, (double)e.NewValue)));

        /// <summary>
        /// Maximum angle allowed by the wheel.
        /// </summary>
        public double MaximumAngle { get { return (double)GetValue(MaximumAngleProperty); } set { SetValue(MaximumAngleProperty, value); } }

        private void OnMaximumAngleChanged(double oldMaximumAngle, double newMaximumAngle)
        {
            RedesignIncrementalElement();
        }

        public static readonly DependencyProperty MinimumAngleProperty = DependencyProperty.Register("MinimumAngle",
            typeof(double), typeof(WheelFinite),
            new UIPropertyMetadata(0d, (sender, e) => ((WheelFinite)sender).OnMinimumAngleChanged((double)e.OldValue, (double)e.NewValue)));

        /// <summary>
        /// Minimum angle allowed by the wheel.
        /// </summary>
        public double MinimumAngle { get { return (double)GetValue(MinimumAngleProperty); } set { SetValue(MinimumAngleProperty, value); } }

        private void OnMinimumAngleChanged(double oldMinimumAngle, double newMinimumAngle)
        {
            RedesignIncrementalElement();
        }

        public static readonly DependencyProperty NumberOfLittleLinesProperty = DependencyProperty.Register("NumberOfLittleLines",
            typeof(int), typeof(WheelFinite),
            new UIPropertyMetadata(9, (sender, e) => ((WheelFinite)sender).OnNumberOfLittleLinesChanged((int)e.OldValue, (int)e.NewValue)));

        /// <summary>
        /// Number of little lines between each large line.
        /// </summary>
        public int NumberOfLittleLines { get { return (int)GetValue(NumberOfLittleLinesProperty); } set { SetValue(NumberOfLittleLinesProperty, value); } }

        private void OnNumberOfLittleLinesChanged(int oldValue, int newValue)
        {
            RedesignIncrementalElement();
        }

        /// <summary>
        /// Current angle position.
        /// </summary>
        public double Angle { get { return _offsetAngle + _revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick; } }

        #endregion

        #endregion

        #region Constructor

        static WheelFinite()
        {
            // Points the default style key at this type, so the control picks up its template from
            // the theme style keyed by WheelFinite.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WheelFinite), new FrameworkPropertyMetadata(typeof(WheelFinite)));

            // Hooks Value changes so that values set from outside move the pointer.
            ValueProperty.OverrideMetadata(typeof(WheelFinite),
                new FrameworkPropertyMetadata(ValueDefaultValueDefault, (sender, e) => ((WheelFinite)sender).OnValueChanged()));
        }

        #endregion

        private const double ValueDefaultValueDefault = 0d;
        private const double Epsilon = .00001d;

        #region Overrides

        /// <summary>
        /// The template must supply PART_PathClick, because its mouse events are wired here without
        /// a null check. PART_ArrowDisable and PART_GridAntiRotate are also needed once IsEnabled
        /// changes. A part of the wrong type makes the cast throw.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _valuePanel = (CirclePanel)GetTemplateChild(ValuePanelPartName);

            _pathClick = (UIElement)GetTemplateChild(PathClickPartName);
            _pathClick.MouseLeftButtonDown += PathClickMouseLeftButtonDown;
            _pathClick.MouseLeftButtonUp += PathClickMouseLeftButtonUp;
            _pathClick.MouseLeave += PathClickMouseLeave;
            _pathClick.MouseMove += PathClickMouseMove;

            _gridAntiRotate = (Grid)GetTemplateChild(GridAntiRotatePartName);
            _arrowDisable = (Path)GetTemplateChild(ArrowDisablePartName);
            _gridRotateTransform = (RotateTransform)GetTemplateChild(GridRotateTransformPartName);
            _gridAntiRotateTransform = (RotateTransform)GetTemplateChild(GridAntiRotateTransformPartName);

            IsEnabledChanged += WheelFiniteIsEnabledChanged;

            // Draws the graduations now that the panel exists; earlier calls did nothing because
            // _valuePanel was null.
            RedesignIncrementalElement();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);

            // Redraws for the new range before Value is clamped, so the clamp re-syncs the pointer
            // against the new scale.
            RedesignIncrementalElement();

            if (Value > newMaximum) Value = newMaximum;
        }

        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);

            RedesignIncrementalElement();

            if (Value < newMinimum) Value = newMinimum;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Rebuilds every graduation from scratch and then moves the pointer to match Value. It
        /// does nothing until the template has supplied the panel.
        /// </summary>
        private void RedesignIncrementalElement()
        {
            if (_valuePanel != null)
            {
                _valuePanel.Children.Clear();

                _valuePanel.StartAngle = MinimumAngle;
                _valuePanel.MaxAngle = MaximumAngle;

                // Spacing of all ticks. Defaults: 10 / (9 + 1) = 1, and a 0..100 range gives
                // floor(100 / 1) + 1 = 101 ticks. Only whole steps that fit in the range are drawn
                // (range 100, step 30: 0, 30, 60, 90); the panel spaces its children evenly up to
                // MaxAngle, so MaxAngle is moved to the last tick.
                double increment = Increment / (NumberOfLittleLines + 1);
                // The added Epsilon keeps a quotient such as 99.9999999 from flooring one step
                // short.
                int numberOfSteps = (int)Math.Floor((Maximum - Minimum) / increment + Epsilon);
                int maxIncrement = numberOfSteps + 1;
                // Skipped for an empty range to avoid dividing by zero; MaxAngle then stays at
                // MaximumAngle.
                if (Maximum - Minimum > Epsilon)
                    _valuePanel.MaxAngle = MinimumAngle + numberOfSteps * increment / (Maximum - Minimum) * (MaximumAngle - MinimumAngle);

                for (int i = 0; i < maxIncrement; i++)
                {
                    double actualValue = Minimum + i * increment;
                    // A large graduation with a label goes on each multiple of Increment from
                    // Minimum and on the final tick. With the defaults, i = 10 gives 10 % 10 = 0,
                    // so a labelled tick is drawn, while i = 5 gives a small line.
                    if (Math.Abs((actualValue - Minimum) % Increment) < Epsilon || i == maxIncrement - 1)
                        _valuePanel.Children.Add(GetMainGraduation(actualValue));

                    else
                        _valuePanel.Children.Add(GetSmallGraduation());
                }

                // Re-syncing resets the offset from Value, which also discards any drag angle not
                // yet folded into the offset.
                UserControlPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a labelled tick: the value text sits above a 10-unit line, 2 units thick, both
        /// centred. The text uses the current culture's number format.
        /// </summary>
        private StackPanel GetMainGraduation(double angleValue)
        {
            StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Vertical };

            TextBlock textBlock = new TextBlock();
            textBlock.Text = angleValue.ToString();
            textBlock.Foreground = Foreground;
            textBlock.Margin = new Thickness(2);

            Line line = new Line { X1 = 0, Y1 = -3, X2 = 0, Y2 = 7 };
            line.Fill = Foreground;
            line.Stroke = Foreground;
            line.VerticalAlignment = VerticalAlignment.Center;
            line.HorizontalAlignment = HorizontalAlignment.Center;
            line.StrokeThickness = 2;

            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Center;

            stackPanel.Children.Add(textBlock);
            stackPanel.Children.Add(line);

            return stackPanel;
        }

        private Line GetSmallGraduation()
        {
            return new Line { X1 = 0, Y1 = 25, X2 = 0, Y2 = 22, Fill = Foreground, Stroke = Foreground, VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = HorizontalAlignment.Center, StrokeThickness = 1 };
        }

        #region Events

        /// <summary>
        /// Swaps the wheel content for the disabled arrow and back, using the template parts read
        /// in OnApplyTemplate.
        /// </summary>
        private void WheelFiniteIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                _arrowDisable.Visibility = Visibility.Collapsed;
                _gridAntiRotate.Visibility = Visibility.Visible;
            }
            else
            {
                _arrowDisable.Visibility = Visibility.Visible;
                _gridAntiRotate.Visibility = Visibility.Collapsed;
            }
        }

        private void PathClickMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and button-up events flowing to the click area while
            // the cursor is dragged outside it.
            _pathClick.CaptureMouse();

            Point point = e.GetPosition(this);
            // Vector from the control centre to the cursor, with Y flipped so that up is positive.
            Vector currentMouseVector = new Vector(point.X - ActualWidth / 2, ActualHeight / 2 - point.Y);

            // A click exactly on the centre has no direction and cannot be normalized, so the
            // previous reference vector is kept.
            if (currentMouseVector != default(Vector))
            {
                currentMouseVector.Normalize();
                if (currentMouseVector.X != double.NaN && currentMouseVector.Y != double.NaN)
                    _mouseClickedVector = currentMouseVector;
            }

            _enableMove = true;

            e.Handled = true;
        }

        private void PathClickMouseMove(object sender, MouseEventArgs e)
        {
            if (_enableMove)
            {
                Point point = e.GetPosition(this);
                Vector currentMouseVector = new Vector(point.X - ActualWidth / 2, ActualHeight / 2 - point.Y);

                if (currentMouseVector != default(Vector))
                {
                    currentMouseVector.Normalize();
                    if (currentMouseVector.X != double.NaN && currentMouseVector.Y != double.NaN)
                    {
                        // Signed angle between the cursor direction and the direction at
                        // mouse-down, in the range -180 to 180 degrees.
                        double angleBetween = Vector.AngleBetween(currentMouseVector, _mouseClickedVector);

                        // A jump of more than 300 degrees between two moves means the raw angle
                        // wrapped across ±180, so a whole turn is counted. For example, going from
                        // 170 to -175 gives -345, revolutions becomes 1, and the total becomes 360
                        // - 175 = 185, which continues smoothly from 170.
                        if (angleBetween - _previousRawAngleAfterMouseClick > 300)
                            _revolutionsNumberAfterMouseClick--;

                        if (angleBetween - _previousRawAngleAfterMouseClick < -300)
                            _revolutionsNumberAfterMouseClick++;

                        // The unclamped raw angle is stored, so wrap detection keeps following the
                        // real cursor even while the pointer is held at a limit.
                        _previousRawAngleAfterMouseClick = angleBetween;

                        double finalAngle = _offsetAngle + _revolutionsNumberAfterMouseClick * 360 + angleBetween;

                        // Clamps the drag part so that Angle lands exactly on MinimumAngle or
                        // MaximumAngle.
                        if (finalAngle < MinimumAngle)
                            angleBetween = MinimumAngle - _offsetAngle - _revolutionsNumberAfterMouseClick * 360;
                        else if (finalAngle > MaximumAngle)
                            angleBetween = MaximumAngle - _offsetAngle - _revolutionsNumberAfterMouseClick * 360;

                        _previousAngleAfterMouseClick = angleBetween;

                        CalculateValue();

                        ApplyCurrentAngleToTheView();
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the click area ends the drag the same way button-up does, keeping the reached
        /// angle as the new offset.
        /// </summary>
        private void PathClickMouseLeave(object sender, MouseEventArgs e)
        {
            _enableMove = false;

            AddToOffsetAngle(_revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick);
        }

        private void PathClickMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _enableMove = false;

            // Folds the drag into the offset and zeroes the per-drag state, so the next drag
            // starts from the current pointer angle.
            AddToOffsetAngle(_revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick);

            _pathClick.ReleaseMouseCapture();

            e.Handled = true;
        }

        private void UserControlPropertyChanged()
        {
            // Linear map from Value to an angle. For example, Value 25 in 0..100 with angles
            // 0..320 gives 25 / 100 × 320 = 80 degrees.
            ResetOffsetAngle((Value - Minimum) / (Maximum - Minimum) * (MaximumAngle - MinimumAngle) + MinimumAngle);
            ApplyCurrentAngleToTheView();
        }

        private void CalculateValue()
        {
            // Raises the flag so that OnValueChanged does not reset the offset from the rounded
            // Value, which would make the pointer jump during a drag.
            _isInternalUpdate = true;

            // Maps Angle back to a value and rounds it to the nearest MinimalIncrementValue. With
            // the defaults, Angle 160 gives 160 / 320 × 100 = 50, and 50 / 0.1 = 500, which rounds
            // to 500 and gives back 50. A zero-width angle span or range yields Minimum.
            if (Math.Abs(MaximumAngle - MinimumAngle) > Epsilon && Math.Abs(Maximum - Minimum) > Epsilon)
                Value = Math.Round((((Angle - Math.Min(MinimumAngle, MaximumAngle)) / Math.Abs(MaximumAngle - MinimumAngle) * (Maximum - Minimum)) + Minimum) / MinimalIncrementValue) * MinimalIncrementValue;
            else
                Value = Minimum;

            _isInternalUpdate = false;
        }

        /// <summary>
        /// Turns the pointer grid by Angle and the content grid by -Angle, so labels stay upright.
        /// The null checks let this run before the template is applied.
        /// </summary>
        private void ApplyCurrentAngleToTheView()
        {
            if (_gridRotateTransform != null)
                _gridRotateTransform.Angle = Angle;
            if (_gridAntiRotateTransform != null)
                _gridAntiRotateTransform.Angle = -Angle;
        }

        /// <summary>
        /// Used when Value drives the pointer: the given angle becomes the whole position, and all
        /// per-drag state is cleared.
        /// </summary>
        private void ResetOffsetAngle(double resettedAngle)
        {
            _offsetAngle = resettedAngle;
            _revolutionsNumberAfterMouseClick = 0;
            _previousAngleAfterMouseClick = 0;
            _previousRawAngleAfterMouseClick = 0;
        }

        /// <summary>
        /// Used when a drag ends: the drag's net angle is added to the existing offset instead of
        /// replacing it.
        /// </summary>
        private void AddToOffsetAngle(double angleToAdd)
        {
            _offsetAngle = _offsetAngle + angleToAdd;
            _revolutionsNumberAfterMouseClick = 0;
            _previousAngleAfterMouseClick = 0;
            _previousRawAngleAfterMouseClick = 0;
        }

        private void OnValueChanged()
        {
            if (!_isInternalUpdate)
                UserControlPropertyChanged();
        }

        #endregion

        #endregion

        #region Private Members

        #region Private Fields

        /// <summary>
        /// Unit direction from the centre at mouse-down, the reference for every move of the
        /// current drag.
        /// </summary>
        private Vector _mouseClickedVector;
        /// <summary>
        /// Whole turns counted during the current drag from wraps of the raw angle.
        /// </summary>
        private int _revolutionsNumberAfterMouseClick;
        /// <summary>
        /// Drag angle after clamping to the angle limits; this is the part that goes into Angle.
        /// </summary>
        private double _previousAngleAfterMouseClick;
        /// <summary>
        /// Last raw drag angle before clamping, compared against the next one to detect wraps.
        /// </summary>
        private double _previousRawAngleAfterMouseClick;
        private bool _enableMove;
        /// <summary>
        /// Pointer angle at the start of the current drag or after the last Value sync.
        /// </summary>
        private double _offsetAngle;
        private UIElement _pathClick;
        private Path _arrowDisable;
        private Grid _gridAntiRotate;
        private CirclePanel _valuePanel;
        private RotateTransform _gridRotateTransform;
        private RotateTransform _gridAntiRotateTransform;
        /// <summary>
        /// True only while CalculateValue writes Value.
        /// </summary>
        private bool _isInternalUpdate;

        #endregion

        #endregion
    }
}
