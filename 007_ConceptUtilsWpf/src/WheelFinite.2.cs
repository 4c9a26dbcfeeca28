namespace Concept.Utils.Wpf
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Ink;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Shapes;

  using Color = System.Windows.Media.Color;
  using Size = System.Windows.Size;
  using Point = System.Windows.Point;

  /// <summary>
  /// A wheel with a finite number of angles.
  /// Home represents 0 degree.
  /// </summary>
  [TemplatePart(Name = ValuePanelPartName, Type = typeof(CirclePanel))]
  [TemplatePart(Name = PathClickPartName, Type = typeof(UIElement))]
  [TemplatePart(Name = GridAntiRotatePartName, Type = typeof(Grid))]
  [TemplatePart(Name = ArrowDisablePartName, Type = typeof(Path))]
  [TemplatePart(Name = GridRotateTransformPartName, Type = typeof(RotateTransform))]
  [TemplatePart(Name = GridAntiRotateTransformPartName, Type = typeof(RotateTransform))]
  public class WheelFinite : Slider
  {
    #region Constants
    public const string ValuePanelPartName = "PART_ValuePanel";
    public const string PathClickPartName = "PART_PathClick";
    public const string GridAntiRotatePartName = "PART_GridAntiRotate";
    public const string ArrowDisablePartName = "PART_ArrowDisable";
    public const string GridRotateTransformPartName = "PART_GridRotateTransform";
    public const string GridAntiRotateTransformPartName = "PART_GridAntiRotateTransform";

    private const double ValueDefaultValueDefault = 0;

    /// <summary>
    /// An epsilon value to use to compensate rounding error and
    /// for a float comparison.
    /// </summary>
    private const double Epsilon = .00001;
    #endregion

    #region Fields
    /// <summary>
    /// Increment dependency property.
    /// </summary>
    public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
      "Increment",
      typeof(double),
      typeof(WheelFinite),
      new UIPropertyMetadata(
        10.0,
        (sender, e) => ((WheelFinite)sender).OnIncrementChanged((double)e.OldValue, (double)e.NewValue)));

    /// <summary>
    /// MinimalIncrementValue dependency property.
    /// The minimal value when the user moves the wheel.
    /// </summary>
    public static readonly DependencyProperty MinimalIncrementValueProperty = DependencyProperty.Register(
      "MinimalIncrementValue",
      typeof(double),
      typeof(WheelFinite),
      new UIPropertyMetadata(
        .1,
        (sender, e) => ((WheelFinite)sender).OnMinimalIncrementValueChanged((double)e.OldValue, (double)e.NewValue)));

    /// <summary>
    /// MaximumAngle dependency property.
    /// </summary>
    public static readonly DependencyProperty MaximumAngleProperty = DependencyProperty.Register(
      "MaximumAngle",
      typeof(double),
      typeof(WheelFinite),
      new UIPropertyMetadata(
        320.0,
        (sender, e) => ((WheelFinite)sender).OnMaximumAngleChanged((double)e.OldValue, (double)e.NewValue)));

    /// <summary>
    /// MinimumAngle dependency property.
    /// </summary>
    public static readonly DependencyProperty MinimumAngleProperty = DependencyProperty.Register(
      "MinimumAngle",
      typeof(double),
      typeof(WheelFinite),
      new UIPropertyMetadata(
        0.0,
        (sender, e) => ((WheelFinite)sender).OnMinimumAngleChanged((double)e.OldValue, (double)e.NewValue)));

    public static readonly DependencyProperty NumberOfLittleLinesProperty = DependencyProperty.Register(
      "NumberOfLittleLines",
      typeof(int),
      typeof(WheelFinite),
      new UIPropertyMetadata(
        9,
        (sender, e) => ((WheelFinite)sender).OnNumberOfLittleLinesChanged((int)e.OldValue, (int)e.NewValue)));

    /// <summary>
    /// The vector corresponding to the mouse clicked coordinate.
    /// </summary>
    private Vector _mouseClickedVector;

    /// <summary>
    /// Equal to 1 for more than 360 degrees of angle.
    /// Equal to -1 if the wheel has turned the opposite way.
    /// Zero if no revolution.
    /// </summary>
    private int _revolutionsNumberAfterMouseClick = 0;

    /// <summary>
    /// The within-turn angle measured from the click vector, updated on each move and possibly
    /// clamped.
    /// </summary>
    private double _previousAngleAfterMouseClick;

    /// <summary>
    /// The within-turn angle measured from the click vector on the previous move, never clamped.
    /// </summary>
    private double _previousRawAngleAfterMouseClick;

    /// <summary>
    /// Flag indicating whether moving the user control is possible or not.
    /// </summary>
    private bool _enableMove;

    /// <summary>
    /// The angle value to add to the final value of the angle variation.
    /// </summary>
    private double _offsetAngle;

    /// <summary>
    /// The path surface receiving the mouse click and draging.
    /// </summary>
    private UIElement _pathClick;

    /// <summary>
    /// The element that appear when the Wheel is disabled.
    /// </summary>
    private Path _arrowDisable;

    /// <summary>
    /// The grid holding the AntiRotateTransform.
    /// </summary>
    private Grid _gridAntiRotate;

    /// <summary>
    /// This control panel holding every wheel elements (main and little graduations).
    /// </summary>
    private CirclePanel _valuePanel;

    /// <summary>
    /// The RotateTransform that rotates the all view.
    /// It contains the wheel circular-panel, the red rotating line, and the center value holder.
    /// </summary>
    private RotateTransform _gridRotateTransform;

    /// <summary>
    /// A RotateTransform used to compensate the rotation applied to the full view.
    /// It rotates in opposite angular variation in order to freeze the inside control contents.
    /// It contains the center value holder.
    /// </summary>
    private RotateTransform _gridAntiRotateTransform;
    #endregion

    #region Constructors and initialization
    static WheelFinite()
    {
      // Override the style key
      DefaultStyleKeyProperty.OverrideMetadata(
        typeof(WheelFinite),
        new FrameworkPropertyMetadata(typeof(WheelFinite)));

      // Value's metadata is overridden so that changes made from code or bindings reach
      // OnValueChanged.
      ValueProperty.OverrideMetadata(
        typeof(WheelFinite),
        new FrameworkPropertyMetadata(
          ValueDefaultValueDefault,
          (sender, e) => ((WheelFinite)sender).OnValueChanged()));
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets or sets the Increment property (a double).
    /// Minimal angle value between two little graduations.
    /// </summary>
    public double Increment
    {
      get
      {
        return (double)this.GetValue(IncrementProperty);
      }

      set
      {
        this.SetValue(IncrementProperty, value);
      }
    }

    /// <summary>
    /// See Increment property description.
    /// </summary>
    /// <param name="oldValue">Value of the property before changing.</param>
    /// <param name="newValue">The new Increment property value.</param>
    private void OnIncrementChanged(double oldValue, double newValue)
    {
      // Keeps Increment no wider than the value range. Setting it here re-enters this callback
      // with the clamped value, so the scale is rebuilt twice.
      if (newValue > this.Maximum - this.Minimum)
        Increment = this.Maximum - this.Minimum;

      RedesignIncrementalElement();
    }

    /// <summary>
    /// Gets or sets the MinimalIncrementValue property (a double).
    /// Minimal value changes the user can put.
    /// </summary>
    public double MinimalIncrementValue
    {
      get
      {
        return (double)this.GetValue(MinimalIncrementValueProperty);
      }

      set
      {
        this.SetValue(MinimalIncrementValueProperty, value);
      }
    }

    /// <summary>
    /// See MinimalIncrementValue property description.
    /// </summary>
    /// <param name="oldValue">Value of the property before changing.</param>
    /// <param name="newValue">The new MinimalIncrementValue property value.</param>
    private void OnMinimalIncrementValueChanged(double oldValue, double newValue)
    {
      // Keeps the user step no larger than Increment. This is checked only when
      // MinimalIncrementValue itself changes.
      if (newValue > Increment)
        MinimalIncrementValue = Increment;
    }

    /// <summary>
    /// Gets or sets the MaximumAngle property (a double).
    /// Maximum angle the Wheel can reach.
    /// </summary>
    public double MaximumAngle
    {
      get
      {
        return (double)this.GetValue(MaximumAngleProperty);
      }

      set
      {
        this.SetValue(MaximumAngleProperty, value);
      }
    }

    /// <summary>
    /// See MaximumAngle property description.
    /// </summary>
    /// <param name="oldMaximumAngle">Value of the property before changing.</param>
    /// <param name="newMaximumAngle">The new MaximumAngle property value.</param>
    private void OnMaximumAngleChanged(double oldMaximumAngle, double newMaximumAngle)
    {
      RedesignIncrementalElement();
    }

    /// <summary>
    /// Gets or sets the MinimumAngle property (a double).
    /// Minimum angle the Wheel can reach.
    /// </summary>
    public double MinimumAngle
    {
      get
      {
        return (double)this.GetValue(MinimumAngleProperty);
      }

      set
      {
        this.SetValue(MinimumAngleProperty, value);
      }
    }

    /// <summary>
    /// See MinimumAngle property description.
    /// </summary>
    /// <param name="oldMinimumAngle">Value of the property before changing.</param>
    /// <param name="newMinimumAngle">The new MinimumAngle property value.</param>
    private void OnMinimumAngleChanged(double oldMinimumAngle, double newMinimumAngle)
    {
      RedesignIncrementalElement();
    }

    /// <summary>
    /// Gets or sets the NumberOfLittleLines property (an integer).
    /// </summary>
    public int NumberOfLittleLines
    {
      get
      {
        return (int)this.GetValue(NumberOfLittleLinesProperty);
      }

      set
      {
        this.SetValue(NumberOfLittleLinesProperty, value);
      }
    }

    /// <summary>
    /// See NumberOfLittleLines property description.
    /// </summary>
    /// <param name="oldValue">Value of the property before changing.</param>
    /// <param name="newValue">The new NumberOfLittleLines property value.</param>
    private void OnNumberOfLittleLinesChanged(int oldValue, int newValue)
    {
      RedesignIncrementalElement();
    }

    /// <summary>
    /// Angle of the Wheel (that is to say: angle formed between the grid rotation and the start grid rotation)
    /// </summary>
    public double Angle
    {
      get
      {
        // The wheel's angle in degrees is the offset kept from earlier drags, plus whole turns
        // counted in this drag, plus the angle within the current turn. For example, offset 90,
        // one turn and 20 gives 470.
        return _offsetAngle + _revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick;
      }
    }
    #endregion

    #region Event management and Private methods
    /// <summary>
    /// When the control template is applied, it initiates the wheel creation.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      _valuePanel = (CirclePanel)GetTemplateChild(ValuePanelPartName);
      _pathClick = (UIElement)GetTemplateChild(PathClickPartName);

      // PART_PathClick is used without a null check, so the template must provide it.
      _pathClick.MouseLeftButtonDown += this.PathClickMouseLeftButtonDown;
      _pathClick.MouseLeftButtonUp += this.PathClickMouseLeftButtonUp;
      _pathClick.MouseLeave += this.PathClickMouseLeave;
      _pathClick.MouseMove += this.PathClickMouseMove;

      _gridAntiRotate = (Grid)GetTemplateChild(GridAntiRotatePartName);
      _arrowDisable = (Path)this.GetTemplateChild(ArrowDisablePartName);
      _gridRotateTransform = (RotateTransform)GetTemplateChild(GridRotateTransformPartName);
      _gridAntiRotateTransform = (RotateTransform)GetTemplateChild(GridAntiRotateTransformPartName);

      // _arrowDisable and _gridAntiRotate are used without null checks in this handler, so those
      // parts are also required.
      this.IsEnabledChanged += WheelFiniteIsEnabledChanged;

      RedesignIncrementalElement();
    }

    protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
    {
      base.OnMaximumChanged(oldMaximum, newMaximum);
      RedesignIncrementalElement();

      // Setting Value here goes through OnValueChanged, which repositions the wheel.
      if (this.Value > newMaximum)
        this.Value = newMaximum;
    }

    protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
    {
      base.OnMinimumChanged(oldMinimum, newMinimum);
      RedesignIncrementalElement();

      if (this.Value < newMinimum)
        this.Value = newMinimum;
    }

    private void RedesignIncrementalElement()
    {
      // Property callbacks can run before the template is applied, when the panel is still null.
      // OnApplyTemplate rebuilds the scale later.
      if (_valuePanel != null)
      {
        // New Angle min/max
        _valuePanel.Children.Clear();
        _valuePanel.StartAngle = MinimumAngle;
        _valuePanel.MaxAngle = MaximumAngle;

        // This is the value step between adjacent ticks. For example, Increment 10 with 9 little
        // lines gives 1, and a range of 0..100 then gives 101 elements, both ends included.
        // Only whole steps that fit in the range are drawn (range 100, step 30: 0, 30, 60, 90);
        // the panel spaces its children evenly up to MaxAngle, so MaxAngle is moved to the last
        // tick.
        double littleIncrement = Increment / (NumberOfLittleLines + 1);
        int numberOfSteps = (int)Math.Floor((this.Maximum - this.Minimum) / littleIncrement + Epsilon);
        int numberOfElements = numberOfSteps + 1;
        if (this.Maximum - this.Minimum > Epsilon)
          _valuePanel.MaxAngle = MinimumAngle + numberOfSteps * littleIncrement / (this.Maximum - this.Minimum) * (MaximumAngle - MinimumAngle);

        // Loop around every angle of the wheel
        for (int i = 0; i < numberOfElements; i++)
        {
          double angleValue = this.Minimum + i * littleIncrement;

          // A tick gets a label when its distance from Minimum is a multiple of Increment, within
          // Epsilon. The last tick is always labelled.
          if (Math.Abs((angleValue - this.Minimum) % Increment) < Epsilon || i == numberOfElements - 1)
          {
            // Adding Main graduation
            _valuePanel.Children.Add(GetMainGraduation(angleValue));
          }
          else
          {
            // Adding Little graduation
            _valuePanel.Children.Add(GetSmallGraduation());
          }
        }

        // The rebuilt scale may change the angle that Value maps to, so the wheel is placed again.
        UserControlPropertyChanged();
      }
    }

    /// <summary>
    /// Main graduation is a stack panel containing a Textblock displaying the angle number,
    /// and a rectangle serving as the angle indicator.
    /// </summary>
    private StackPanel GetMainGraduation(double angleValue)
    {
      StackPanel stackPanel = new StackPanel();
      stackPanel.Orientation = Orientation.Vertical;

      TextBlock textMainGraduation = new TextBlock();

      // This text uses the current culture's number format.
      textMainGraduation.Text = angleValue.ToString();
      textMainGraduation.Foreground = this.Foreground;
      textMainGraduation.Margin = new Thickness(2);

      Line lineMainGraduation = new Line()
      {
        X1 = 0,
        Y1 = -3,
        X2 = 0,
        Y2 = 7,
        Fill = this.Foreground,
        Stroke = this.Foreground,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Center,
        StrokeThickness = 2
      };

      stackPanel.VerticalAlignment = VerticalAlignment.Center;
      stackPanel.HorizontalAlignment = HorizontalAlignment.Center;

      stackPanel.Children.Add(textMainGraduation);
      stackPanel.Children.Add(lineMainGraduation);

      return stackPanel;
    }

    private Line GetSmallGraduation()
    {
      Line lineSmallGraduation = new Line()
      {
        X1 = 0,
        Y1 = 25,
        X2 = 0,
        Y2 = 22,
        Fill = this.Foreground,
        Stroke = this.Foreground,
        VerticalAlignment = VerticalAlignment.Stretch,
        HorizontalAlignment = HorizontalAlignment.Center,
        StrokeThickness = 1
      };

      return lineSmallGraduation;
    }

    private void WheelFiniteIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsEnabled == true)
      {
        // Wheel interactable
        _arrowDisable.Visibility = Visibility.Collapsed;
        _gridAntiRotate.Visibility = Visibility.Visible;
      }
      else
      {
        // Wheel not interactable
        _arrowDisable.Visibility = Visibility.Visible;
        // Hiding this grid also hides the centre value holder it contains.
        _gridAntiRotate.Visibility = Visibility.Collapsed;
      }
    }

    private void PathClickMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Capturing the mouse keeps move events arriving after the pointer leaves the path during a
      // drag.
      _pathClick.CaptureMouse();
      Point position = e.GetPosition(this);

      // This is the pointer's offset from the control's centre, with y flipped so that up is
      // positive.
      Vector vector = new Vector(
        position.X - this.ActualWidth / 2,
        this.ActualHeight / 2 - position.Y);

      //Normalizes the vector (if it doesn't already have a unit length).
      if (vector != default(Vector))
      {
        vector.Normalize();

        if (vector.X != Double.NaN && vector.Y != Double.NaN)
        {
          _mouseClickedVector = vector;
        }
      }

      _enableMove = true;

      e.Handled = true;
    }

    private void PathClickMouseMove(object sender, MouseEventArgs e)
    {
      if (_enableMove == true)
      {
        Point position = e.GetPosition(this);

        Vector vectorCurrentPosition = new Vector(
          position.X - this.ActualWidth / 2,
          this.ActualHeight / 2 - position.Y);

        if (vectorCurrentPosition != default(Vector))
        {
          vectorCurrentPosition.Normalize();

          if (vectorCurrentPosition.X != Double.NaN && vectorCurrentPosition.Y != Double.NaN)
          {
            // Vector.AngleBetween returns signed degrees in (-180, 180]. Because y was flipped to
            // point up, measuring from the current vector to the clicked one gives a positive
            // angle for a clockwise drag, which matches RotateTransform's clockwise-positive
            // direction.
            double angleBetweenVector = Vector.AngleBetween(vectorCurrentPosition, _mouseClickedVector);

            // The angle animation continues around twice
            if (angleBetweenVector - _previousRawAngleAfterMouseClick > 300)
              _revolutionsNumberAfterMouseClick--;

            if (angleBetweenVector - _previousRawAngleAfterMouseClick < -300)
              _revolutionsNumberAfterMouseClick++;

            _previousRawAngleAfterMouseClick = angleBetweenVector;

            double adjustedRotateAngle = _offsetAngle + _revolutionsNumberAfterMouseClick * 360 + angleBetweenVector;

            // If the angle is above or bellow the min or max values, stay around
            if (adjustedRotateAngle < MinimumAngle)
            {
              // Chooses the within-turn angle so that the total lands exactly on the limit. The
              // seam check compares against the unclamped angle kept separately.
              angleBetweenVector = MinimumAngle - _offsetAngle - _revolutionsNumberAfterMouseClick * 360;
            }
            else
            {
              if (adjustedRotateAngle > MaximumAngle)
                angleBetweenVector = MaximumAngle - _offsetAngle - _revolutionsNumberAfterMouseClick * 360;
            }

            _previousAngleAfterMouseClick = angleBetweenVector;

            // Value is computed before the view is rotated. It is set under _isInternalUpdate, so
            // OnValueChanged does not call ResetOffsetAngle in the middle of a drag, which would
            // zero the turn count and the seam reference.
            CalculateValue();

            ApplyCurrentAngleToTheView();
          }
        }
      }
    }

    private void PathClickMouseLeave(object sender, MouseEventArgs e)
    {
      _enableMove = false;
      // Folds this drag's rotation into the offset and clears the per-drag counters, so the next
      // drag starts from where the wheel stopped.
      AddToOffsetAngle(_revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick);
    }

    private void PathClickMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _enableMove = false;
      // Same folding as on leave, so the angle the wheel was left at is kept.
      AddToOffsetAngle(_revolutionsNumberAfterMouseClick * 360 + _previousAngleAfterMouseClick);
      _pathClick.ReleaseMouseCapture();

      e.Handled = true;
    }

    /// <summary>
    /// Occurs when real value is changed (by view, _or code_ for instance)
    /// </summary>
    private void UserControlPropertyChanged()
    {
      // Maps Value linearly onto MinimumAngle..MaximumAngle. For example, Value 25 in 0..100 with
      // angles 0..320 gives 80. Maximum must differ from Minimum, or the divisor is zero.
      ResetOffsetAngle((Value - Minimum) / (Maximum - Minimum) * (MaximumAngle - MinimumAngle) + MinimumAngle);
      ApplyCurrentAngleToTheView();
    }

    /// <summary>
    /// Calculates the value corresponding to the current graduation
    /// </summary>
    private void CalculateValue()
    {
      _isInternalUpdate = true;

      // Calculating the Value
      if (Math.Abs(MaximumAngle - MinimumAngle) > Epsilon && Math.Abs(Maximum - Minimum) > Epsilon)
        this.Value = Math.Round(((Angle - Math.Min(MinimumAngle, MaximumAngle)) / Math.Abs(MaximumAngle - MinimumAngle) *
                          (this.Maximum - this.Minimum) + this.Minimum) / MinimalIncrementValue) * MinimalIncrementValue;
      else
        this.Value = this.Minimum;

      _isInternalUpdate = false;
    }

    private void ApplyCurrentAngleToTheView()
    {
      if (_gridRotateTransform != null)
      {
        _gridRotateTransform.Angle = Angle;
      }

      if (_gridAntiRotateTransform != null)
      {
        // Rotates the content of the grid to compensate the _gridRotateTransform RotateTransform
        _gridAntiRotateTransform.Angle = -Angle;
      }
    }

    private void ResetOffsetAngle(double resettedAngle)
    {
      // Sets an absolute angle, while AddToOffsetAngle accumulates. Both clear the per-drag
      // counters.
      _offsetAngle = resettedAngle;
      _revolutionsNumberAfterMouseClick = 0;
      _previousAngleAfterMouseClick = 0;
      _previousRawAngleAfterMouseClick = 0;
    }

    private void AddToOffsetAngle(double angleToAdd)
    {
      _offsetAngle += angleToAdd;
      _revolutionsNumberAfterMouseClick = 0;
      _previousAngleAfterMouseClick = 0;
      _previousRawAngleAfterMouseClick = 0;
    }

    private bool _isInternalUpdate;

    //
    //  The Value property has been changed somehow.
    //
    private void OnValueChanged()
    {
      // Only values set from outside a drag move the wheel. Values computed by CalculateValue are
      // skipped.
      if (!_isInternalUpdate)
        UserControlPropertyChanged();
    }
    #endregion
  }
}
