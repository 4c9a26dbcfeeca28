/*
 * Fades between two elements by animating Opacity: the outgoing element goes from 1 to 0 while the
 * incoming one goes from 0 to 1, both over the base transition's duration. When the transition
 * ends, Finalize hides the element that finished faded out.
 */
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class TransitionFade : BaseTransition
    {
        private UIElement _elementToShow;
        private UIElement _elementToHide;

        public TransitionFade(FrameworkElement transitionsContainer)
            : base(transitionsContainer)
        {
        }

        /// <summary>
        /// All containers start hidden, and each one becomes visible only when a transition shows
        /// it.
        /// </summary>
        public override void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {
            foreach (var vip in itemsContainers)
            {
                vip.Visibility = Visibility.Hidden;
            }
        }

        protected override bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward)
        {
            // The incoming element is made visible even when nothing is to be hidden and no
            // transition runs.
            if (elementToShow != null)
            {
                elementToShow.Visibility = Visibility.Visible;
            }
            if (elementToHide != null)
            {
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;
                return true;
            }
            else
            {
                // With no outgoing element there is nothing to fade, so the base class treats the
                // transition as already complete.
                return false;
            }
        }

        protected override void Finalize(bool cancel = false)
        {
            // Nothing is hidden when an element transitions to itself; a canceled transition hides
            // the incoming element instead of the outgoing one.
            if (_elementToHide != _elementToShow)
            {
                if (!cancel)
                {
                    _elementToHide.Visibility = Visibility.Hidden;
                }
                else
                {
                    _elementToShow.Visibility = Visibility.Hidden;
                }
            }
        }

        private void CreateAnimations(
            double hideFrom,
            double hideTo,
            UIElement elementToHide,
            UIElement elementToShow,
            DependencyProperty transformProperty)
        {
            DoubleAnimation hideAnimation = new DoubleAnimation
            {
                From = hideFrom,
                To = hideTo
            };

            // The show animation runs the same range in reverse, so the two opacities change in
            // step.
            DoubleAnimation showAnimation = new DoubleAnimation
            {
                From = hideTo,
                To = hideFrom
            };

            AddHideAnimation(hideAnimation, elementToHide, transformProperty);
            AddShowAnimation(showAnimation, elementToShow, transformProperty);
        }

        protected override void PrepareStartAnimation()
        {
            base.PrepareStartAnimation();
            CreateAnimations(1, 0,
                _elementToHide, _elementToShow, UIElement.OpacityProperty);
        }
    }
}
