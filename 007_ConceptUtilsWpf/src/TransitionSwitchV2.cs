/*
 * Moves the old element out along MoveDirection and, once that finishes, moves the new element in
 * from the same side. Begin picks the axis and offset from the hidden element's size, or the shown
 * one's when nothing is hidden, and the two reused animations chain through their Completed
 * handlers. The DownTimer value recorded at each animation start is subtracted from the next
 * hide's duration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    public class TransitionSwitchV2 : BaseTransitionV2
    {
        #region Data

        bool _isInShowAnimation;
        DownTimer _showDownTimer;
        FrameworkElement _elementToShow;
        FrameworkElement _elementToHide;
        DependencyProperty _transformProperty;
        DoubleAnimation _hideAnimation;
        DoubleAnimation _showAnimation;
        #endregion

        #region controlled from Base
        //Duration is defined in the base
        #endregion

        #region Constructor
        public TransitionSwitchV2()
        {
            MoveDirection = ExpandDirection.Right;
            EasingFunction = new PowerEase();
            _hideAnimation = new DoubleAnimation();
            _showAnimation = new DoubleAnimation();
            _showDownTimer = new DownTimer();
            _hideAnimation.Completed += HideAnimation_Completed;
            _showAnimation.Completed += ShowAnimation_Completed;
        }
        #endregion

        #region Properties
        public IEasingFunction EasingFunction { get; set; }

        public ExpandDirection MoveDirection { get; set; }
        #endregion
        #region Public Implementation
        public override void Begin(FrameworkElement elementToHide, FrameworkElement elementToShow)
        {
            double val = 0;
            _transformProperty = null;
            _elementToHide = elementToHide;
            _elementToShow = elementToShow;

            // Example for Right with width 400: the hidden element goes to X 400, and the new one
            // starts at X 400 and ends at 0. Down uses plus ActualHeight on Y; Left and Up use the
            // negative width or height.
            var elem = elementToHide ?? elementToShow;
            switch (MoveDirection)
            {
                case ExpandDirection.Down:
                    val = elem.ActualHeight;
                    _transformProperty = TranslateTransform.YProperty;
                    break;
                case ExpandDirection.Left:
                    val = -elem.ActualWidth;
                    _transformProperty = TranslateTransform.XProperty;
                    break;
                case ExpandDirection.Right:
                    val = elem.ActualWidth;
                    _transformProperty = TranslateTransform.XProperty;
                    break;
                case ExpandDirection.Up:
                    val = -elem.ActualHeight;
                    _transformProperty = TranslateTransform.YProperty;
                    break;
            }

            _showAnimation.From = val;
            _showAnimation.To = 0;
            _showAnimation.Duration = Duration;
            _showAnimation.EasingFunction = EasingFunction;

            if (elementToHide != null)
            {
                // From is not set, so the move starts at the current offset of any existing
                // TranslateTransform.
                _hideAnimation.To = val;
                uint downTimeCount = _showDownTimer.Time;
                // Example: a Duration of 500 ms with a DownTimer reading of 150 gives a 350 ms
                // hide; a reading of 0 keeps 500 ms.
                _hideAnimation.Duration = TimeSpan.FromMilliseconds(Duration.TotalMilliseconds - downTimeCount);
                if (downTimeCount > 0)
                {
                    // With the flag cleared, the hide's completion starts the show even if the
                    // previous show has not completed.
                    _isInShowAnimation = false;
                }
                _hideAnimation.EasingFunction = EasingFunction;
                StartTranslateTransform(elementToHide, _transformProperty, _hideAnimation);
            }
            else
            {
                //No hide animation has to be done - begin show animation:
                BeginShowAnimation();
            }
        }
        #endregion

        #region Private Implemation
        private void ShowAnimation_Completed(object sender, EventArgs e)
        {
            _isInShowAnimation = false;
        }

        private void HideAnimation_Completed(object sender, EventArgs e)
        {
            // While a show is marked as running, a finished hide neither collapses the element nor
            // starts the show.
            if (!_isInShowAnimation)
            {
                // Dropping the transform resets the hidden element's offset so it reappears in
                // place when shown later.
                _elementToHide.RenderTransform = null;
                _elementToHide.Visibility = Visibility.Collapsed;

                BeginShowAnimation();
            }
        }

        private void BeginShowAnimation()
        {
            if (_elementToShow != null)
            {
                _elementToShow.Visibility = Visibility.Visible;
                StartTranslateTransform(_elementToShow, _transformProperty, _showAnimation);
                _isInShowAnimation = true;
            }
        }

        private void StartTranslateTransform(UIElement elementToTranslate, DependencyProperty transformProperty, DoubleAnimation transformAnimation)
        {
            TranslateTransform translateTransform = elementToTranslate.RenderTransform as TranslateTransform;
            if (translateTransform == null)
            {
                translateTransform = new TranslateTransform();
                elementToTranslate.RenderTransform = translateTransform;
            }
            // Set for both hide and show, so the next Begin reads the duration of whichever
            // animation started last.
            _showDownTimer.Time = (uint)transformAnimation.Duration.TimeSpan.TotalMilliseconds;
            translateTransform.BeginAnimation(transformProperty, transformAnimation);
        }
        #endregion
    }
}
