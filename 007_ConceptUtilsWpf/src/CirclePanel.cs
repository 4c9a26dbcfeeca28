/*
 * Lays out children on a circle or ellipse around the panel's centre, spacing them by equal angle
 * steps between StartAngle and MaxAngle. MeasureOverride gives every child the full available
 * size. ArrangeOverride first refreshes the cached _isLastOnMaxAngle flag and then calls
 * DoPositionChild, which places each child and, unless IsFerris is set, rotates it. Each
 * dependency property's change callback calls DoPositionChild at once with the current desired
 * sizes; only the IsLastOnMaxAngle callback refreshes the cached flag before doing so.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class CirclePanel : Panel
    {
        #region Constants

        /// <summary>
        /// Span compared against |MaxAngle - StartAngle| when IsLastOnMaxAngle is null; spans up to
        /// this size put the last child on MaxAngle.
        /// </summary>
        private const double CompleteCircleAngle = 360.0;

        #endregion

        #region Public static members

        /// <summary>
        /// Identifies the Radius dependency property.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius",
                                        typeof(double),
                                        typeof(CirclePanel),
                                        new UIPropertyMetadata(-1.0, (sender, e) => ((CirclePanel)sender).DoPositionChild()));

        /// <summary>
        /// Identifies the MaxAngle dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxAngleProperty =
            DependencyProperty.Register("MaxAngle",
                                        typeof(double),
                                        typeof(CirclePanel),
                                        new UIPropertyMetadata(360.00001, (sender, e) => ((CirclePanel)sender).DoPositionChild()));

        /// <summary>
        /// Identifies the StartAngle dependency property.
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle",
                                        typeof(double),
                                        typeof(CirclePanel),
                                        new UIPropertyMetadata(0.0, (sender, e) => ((CirclePanel)sender).DoPositionChild()));

        /// <summary>
        /// Identifies the IsInverted dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInvertedProperty =
            DependencyProperty.Register(
            "IsInverted",
            typeof(bool),
            typeof(CirclePanel),
            new UIPropertyMetadata(false, (sender, e) => ((CirclePanel)sender).DoPositionChild()));

        /// <summary>
        /// Identifies the IsLastOnMaxAngle dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLastOnMaxAngleProperty =
            DependencyProperty.Register(
            "IsLastOnMaxAngle",
            typeof(bool?),
            typeof(CirclePanel),
            new UIPropertyMetadata(null, (sender, e) => ((CirclePanel)sender).OnIsLastOnMaxAngleChanged()));

        /// <summary>
        /// Identifies the IsFerris dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFerrisProperty =
            DependencyProperty.Register(
            "IsFerris", 
            typeof(bool), 
            typeof(CirclePanel), 
            new UIPropertyMetadata(false, (sender, e) => ((CirclePanel)sender).DoPositionChild()));

        static CirclePanel()
        {
            // Makes the default style lookup use CirclePanel as its key instead of the key
            // inherited from Panel.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CirclePanel), new FrameworkPropertyMetadata(typeof(CirclePanel)));
        }

        #endregion

        #region Public members
        /// <summary>
        /// Gets or sets the radius.
        /// The radius.
        /// </summary>
        public double Radius
        {
            get
            {
                return (double)GetValue(RadiusProperty);
            }
            set
            {
                SetValue(RadiusProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the angle.
        /// The angle.
        /// </summary>
        public double MaxAngle
        {
            get
            {
                return (double)GetValue(MaxAngleProperty);
            }
            set
            {
                SetValue(MaxAngleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the start angle.
        /// The start angle.
        /// </summary>
        public double StartAngle
        {
            get
            {
                return (double)GetValue(StartAngleProperty);
            }
            set
            {
                SetValue(StartAngleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to invert children order. 
        /// <c>true</c> if is inverted; otherwise, <c>false</c>.
        /// </summary>
        public bool IsInverted
        {
            get
            {
                return (bool)GetValue(IsInvertedProperty);
            }
            set
            {
                SetValue(IsInvertedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is last child on max angle.
        /// <c>true</c> if is last child on max angle; otherwise, <c>false</c>.
        /// </summary>
        public bool? IsLastOnMaxAngle
        {
            get
            {
                return (bool?)GetValue(IsLastOnMaxAngleProperty);
            }
            set
            {
                SetValue(IsLastOnMaxAngleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is ferris. 
        /// <c>true</c> if is ferris; otherwise, <c>false</c>.
        /// </summary>
        public bool IsFerris
        {
            get
            {
                return (bool)GetValue(IsFerrisProperty);
            }
            set
            {
                SetValue(IsFerrisProperty, value);
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Each child is measured against the whole available size, and the panel claims all of it;
        /// DoPositionChild later reads the resulting DesiredSize to find the centre and the
        /// automatic radius. With an infinite width or height the panel returns Size.Empty without
        /// measuring any child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Circle panel cannot be measured with infinite available size
            if (Double.IsPositiveInfinity(availableSize.Width) || 
                Double.IsPositiveInfinity(availableSize.Height)) return Size.Empty; 

            foreach (UIElement child in Children)
            { 
                child.Measure(availableSize);
            } 
            return availableSize; // no restrictions
        }

        /// <summary>
        /// The flag must be evaluated before positioning, because DoPositionChild reads
        /// _isLastOnMaxAngle to choose the angle step.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            EvaluateIsLastOnMaxAngle();
            
            DoPositionChild();
            
            return finalSize;
        }

        /// <summary>
        /// Called when IsLastOnMaxAngle was changed.
        /// </summary>
        protected virtual void OnIsLastOnMaxAngleChanged()
        {
            // Order matters: DoPositionChild reads the cached flag, so it is refreshed first.
            EvaluateIsLastOnMaxAngle();
            DoPositionChild();
        }


        /// <summary>
        /// Arranges children in Children order at successive angles in degrees, measured clockwise
        /// from the positive x axis because WPF's y axis points down, and sets each child's
        /// RenderTransform. Runs from ArrangeOverride and from every property change callback, so
        /// it uses whatever DesiredSize the last measure produced.
        /// </summary>
        protected void DoPositionChild()
        {
            // start angle
            var angle = StartAngle;

            // Inverted order starts at MaxAngle and subtracts the step for each following child.
            if (IsInverted)
            {
                angle = MaxAngle; 
            }

            // interval beetween children
            var interval = 0.0;
            // With 4 children from 0 to 180 and the flag true, the step is 180 / 3 = 60, giving 0,
            // 60, 120, 180. With the flag false from 0 to 360, it is 360 / 4 = 90, giving 0, 90,
            // 180, 270, so the last child does not land on the first. With zero or one child the
            // step stays 0.
            if (Children.Count > 1)
            {
                if (_isLastOnMaxAngle)
                {
                    interval = (MaxAngle - StartAngle) / (Children.Count - 1);
                }
                else
                {
                    interval = (MaxAngle - StartAngle) / Children.Count;
                }
            }

            // Half the panel's desired size is the centre point that each child's offset is added
            // to.
            var width = DesiredSize.Width / 2;
            var height = DesiredSize.Height / 2;

            foreach (UIElement child in Children)
            {
                double w, h;

                // convert to Radius
                var r = Math.PI * angle / 180;

                // d and j are the child's vertical and horizontal extents; in ferris mode they
                // stay the unrotated height and width.
                var d = child.DesiredSize.Height;

                var j = child.DesiredSize.Width;

                // For a child rotated by angle + 90 degrees, these sums give the height (d) and
                // width (j) of its rotated bounding box. At angle 0, for example, a 40x10 child is
                // turned on its side, so d = 40 and j = 10.
                if (!IsFerris)
                {
                    d = Math.Abs(child.DesiredSize.Width * Math.Cos(r)) + Math.Abs(child.DesiredSize.Height * Math.Sin(r));
                    j = Math.Abs(child.DesiredSize.Width * Math.Sin(r)) + Math.Abs(child.DesiredSize.Height * Math.Cos(r));
                }

                // -1, the default, picks an automatic ellipse whose horizontal and vertical radii
                // keep the child's extents inside the panel: a 200x100 panel and an unrotated
                // 20x10 child give w = 90 and h = 45. Any other value places children on a circle
                // of that radius.
                if (Radius == -1)
                {
                    w = ((DesiredSize.Width - j) / 2);
                    h = ((DesiredSize.Height - d) / 2);
                }
                else
                {
                    w = Radius;
                    h = Radius;
                }

                var x = Math.Cos(r) * w;
                var y = Math.Sin(r) * h;

                // Adding 90 degrees turns the child so that its top edge faces outward along the
                // radius.
                var transformRotate = new RotateTransform(angle + 90.0, 0.0, 0.0);

                // Arrange puts the child's top-left corner on the computed point; shifting back by
                // half its size centres the child there. Because the rotation about (0, 0) is
                // applied after this shift, it pivots around the child's centre.
                var transformTransform = new TranslateTransform(-child.DesiredSize.Width / 2, -child.DesiredSize.Height / 2);

                var transformGroup = new TransformGroup();

                transformGroup.Children.Add(transformTransform);
                // In ferris mode only the centring shift is applied, so children stay upright.
                if (!IsFerris) transformGroup.Children.Add(transformRotate);

                child.RenderTransform = transformGroup;

                child.Arrange(new Rect(width + x, height + y, child.DesiredSize.Width, child.DesiredSize.Height));

                if (!IsInverted)
                {
                    angle += interval;

                }
                else
                {
                    angle -= interval;
                }
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Effective value of IsLastOnMaxAngle read by DoPositionChild; refreshed only in
        /// ArrangeOverride and OnIsLastOnMaxAngleChanged, so other property callbacks use the last
        /// evaluated value.
        /// </summary>
        private bool _isLastOnMaxAngle;

        /// <summary>
        /// An explicit IsLastOnMaxAngle wins. When it is null, the flag is true for spans up to one
        /// full turn, so 0 to 270 puts the last child on 270, while a span over 360 is divided by
        /// the child count instead.
        /// </summary>
        private void EvaluateIsLastOnMaxAngle()
        {
            if (IsLastOnMaxAngle != null)
            {
                // if IsLastOnMaxAngle is set
                _isLastOnMaxAngle = IsLastOnMaxAngle.Value;
            }
            else
            {
                // if IsLastOnMaxAngle is null
                _isLastOnMaxAngle = Math.Abs(MaxAngle - StartAngle) <= CompleteCircleAngle;
            }
        }

        #endregion
    }
}
