/*
 * A RangeBase dial that turns Value into a needle angle and builds its own graduated scale. The
 * coerce callback rounds and clamps Value. Every change to Value, Minimum or Maximum recomputes
 * Angle as a linear map onto -102.1..102.1 degrees. The three tick counts decide how many labels
 * and marks exist: UpdateTickNb creates fresh label TextBlocks, UpdatePartNum writes evenly spaced
 * numbers into them, and UpdateCirclePanel fills the template's PART_CirclePanel with tick
 * elements that wrap those labels. That order matters because the panel builder indexes into the
 * label list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System;

namespace Concept.Utils.Wpf
{
    public class Gauge : RangeBase
    {
        #region Dependency Properties

        #region MajorTickCount

        /// <summary>
        /// Labelled ticks at both ends of every gap, carrying the large labels; default 5.
        /// </summary>
        public static readonly DependencyProperty MajorTickCountProperty = DependencyProperty.Register("MajorTickCount", typeof(int), typeof(Gauge), new UIPropertyMetadata(5, (s, e) => (s as Gauge).OnMajorTickCountChanged()));

        public int MajorTickCount
        {
            get { return (int)GetValue(MajorTickCountProperty); }
            set { SetValue(MajorTickCountProperty, value); }
        }

        #endregion //MajorTickCount

        #region MiddleTickCount

        /// <summary>
        /// Labelled middle ticks per gap between two major ticks; default 1.
        /// </summary>
        public static readonly DependencyProperty MiddleTickCountProperty = DependencyProperty.Register("MiddleTickCount", typeof(int), typeof(Gauge), new UIPropertyMetadata(1, (s, e) => (s as Gauge).OnMiddleTickCountChanged()));

        public int MiddleTickCount
        {
            get { return (int)GetValue(MiddleTickCountProperty); }
            set { SetValue(MiddleTickCountProperty, value); }
        }

        #endregion //MiddleTickCount

        #region MinorTickCount

        /// <summary>
        /// Unlabelled minor ticks placed before each middle and major tick within a gap; default 2.
        /// </summary>
        public static readonly DependencyProperty MinorTickCountProperty = DependencyProperty.Register("MinorTickCount", typeof(int), typeof(Gauge), new UIPropertyMetadata(2, (s, e) => (s as Gauge).OnMinorTickCountChanged()));

        public int MinorTickCount
        {
            get { return (int)GetValue(MinorTickCountProperty); }
            set { SetValue(MinorTickCountProperty, value); }
        }

        #endregion //MinorTickCount

        #region Angle

        /// <summary>
        /// Output only: the control writes it from UpdateAngle, and it keeps the double default of
        /// 0 until one of the update paths runs.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Gauge), new UIPropertyMetadata());

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        #endregion //Angle

        #region NbDecimalDigits

        /// <summary>
        /// Decimal places used both for label text (the "F" format) and for rounding Value;
        /// Math.Round accepts only 0 to 15 digits.
        /// </summary>
        public static readonly DependencyProperty NbDecimalDigitsProperty = DependencyProperty.Register("NbDecimalDigits", typeof(int), typeof(Gauge), new UIPropertyMetadata(1, (s, e) => (s as Gauge).OnNbDecimalDigitsChanged()));

        public int NbDecimalDigits
        {
            get { return (int)GetValue(NbDecimalDigitsProperty); }
            set { SetValue(NbDecimalDigitsProperty, value); }
        }

        #endregion //NbDecimalDigits

        #endregion //Dependency Properties

        /// <summary>
        /// Resource key looked up dynamically, so labels and marks recolor when the resource
        /// providing it changes, for instance when merged dictionaries are swapped.
        /// </summary>
        public const string GraduationTextBrush = "GaugeGraduationTextBrush";

        #region Data

        /// <summary>
        /// A sweep of 204.2 degrees, symmetric about 0, mapped to the Minimum and Maximum ends of
        /// the range.
        /// </summary>
        private const double MinimumAngle = -102.1;
        private const double MaximumAngle = 102.1;

        private CirclePanel _circlePanel;
        private List<TextBlock> _textBlocks;

        /// <summary>
        /// One brush shared by every mark of this gauge: dark (alpha 80) at mid-height and faint
        /// white (alpha 34) at both ends, laid over the themed fill.
        /// </summary>
        private readonly LinearGradientBrush _graduationFillBrush = new LinearGradientBrush { 
            StartPoint = new Point(0.5, 0), 
            EndPoint = new Point(0.5, 1),
            GradientStops = new GradientStopCollection
            {
                new GradientStop(new Color() { A = 80, R = 0, G = 0, B = 0 }, 0.5),
                new GradientStop(new Color() { A = 34, R = 255, G = 255, B = 255 }, 1),
                new GradientStop(new Color() { A = 34, R = 255, G = 255, B = 255 }, 0)
            }
        };

        #endregion //Data

        #region Constructors

        static Gauge()
        {
            // Points the control at a default style keyed by the Gauge type rather than by
            // RangeBase.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Gauge), new FrameworkPropertyMetadata(typeof(Gauge)));

            // The change callback keeps Angle in step with Value. The coerce callback rounds Value
            // to NbDecimalDigits and clamps it to Minimum..Maximum.
            ValueProperty.OverrideMetadata(typeof(Gauge), new FrameworkPropertyMetadata(
                                                                // updates new value
                                                                (s, e) => (s as Gauge).OnValueChanged((double)e.OldValue, (double)e.NewValue),
                                                                // coerces value
                                                                (s, e) =>
                                                                       {
                                                                           return (s as Gauge).OnCoerceValue(e);
                                                                       }));

        }

        #endregion //Constructors

        #region Base Class Overrides

        /// <summary>
        /// The template part is cast directly, so a PART_CirclePanel of another type throws, while
        /// a missing one leaves the panel unbuilt. UpdateTickNb runs first because
        /// UpdateCirclePanel consumes the TextBlocks it creates.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _circlePanel = (CirclePanel)GetTemplateChild("PART_CirclePanel");

            UpdateTickNb();
            UpdateCirclePanel();
            UpdateAngle();
        }

        #endregion //Base Class Overrides

        #region Private Methods

        /// <summary>
        /// A label stacked above a 1.5 by 15 mark. In the Grid the later child draws on top, so the
        /// gradient rectangle shades the themed one beneath it. The TextBlock comes from
        /// _textBlocks, which lets UpdatePartNum change its text after the tick is built.
        /// </summary>
        private FrameworkElement CreateMajorTick(TextBlock textBlock)
        {
            StackPanel result = new StackPanel();
            
            Rectangle rectangleGround = new Rectangle();
            Rectangle rectangleText = new Rectangle();

            rectangleGround.Width = 1.5;
            rectangleGround.Stroke = null;
            rectangleGround.Height = 15;
            rectangleGround.Fill = _graduationFillBrush;
            
            rectangleText.Width = 1.5;
            rectangleText.Stroke = null;
            rectangleText.Height = 15;
            rectangleText.SetResourceReference(Rectangle.FillProperty, GraduationTextBrush);

            Grid rectangleContainer = new Grid();
            rectangleContainer.Children.Add(rectangleText);
            rectangleContainer.Children.Add(rectangleGround);

            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.FontSize = 10.67;
            textBlock.FontWeight = FontWeights.Bold;
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, GraduationTextBrush);

            result.Children.Add(textBlock);
            result.Children.Add(rectangleContainer);


            return result;
        }
        /// <summary>
        /// Same layout as a major tick, with a shorter 1.2 by 8 mark, smaller normal-weight text
        /// and a 2-unit top margin on the label.
        /// </summary>
        private FrameworkElement CreateMiddleTick(TextBlock textBlock)
        {
            StackPanel result = new StackPanel();

            Grid rectangleContainer = new Grid();
            Rectangle rectangleText = new Rectangle();
            Rectangle rectangleGround = new Rectangle();

            rectangleText.Width = 1.2;
            rectangleText.Stroke = null;
            rectangleText.Height = 8;
            rectangleText.SetResourceReference(Rectangle.FillProperty, GraduationTextBrush);

            rectangleGround.Width = 1.2;
            rectangleGround.Stroke = null;
            rectangleGround.Height = 8;
            rectangleGround.Fill = _graduationFillBrush;
            
            rectangleContainer.Children.Add(rectangleText);
            rectangleContainer.Children.Add(rectangleGround);

            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.FontSize = 8;
            textBlock.FontWeight = FontWeights.Normal;
            textBlock.Margin = new Thickness(0, 2, 0, 0);
            textBlock.SetResourceReference(TextBlock.ForegroundProperty, GraduationTextBrush);

            result.Children.Add(textBlock);
            result.Children.Add(rectangleContainer);

            return result;
        }
        /// <summary>
        /// An unlabelled 1 by 6 mark with a 6-unit top margin and no TextBlock, so it consumes no
        /// label index.
        /// </summary>
        private FrameworkElement CreateMinorTick()
        {
            StackPanel result = new StackPanel();

            Grid rectangleContainer = new Grid();
            Rectangle rectangleText = new Rectangle();
            Rectangle rectangleGround = new Rectangle();

            rectangleText.Width = 1;
            rectangleText.Stroke = null;
            rectangleText.Margin = new Thickness(0, 6, 0, 0);
            rectangleText.Height = 6;
            rectangleText.SetResourceReference(Rectangle.FillProperty, GraduationTextBrush);

            rectangleGround.Width = 1;
            rectangleGround.Stroke = null;
            rectangleGround.Margin = new Thickness(0, 6, 0, 0);
            rectangleGround.Height = 6;
            rectangleGround.Fill = _graduationFillBrush;
            
            rectangleContainer.Children.Add(rectangleText);
            rectangleContainer.Children.Add(rectangleGround);

            result.Children.Add(rectangleContainer);

            return result;
        }

        /// <summary>
        /// Changing either bound relabels the scale and moves the needle. Before any labels exist
        /// the label count is 0, so UpdatePartNum writes nothing.
        /// </summary>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            UpdatePartNum();
            UpdateAngle();
        }
        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            UpdatePartNum();
            UpdateAngle();
        }
        /// <summary>
        /// Runs from the property-changed callback registered in the static constructor. It calls
        /// the RangeBase handler, then recomputes Angle.
        /// </summary>
        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdateAngle();
        }
        /// <summary>
        /// Rounds first, then clamps. Example with Minimum 0, Maximum 100 and NbDecimalDigits 1:
        /// 42.37 becomes 42.4, and 120 becomes 100.
        /// </summary>
        protected virtual object OnCoerceValue(object baseValue)
        {
            return Math.Max(Minimum, Math.Min(Maximum, Math.Round((double)baseValue, NbDecimalDigits)));
        }
        /// <summary>
        /// Relabels with the new digit count, then re-coerces Value so its rounding matches the
        /// labels.
        /// </summary>
        protected virtual void OnNbDecimalDigitsChanged()
        {
            UpdatePartNum();
            CoerceValue(ValueProperty);
        }
        
        /// <summary>
        /// Each tick-count change rebuilds the labels before the panel, because the panel reuses
        /// them.
        /// </summary>
        protected virtual void OnMajorTickCountChanged()
        {
            UpdateTickNb();
            UpdateCirclePanel();
            UpdateAngle();
        }
        protected virtual void OnMiddleTickCountChanged()
        {
            UpdateTickNb();
            UpdateCirclePanel();
            UpdateAngle();
        }
        protected virtual void OnMinorTickCountChanged()
        {
            UpdateTickNb();
            UpdateCirclePanel();
            UpdateAngle();
        }
        
        /// <summary>
        /// Emits children in dial order. First comes one major tick. Then, for each of the
        /// MajorTickCount - 1 gaps, it adds MiddleTickCount runs of MinorTickCount minors plus a
        /// labelled middle, followed by MinorTickCount minors and a labelled major. idTextBlock
        /// advances only on labelled ticks. With the defaults each gap holds two minors, a middle,
        /// two minors and a major, for 25 children and 9 labels in all.
        /// </summary>
        private void UpdateCirclePanel()
        {
            if (_circlePanel != null)
            {
                _circlePanel.Children.Clear();
                int idTextBlock = 0;

                _circlePanel.Children.Add(CreateMajorTick(_textBlocks[idTextBlock]));
                idTextBlock++;

                for (int i = 0; i < MajorTickCount - 1; i++)
                {
                    for (int j = 0; j < MiddleTickCount; j++)
                    {
                        for (int k = 0; k < MinorTickCount; k++)
                        {
                            _circlePanel.Children.Add(CreateMinorTick());

                        }
                        _circlePanel.Children.Add(CreateMiddleTick(_textBlocks[idTextBlock]));
                        idTextBlock++;
                    }
                    for (int k = 0; k < MinorTickCount; k++)
                    {
                        _circlePanel.Children.Add(CreateMinorTick());

                    }
                    _circlePanel.Children.Add(CreateMajorTick(_textBlocks[idTextBlock]));
                    idTextBlock++;
                }
            }
        }
        /// <summary>
        /// Linear map from the range onto the sweep. Example: Minimum 0, Maximum 100 and Value 25
        /// give 0.25 * 204.2 - 102.1 = -51.05.
        /// </summary>
        private void UpdateAngle()
        {
            Angle = (Value - Minimum) / (Maximum - Minimum) * (MaximumAngle - MinimumAngle) + MinimumAngle;
        }
        /// <summary>
        /// Computes the label and element totals. With the defaults (5, 1, 2): NbMiddleTick = 4 * 1
        /// = 4, labels = 4 + 5 = 9, and elements = 9 + 2 * (4 + 5 - 1) = 25, matching what
        /// UpdateCirclePanel produces.
        /// </summary>
        private void UpdateTickNb()
        {
            int NbMiddleTick = (MajorTickCount - 1) * MiddleTickCount;

            _nbTextIndicator = NbMiddleTick + MajorTickCount;

            // MinorTickCount(Every little Tick Cumulated) + Every Ticks
            _nbIndicator = _nbTextIndicator +
                // MinorTicks in "_| " 
                MinorTickCount * (// including all MiddleTicks " _ " in "_|" 
                                  NbMiddleTick // including all MajorTicks " | " in "_|" except one "_| " in "_|"
                                  + MajorTickCount - 1);

            // A new list of new TextBlocks each time. Clearing the panel leaves old labels
            // parented to the discarded tick stacks, and an element can have only one logical
            // parent, so reusing them would fail.
            _textBlocks = new List<TextBlock>(_nbTextIndicator);
            for (int i = 0; i < _nbTextIndicator; i++)
            {
                _textBlocks.Add(new TextBlock());
            }

            UpdatePartNum();
        }
        /// <summary>
        /// Spreads labels evenly from Minimum to Maximum. Example: a range of 0..100 with 9 labels
        /// gives an increment of 100 / 8 = 12.5 and the texts 0.0, 12.5 ... 100.0 at one digit.
        /// With a single label the increment divides by zero, but only Minimum is written.
        /// </summary>
        private void UpdatePartNum()
        {
            double increment = (Maximum - Minimum) / (_nbTextIndicator - 1);

            //_nbTextIndicator == _textBlocks.Count
            double actualRangeValue = Minimum;
            for (int i = 0; i < _nbTextIndicator; i++)
            {
                _textBlocks[i].Text = actualRangeValue.ToString("F" + NbDecimalDigits);
                actualRangeValue += increment;
            }
        }
        private int _nbIndicator;
        /// <summary>
        /// Stays 0 until UpdateTickNb first runs, which keeps UpdatePartNum's loop empty before any
        /// labels exist.
        /// </summary>
        private int _nbTextIndicator;
        #endregion //Private Methods
    }
}
