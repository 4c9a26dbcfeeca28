/*
 * Cross-fades by first fading the old element's opacity to zero, then collapsing it and fading the
 * new one in from zero to one. The hide and show animations are single reused instances whose
 * Completed handlers chain the steps. The DownTimer value set when a show starts is subtracted
 * from the next hide's duration, and _isInShowAnimation decides whether a finished hide may start
 * the show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    public class TransitionFadeV2 : BaseTransitionV2
    {
        #region Data

        bool _isInShowAnimation;
        DownTimer _showDownTimer;

        FrameworkElement _elementToShow;
        FrameworkElement _elementToHide;
        DoubleAnimation _hideAnimation;
        DoubleAnimation _showAnimation;
        #endregion

        #region controlled from Base
        //Duration is defined in the base
        #endregion
        #region Constructor
        public TransitionFadeV2()
        {
            _hideAnimation = new DoubleAnimation();
            _showAnimation = new DoubleAnimation();
            _showDownTimer = new DownTimer();
            _hideAnimation.Completed += HideAnimation_Completed;
            _showAnimation.Completed += ShowAnimation_Completed;
        }

        public override void Begin(FrameworkElement elementToHide, FrameworkElement elementToShow)
        {
            _elementToShow = elementToShow;
            _elementToHide = elementToHide;

            _showAnimation.From = 0.0;
            _showAnimation.To = 1.0;
            _showAnimation.Duration = Duration;


            if (elementToHide != null)
            {
                // From stays unset, so the fade starts at the element's current opacity, even
                // mid-animation.
                _hideAnimation.To = 0.0;
                uint downTimeCount = _showDownTimer.Time;
                // Example: a Duration of 500 ms and a DownTimer reading of 200 give a 300 ms hide;
                // a reading of 0 keeps the full 500 ms.
                _hideAnimation.Duration = TimeSpan.FromMilliseconds(Duration.TotalMilliseconds - downTimeCount);
                if (downTimeCount > 0)
                {
                    // Clearing the flag lets HideAnimation_Completed start the show even though
                    // the earlier show has not raised Completed.
                    _isInShowAnimation = false;
                }
                StartTransform(elementToHide, _hideAnimation);
            }
            else
            {
                //No hide animation has to be done - begin show animation:
                BeginShowAnimation();
            }
        }
        #endregion

        #region Private Implementation
        private void ShowAnimation_Completed(object sender, EventArgs e)
        {
            _isInShowAnimation = false;
        }

        private void HideAnimation_Completed(object sender, EventArgs e)
        {
            if (!_isInShowAnimation)
            {
                _elementToHide.Visibility = Visibility.Collapsed;
                // Removing the animation and resetting Opacity to 1 leaves the element fully
                // opaque for when it is shown again.
                _elementToHide.BeginAnimation(UIElement.OpacityProperty, null);
                _elementToHide.Opacity = 1.0;
                BeginShowAnimation();
            }
        }

        private void BeginShowAnimation()
        {
            if (_elementToShow != null)
            {
                _elementToShow.Visibility = Visibility.Visible;
                // Recorded so the next Begin can shorten its hide by this value.
                _showDownTimer.Time = (uint)_showAnimation.Duration.TimeSpan.TotalMilliseconds;
                StartTransform(_elementToShow, _showAnimation);
                _isInShowAnimation = true;
            }
        }

        /// <summary>
        /// Animates Opacity; no transform is involved.
        /// </summary>
        private void StartTransform(UIElement element, DoubleAnimation animation)
        {
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }


        #endregion
    }
}
