/*
 * Slides the outgoing element off along the chosen axis while the incoming one slides in from the
 * opposite side. Both are combined with a small cross-axis drift, a squeeze on the cross axis,
 * skew and a fade. InitializeAnimations builds mirrored hide/show DoubleAnimation pairs through
 * three helpers that register them with the base. Each pair targets an object from
 * GetAnimatableObject, which keeps a TransformGroup per element with translate, scale and skew at
 * fixed slots. Finalize collapses whichever element ended out of view, and PrepareReverseAnimation
 * swaps the stored elements so that choice stays right after a reversed run.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public class TransitionRotationSlide : TouchTransition
    {
        #region Properties and Fields

        /// <summary>
        /// Set by InitializeAnimations and swapped by PrepareReverseAnimation; Finalize reads them
        /// to decide which element to collapse.
        /// </summary>
        private UIElement _elementToShow;
        private UIElement _elementToHide;

        public Orientation Orientation
        {
            get;
            set;
        }

        /// <summary>
        /// None is returned only for an Orientation value that is neither Horizontal nor Vertical.
        /// </summary>
        public override TouchResponsiveDirection TouchResponsiveDirection
        {
            get
            {
                if ( Orientation == Orientation.Horizontal )
                {
                    return TouchResponsiveDirection.Horizontal;
                }
                else if ( Orientation == Orientation.Vertical )
                {
                    return TouchResponsiveDirection.Vertical;
                }
                return TouchResponsiveDirection.None;
            }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Creates an instance of a transition for transition class.
        /// </summary>
        /// <param name="transitionsContainer"></param>
        public TransitionRotationSlide( FrameworkElement transitionsContainer )
            : base( transitionsContainer )
        {
            // The axis is read only when InitializeAnimations builds the animations, so changing
            // it afterwards does not affect a run already set up.
            Orientation = Orientation.Horizontal;

            _EndTouchEasingFunction = new CubicEase()
            {
                EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collapses every container up front, so only elements made visible by
        /// InitializeAnimations appear.
        /// </summary>
        public override void InitializeItemsPresenters( IEnumerable<UIElement> itemsContainers )
        {
            foreach ( UIElement container in itemsContainers )
            {
                container.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Initializes the animations for the transition
        /// </summary>
        /// <param name="elementToHide">Element to hide</param>
        /// <param name="elementToShow">Element to show</param>
        /// <param name="isBackward">True to perform a backward transition.</param>
        /// <returns>True if the animations could be created.</returns>
        protected override bool InitializeAnimations( UIElement elementToHide, UIElement elementToShow, bool isBackward )
        {
            // The incoming element is shown even when there is nothing to hide; in that case no
            // animations are built and false is returned.
            if ( elementToShow != null )
            {
                elementToShow.Visibility = Visibility.Visible;
            }

            if ( elementToHide != null )
            {
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;

                _elementToHide.Visibility = Visibility.Visible;

                // Sign of the main-axis travel: forward sends the outgoing element toward negative
                // coordinates, and backward mirrors it.
                int naturalOrientation = isBackward
                                    ? -1
                                    : 1;

                // Translate calls come first, so on a fresh element GetAnimatableObject creates
                // the translate at slot 0, then scale at slot 1, then skew at slot 2.
                if ( Orientation == Orientation.Vertical )
                {
                    CreateTouchAnimations( 0, -naturalOrientation * TransitionsContainer.ActualHeight, elementToHide, elementToShow, TranslateTransform.YProperty );
                    CreateTouchAnimations( 0, TransitionsContainer.ActualWidth / 10, elementToHide, elementToShow, TranslateTransform.XProperty );

                    CreateTouchScaleAnimations( 1, 0.75, elementToHide, elementToShow, ScaleTransform.ScaleXProperty );

                    CreateTouchScaleAnimations( 0, 10, elementToHide, elementToShow, SkewTransform.AngleYProperty );
                    CreateTouchOpacityAnimations( 1, 0, elementToHide, elementToShow, UIElement.OpacityProperty );
                    CreateTouchScaleAnimations( 0, 10, elementToHide, elementToShow, SkewTransform.AngleXProperty );
                }
                else
                {
                    // Example, forward run in an 800 by 600 container: hide X goes 0 to -800 and
                    // show X goes 800 to 0. Hide Y goes 0 to 60 and show Y goes -60 to 0.
                    // Backward, the X pairs become 0 to 800 and -800 to 0.
                    CreateTouchAnimations( 0, -naturalOrientation * TransitionsContainer.ActualWidth, elementToHide, elementToShow, TranslateTransform.XProperty );
                    CreateTouchAnimations( 0, TransitionsContainer.ActualHeight / 10, elementToHide, elementToShow, TranslateTransform.YProperty );
                    // The outgoing element shrinks on the cross axis from 1 to 0.75 while the
                    // incoming one grows from 0.75 to 1; skew and opacity use the same mirrored
                    // pairing.
                    CreateTouchScaleAnimations( 1, 0.75, elementToHide, elementToShow, ScaleTransform.ScaleYProperty );

                    CreateTouchScaleAnimations( 0, 10, elementToHide, elementToShow, SkewTransform.AngleXProperty );
                    CreateTouchOpacityAnimations( 1, 0, elementToHide, elementToShow, UIElement.OpacityProperty );
                    CreateTouchScaleAnimations( 0, 10, elementToHide, elementToShow, SkewTransform.AngleYProperty );
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Performs the final settings on the elements
        /// </summary>
        /// <param name="cancel">True to cancel the transition, false to finish it</param>
        protected override void Finalize( bool cancel = false )
        {
            // When both fields refer to the same element nothing is collapsed. Otherwise a
            // completed run collapses the hidden element, and a cancelled run collapses the
            // incoming one, undoing the Visible set in InitializeAnimations.
            if ( _elementToHide != _elementToShow )
            {
                if ( !cancel )
                {
                    _elementToHide.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _elementToShow.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected override void PrepareReverseAnimation()
        {
            base.PrepareReverseAnimation();

            // After this swap, a completed reversed run collapses the element that was originally
            // being shown; a second reverse swaps them back.
            UIElement tmp = _elementToShow;
            _elementToShow = _elementToHide;
            _elementToHide = tmp;
        }

        /// <summary>
        /// The show animation starts at the negated hide end, so the incoming element enters from
        /// the side opposite to where the outgoing one leaves, and both rest at hideFrom.
        /// </summary>
        private void CreateTouchAnimations( double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty )
        {
            AddHideAnimation( new DoubleAnimation()
            {
                From = hideFrom,
                To = hideTo
            }, GetAnimatableObject( elementToHide, transformProperty ), transformProperty );

            AddShowAnimation( new DoubleAnimation()
            {
                From = -hideTo,
                To = hideFrom
            }, GetAnimatableObject( elementToShow, transformProperty ), transformProperty );
        }



        /// <summary>
        /// The show side runs hideTo back to hideFrom without negation, so the incoming element
        /// starts exactly where the outgoing one ends.
        /// </summary>
        private void CreateTouchScaleAnimations( double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty )
        {
            AddHideAnimation( new DoubleAnimation()
            {
                From = hideFrom,
                To = hideTo
            }, GetAnimatableObject( elementToHide, transformProperty ), transformProperty );

            AddShowAnimation( new DoubleAnimation()
            {
                From = hideTo,
                To = hideFrom
            }, GetAnimatableObject( elementToShow, transformProperty ), transformProperty );
        }

        /// <summary>
        /// Same mirrored pairing as the scale helper; for Opacity the animated target is the
        /// element itself.
        /// </summary>
        private void CreateTouchOpacityAnimations( double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty )
        {
            AddHideAnimation( new DoubleAnimation()
            {
                From = hideFrom,
                To = hideTo
            }, GetAnimatableObject( elementToHide, transformProperty ), transformProperty );

            AddShowAnimation( new DoubleAnimation()
            {
                From = hideTo,
                To = hideFrom
            }, GetAnimatableObject( elementToShow, transformProperty ), transformProperty );
        }

        /// <summary>
        /// A RenderTransform that is not a TransformGroup is replaced by an empty group. Transforms
        /// are matched by the owner type's name and looked up only at a fixed slot. If that slot is
        /// missing or holds another type, a new transform is appended at the end of the group.
        /// Opacity and Width return the element itself; any other property yields null.
        /// </summary>
        private DependencyObject GetAnimatableObject( UIElement elementToTransform, DependencyProperty dependencyProperty, bool add = true )
        {
            TransformGroup transforms = elementToTransform.RenderTransform as TransformGroup;

            if ( transforms == null )
            {
                elementToTransform.RenderTransform = new TransformGroup();
                transforms = elementToTransform.RenderTransform as TransformGroup;
            }

            if ( dependencyProperty.OwnerType.Name == "TranslateTransform" )
            {
                if ( transforms.Children.Count > 0 && transforms.Children[0] is TranslateTransform )
                {
                    return transforms.Children[0];
                }
                var result = new TranslateTransform();
                ( elementToTransform.RenderTransform as TransformGroup ).Children.Add( result );
                return result;
            }
            else if ( dependencyProperty.OwnerType.Name == "ScaleTransform" )
            {

                if ( transforms.Children.Count > 1 && transforms.Children[1] is ScaleTransform )
                {
                    return transforms.Children[1];
                }
                var result = new ScaleTransform();
                // Centering the origin makes scale and skew act about the element's middle rather
                // than its top-left corner.
                elementToTransform.RenderTransformOrigin = new Point( 0.5, 0.5 );
                ( elementToTransform.RenderTransform as TransformGroup ).Children.Add( result );
                return result;

            }
            else if ( dependencyProperty.OwnerType.Name == "SkewTransform" )
            {
                if ( transforms.Children.Count > 2 && transforms.Children[2] is SkewTransform )
                {
                    return transforms.Children[2];
                }
                var result = new SkewTransform();
                elementToTransform.RenderTransformOrigin = new Point( 0.5, 0.5 );
                ( elementToTransform.RenderTransform as TransformGroup ).Children.Add( result );
                return result;
            }
            else if ( dependencyProperty.Name == "Opacity" )
            {
                return elementToTransform;
            }

            else if ( dependencyProperty.Name == "Width" )
            {
                return elementToTransform;
            }

            return null;
        }

        #endregion
    }
}
