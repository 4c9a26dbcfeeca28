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
    /// Animation Class that made a Switch animation to toggle between 2 states.
    /// </summary>
    public class TransitionSwitch : BaseTransition
    {
        #region Private Fields

        /// <summary>
        /// Set in InitializeAnimations and read later by PrepareStartAnimation and Finalize, so
        /// both must be assigned before the animation starts.
        /// </summary>
        private UIElement _elementToHide;
        private UIElement _elementToShow;

        #endregion
        #region Constructor

        /// <summary>
        /// Create a new Instance of TransitionSwitch that apply a switch animation to transition items.
        /// </summary>
        /// <param name="transitionsContainer">Specify a parent element use to compute animation length.</param>
        public TransitionSwitch(FrameworkElement transitionsContainer)
            : base(transitionsContainer)
        {
        }

        #endregion

        /// <summary>
        /// Gets or sets a value to determine the docking position of the animation.
        /// </summary>
        public Dock Direction { get; set; }

        #region BaseTransition Implementation

        /// <summary>
        /// Set the Visibility of the specified elements to Hidden.
        /// </summary>
        public override void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {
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

            if (elementToHide != null && elementToShow != null)
            {
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;

                // Translate elementToShow
                TranslateTransform showTranslate;

                // An existing TranslateTransform is reused. Any other RenderTransform is replaced
                // so the offset below can be applied.
                if (!(_elementToShow.RenderTransform is TranslateTransform))
                {
                    showTranslate = new TranslateTransform();
                    _elementToShow.RenderTransform = showTranslate;
                }
                else
                    showTranslate = elementToShow.RenderTransform as TranslateTransform;

                // The incoming element is placed one full container length off the docked side, so
                // it is out of view until its show animation runs.
                switch (Direction)
                {
                    case Dock.Bottom:
                        showTranslate.Y = TransitionsContainer.ActualHeight;
                        break;
                    case Dock.Left:
                        showTranslate.X = -TransitionsContainer.ActualWidth;
                        break;
                    case Dock.Right:
                        showTranslate.X = TransitionsContainer.ActualWidth;
                        break;
                    case Dock.Top:
                        showTranslate.Y = -TransitionsContainer.ActualHeight;
                        break;
                }

                return true;

            }
            return false;
        }

        /// <summary>
        /// A completed transition hides the leaving element. In both cases the element to show ends
        /// Visible, and nothing changes when both fields hold the same element.
        /// </summary>
        protected override void Finalize(bool cancel = false)
        {
            if (_elementToHide != _elementToShow)
            {
                if (!cancel)
                {
                    _elementToHide.Visibility = Visibility.Hidden;
                    _elementToShow.Visibility = Visibility.Visible;
                }
                else
                {
                    _elementToShow.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create animation that made switch between two points.
        /// </summary>
        /// <param name="hideFrom">Value to hide from, and show the other element at the same position.</param>
        /// <param name="hideTo">The other value the element will reach after animation.</param>
        /// <param name="elementToHide">Element that will be hide.</param>
        /// <param name="elementToShow">Element that will be show from the specified hideFrom value.(Allow to show from anywhere, not only border)</param>
        /// <param name="transformProperty">Transform to animate.</param>
        private void CreateAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            AddHideAnimation(new DoubleAnimation
                                 {
                                     From = hideFrom,
                                     To = hideTo,
                                 }, GetAnimatableObject(elementToHide), transformProperty);
            // The show storyboard is delayed by one Duration, so the hide runs first and the show
            // follows. The whole switch takes twice Duration.
            _ShowStoryboard.BeginTime = Duration;

            // The show runs from the off-screen end back to hideFrom, retracing the hide path in
            // reverse.
            AddShowAnimation(new DoubleAnimation
                                 {
                                     From = hideTo,
                                     To = hideFrom,
                                 }, GetAnimatableObject(elementToShow), transformProperty);
        }

        /// <summary>
        /// Create animation that made switch between two points.
        /// </summary>
        /// <param name="hideFrom">Value to hide from, and show the other element at the same position.</param>
        /// <param name="hideTo">The other value the element will reach after animation.</param>
        /// <param name="elementToHide">Element that will be hide.</param>
        /// <param name="elementToShow">Element that will be show from the specified hideFrom value.(Allow to show from anywhere, not only border)</param>
        /// <param name="transformProperty">Transform to animate.</param>
        private void CreateOpacityAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            AddHideAnimation(new DoubleAnimation
            {
                From = hideFrom,
                To = hideTo,
            }, GetAnimatableObject(elementToHide), transformProperty);
            _ShowStoryboard.BeginTime = Duration;

            AddShowAnimation(new DoubleAnimation
            {
                From = hideTo,
                To = hideFrom,
            }, GetAnimatableObject(elementToShow), transformProperty);
        }

        /// <summary>
        /// The animations are built here rather than in InitializeAnimations, so the container size
        /// is read when the animation starts. Example: Dock.Bottom with height 300 moves the old
        /// element Y 0 to 300, then the new one 300 to 0.
        /// </summary>
        protected override void PrepareStartAnimation()
        {
            base.PrepareStartAnimation();

           switch (Direction)
            {
                case Dock.Bottom:
                    CreateAnimations(0d, TransitionsContainer.ActualHeight, _elementToHide, _elementToShow, TranslateTransform.YProperty);
                    break;
                case Dock.Left:
                    CreateAnimations(0d, -TransitionsContainer.ActualWidth, _elementToHide, _elementToShow, TranslateTransform.XProperty);
                    break;
                case Dock.Right:
                    CreateAnimations(0d, TransitionsContainer.ActualWidth, _elementToHide, _elementToShow, TranslateTransform.XProperty);
                    break;
                case Dock.Top:
                    CreateAnimations(0d, -TransitionsContainer.ActualHeight, _elementToHide, _elementToShow, TranslateTransform.YProperty);
                    break;
            }
        }

        /// <summary>
        /// An existing TranslateTransform is reused. Any other RenderTransform is replaced.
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
    }
}
