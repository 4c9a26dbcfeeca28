/*
 * Slides one item out of the container and the next one in, along X or Y, driven by touch through
 * TouchTransition. InitializeAnimations stores the two elements and queues a hide and a show
 * DoubleAnimation on each element's TranslateTransform. Finalize then hides the outgoing element
 * unless cancelled. PrepareReverseAnimation swaps the two stored elements so that Finalize still
 * acts on the right one after a reversal.
 */
#region Using Directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Define a slide animation when toggling between 2 items.
    /// </summary>
    public class TransitionSlide : TouchTransition
    {
        #region Private Fields

        /// <summary>
        /// The current pair is kept so Finalize and PrepareReverseAnimation can act on it after
        /// InitializeAnimations returns.
        /// </summary>
        private UIElement _elementToHide;
        private UIElement _elementToShow;

        #endregion

        #region Constructor

        /// <summary>
        /// Create a new Instance of TransitionSlide that apply a slide animation to items.
        /// </summary>
        /// <param name="transitionsContainer">Specify a parent element use to compute animation length.</param>
        public TransitionSlide(FrameworkElement transitionsContainer)
            : base(transitionsContainer)
        {
            // Horizontal by default, which also makes TouchResponsiveDirection report Horizontal.
            Orientation = Orientation.Horizontal;

            // The base class uses this easing when a touch gesture ends; here it is a cubic that
            // slows as it settles.
            _EndTouchEasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
        }

        #endregion

        /// <summary>
        /// Gets or sets a value to determine the orientation of the animation.
        /// </summary>
        public Orientation Orientation { get; set; }

        #region BaseTransition Implementation

        /// <summary>
        /// Set the Visibility of the specified elements to Hidden.
        /// </summary>
        public override void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {
            // Every item starts hidden; InitializeAnimations later makes the shown and hidden pair
            // visible.
            foreach (UIElement element in itemsContainers)
                element.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Initialize elements in the Loaded State.
        /// </summary>
        protected override bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward)
        {
            // Show the element
            if (elementToShow != null)
                elementToShow.Visibility = Visibility.Visible;

            // With no outgoing element, for example on the first display, the new element just
            // appears, nothing is animated and the stored pair is left as it was.
            if (elementToHide != null)
            {
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;

                // Show the element to hide
                _elementToHide.Visibility = Visibility.Visible;

                // Worked example for a container 400 wide. Going forward, the old item moves from
                // 0 to -400 while the new one moves from 400 to 0. Going backward, both signs
                // flip.
                int slideDirection = isBackward ? -1 : 1;

                if (Orientation == Orientation.Vertical)
                    CreateTouchAnimations(0d, -slideDirection * TransitionsContainer.ActualHeight, elementToHide, elementToShow, TranslateTransform.YProperty);
                else
                    CreateTouchAnimations(0d, -slideDirection * TransitionsContainer.ActualWidth, elementToHide, elementToShow, TranslateTransform.XProperty);
                // True reports that animations were queued; false, below, reports that there is
                // nothing to animate.
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the same element is both shown and hidden, it stays visible. On cancel the outgoing
        /// element is left visible because it remains on screen.
        /// </summary>
        protected override void Finalize(bool cancel = false)
        {
            if (_elementToHide != _elementToShow)
            {
                if (!cancel)
                    _elementToHide.Visibility = Visibility.Hidden;
            }
            
        }

        /// <summary>
        /// After the base prepares the reverse run, the roles swap, so Finalize hides what was
        /// being shown.
        /// </summary>
        protected override void PrepareReverseAnimation()
        {
            base.PrepareReverseAnimation();

            UIElement element = _elementToShow;
            _elementToShow = _elementToHide;
            _elementToHide = element;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create the slide animations of the element to hide and the element to show.
        /// </summary>
        private void CreateTouchAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            // Outgoing element moves from its resting offset to hideTo.
            AddHideAnimation(new DoubleAnimation
                                 {
                                     From = hideFrom,
                                     To = hideTo,
                                 }, GetAnimatableObject(elementToHide), transformProperty);

            // Incoming element starts at the mirror offset -hideTo on the opposite side, so both
            // move the same way at the same distance.
            AddShowAnimation(new DoubleAnimation
                                 {
                                     From = -hideTo,
                                     To = hideFrom,
                                 }, GetAnimatableObject(elementToShow), transformProperty);
        }

        /// <summary>
        /// Reuses an existing TranslateTransform; any other RenderTransform on the element is
        /// replaced by a fresh translation.
        /// </summary>
        private DependencyObject GetAnimatableObject(UIElement elementToTransform)
        {
            TranslateTransform translate = elementToTransform.RenderTransform as TranslateTransform;
            if (translate == null)
            {
                translate = new TranslateTransform();
                elementToTransform.RenderTransform = translate;
            }

            return translate;
        }

        #endregion

        /// <summary>
        /// Lets the base respond only to gestures along the slide axis.
        /// </summary>
        public override TouchResponsiveDirection TouchResponsiveDirection
        {
            get
            {
                if (Orientation == Orientation.Horizontal)
                    return TouchResponsiveDirection.Horizontal;

                if (Orientation == Orientation.Vertical)
                    return TouchResponsiveDirection.Vertical;

                return TouchResponsiveDirection.None;
            }
        }
    }
}
