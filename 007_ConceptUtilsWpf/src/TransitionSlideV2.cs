/*
 * Slides the old element out and the new one in at the same time along one axis, taking the
 * direction from the elements' order in the parent Panel. Only one slide runs at once: a Begin
 * call during a slide just records the element to show next. When the show animation completes,
 * the transforms are cleared, the old element is collapsed and the recorded element, if different,
 * is slid in from the one just shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    public class TransitionSlideV2 : BaseTransitionV2
    {
        #region Data

        DownTimer _showDownTimer;
        DependencyProperty _transformProperty;

        FrameworkElement _elementToShow;
        //Next element is used in animation to immediately take the next show after the first animation has completed
        FrameworkElement _elementToShowNext;
        FrameworkElement _elementToHide;
        DoubleAnimation _hideAnimation;
        DoubleAnimation _showAnimation;
        /// <summary>
        /// True while no slide is running; Begin clears it and AnimationCompleted sets it again.
        /// </summary>
        bool _slideCompleted = true;
        #endregion

        #region controlled from Base
        //Duration is defined in the base
        #endregion

        #region Constructor
        public TransitionSlideV2()
        {
            Orientation = Orientation.Horizontal;
            EasingFunction = new PowerEase();
            _hideAnimation = new DoubleAnimation();
            _showAnimation = new DoubleAnimation();
            _showDownTimer = new DownTimer();
            _slideCompleted = true;
            _showAnimation.Completed += ShowAnimation_Completed;
        }

        #endregion

        #region Properties
        public IEasingFunction EasingFunction { get; set; }

        public Orientation Orientation { get; set; }
        #endregion

        #region Public Implementation
        public override void Begin(FrameworkElement elementToHide, FrameworkElement elementToShow)
        {
            if (_slideCompleted)
            {
                _slideCompleted = false;

                //Become visible right away, because actual animation might be applied (in case immediately)
                elementToShow.Visibility = Visibility.Visible;

                if (elementToHide != null)
                {
                    _elementToShow = elementToShow;
                    _elementToHide = elementToHide;
                    PrepareAnimations();
                    StartTranslate(elementToHide, _hideAnimation);
                    StartTranslate(elementToShow, _showAnimation);
                }
                else
                {
                    // With nothing to hide no animation runs, so the new element simply appears
                    // and the slide counts as finished.
                    _slideCompleted = true;
                }

            }
            else
            {
                // Only the latest request is kept; an earlier queued element is overwritten.
                _elementToShowNext = elementToShow;
            }
        }
        #endregion

        #region Private Implementation
        private void PrepareAnimations()
        {
            //Set Animation duration
            _hideAnimation.Duration = Duration;
            _showAnimation.Duration = Duration;
            _showDownTimer.Time = (uint)Duration.TotalMilliseconds;

            // Begin calls this only with a non-null hide element, so that element supplies the
            // parent and the size.
            FrameworkElement actualElement = _elementToHide ?? _elementToShow;
            int direction = 1;

            //Get direction of animation
            Panel parent = VisualTreeHelpers.FindVisualParent<Panel>(actualElement);
            if (parent != null)
            {
                // IndexOf gives -1 for an element that is not a child. Example: hide at index 0
                // and show at index 2 give direction 1; swapped, -1.
                direction = parent.Children.IndexOf(actualElement) < parent.Children.IndexOf(_elementToShow) ? 1 : -1;
            }

            //Create offsets for animation
            if (Orientation == Orientation.Vertical)
            {
                // Example: height 300 and direction 1 move the hidden element from 0 to 300 and
                // bring the new one from -300 to 0.
                _hideAnimation.From = 0;
                _hideAnimation.To = direction * actualElement.ActualHeight;
                _showAnimation.From = -direction * actualElement.ActualHeight;
                _showAnimation.To = 0;
                _transformProperty = TranslateTransform.YProperty;
            }
            else
            {
                // Example: width 400 and direction 1 move the hidden element from 0 to -400 while
                // the new one comes from 400 to 0, so content moves left; direction -1 mirrors
                // this.
                _hideAnimation.From = 0;
                _hideAnimation.To = -direction * actualElement.ActualWidth;
                _showAnimation.From = direction * actualElement.ActualWidth;
                _showAnimation.To = 0;
                _transformProperty = TranslateTransform.XProperty;
            }
        }

        private void StartTranslate(System.Windows.UIElement elementToTranslate, DoubleAnimation transformAnimation)
        {
            if (elementToTranslate == null)
                return;

            // An existing TranslateTransform is reused; any other RenderTransform is replaced by a
            // new one.
            TranslateTransform translateTransform = elementToTranslate.RenderTransform as TranslateTransform;
            if (translateTransform == null)
            {
                translateTransform = new TranslateTransform();
                elementToTranslate.RenderTransform = translateTransform;
            }
            translateTransform.BeginAnimation(_transformProperty, transformAnimation);
        }

        private void ShowAnimation_Completed(object sender, EventArgs e)
        {
            // Only the show animation signals completion; both start together with the same
            // Duration.
            AnimationCompleted();
            //If there is a nextElement to show
            if (_elementToShowNext != null)
            {
                //If the nextElement is not the actual when a switch had been made during an animation, show nextElement
                if (_elementToShowNext != _elementToShow)
                {
                    // The element just shown becomes the one to hide, so a queued switch continues
                    // from the current view.
                    Begin(_elementToShow, _elementToShowNext);
                }
                _elementToShowNext = null;
            }
        }

        /// <summary>
        /// Setting RenderTransform to null discards the animated TranslateTransforms, returning
        /// both elements to their layout positions before the hidden one is collapsed.
        /// </summary>
        private void AnimationCompleted()
        {
            //Visibility of Element shown gets defined in Begin/Constructor()
            _elementToShow.RenderTransform = null;

            //Set visible elements after anumations
            _elementToHide.RenderTransform = null;
            _elementToHide.Visibility = Visibility.Collapsed;
            _slideCompleted = true;
        }
        #endregion
    }
}
