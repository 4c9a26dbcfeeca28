/*
 * Adds touch-driven retargeting on top of BaseTransition's animations. Each hide and show
 * animation registered through the Add overrides is also cloned into a parallel list, so its
 * original From and To survive later edits. When the base prepares a start or reverse run,
 * CreateEndTouchAnimations rewrites every live Double or Int32 animation. It starts at the value
 * GetCurrent gives for the current Percentage and ends at the original end (start) or the original
 * beginning (reverse), then goes back to the base update hooks. The clone lists and the base
 * dictionaries must stay aligned by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public abstract class TouchTransition : BaseTransition, ITouchTransition
    {
        #region Properties and Fields

        /// <summary>
        /// Subclasses assign it; TransitionRotationSlide sets a cubic ease-out in its constructor.
        /// </summary>
        protected IEasingFunction _EndTouchEasingFunction;

        /// <summary>
        /// Copies of each registered animation in registration order; index i must match the i-th
        /// key of the base's corresponding dictionary.
        /// </summary>
        private List<System.Windows.Media.Animation.AnimationTimeline> _touchHideAnimation;
        private List<System.Windows.Media.Animation.AnimationTimeline> _touchShowAnimation;

        public abstract TouchResponsiveDirection TouchResponsiveDirection
        {
            get;
        }

        #endregion

        #region ctor

        /// <summary>
        /// Creates an instance of a transition for transition class.
        /// </summary>
        /// <param name="transitionsContainer"></param>
        public TouchTransition( FrameworkElement transitionsContainer )
            : base( transitionsContainer )
        {
            _touchHideAnimation = new List<AnimationTimeline>();
            _touchShowAnimation = new List<AnimationTimeline>();
        }

        #endregion

        #region Methods

        #region Touch transition management

        /// <summary>
        /// From becomes what GetCurrent returns for the clone's original endpoints and the current
        /// Percentage; To is the original From when reversing, otherwise the original To. Reading
        /// the clone rather than newAnimation keeps repeated calls from compounding, since
        /// newAnimation's From and To are overwritten here. Both clone endpoints must be set, or
        /// the nullable casts throw.
        /// </summary>
        private void UpdateAnimation( DoubleAnimation newAnimation, DoubleAnimation oldAnimation, bool isReverse )
        {
            newAnimation.From = GetCurrent( (double)oldAnimation.From, (double)oldAnimation.To, Percentage );

            if ( isReverse )
            {
                newAnimation.To = oldAnimation.From;
            }
            else
            {
                newAnimation.To = oldAnimation.To;
            }
        }

        /// <summary>
        /// The cast truncates GetCurrent's double toward zero, and .Value throws
        /// InvalidOperationException if the clone's From or To is unset.
        /// </summary>
        private void UpdateAnimation( Int32Animation newAnimation, Int32Animation oldAnimation, bool isReverse )
        {
            newAnimation.From = (int)GetCurrent( oldAnimation.From.Value, oldAnimation.To.Value, Percentage );

            if ( isReverse )
            {
                newAnimation.To = oldAnimation.From;
            }
            else
            {
                newAnimation.To = oldAnimation.To;
            }
        }

        /// <summary>
        /// Pairs each live key with the clone at the same index, so it relies on the base returning
        /// keys in the order the Add overrides appended clones. Animations of other types are left
        /// untouched. Show animations are handled before hide ones, and the clocks are refreshed
        /// once, after both loops.
        /// </summary>
        protected virtual void CreateEndTouchAnimations( bool isReverse )
        {
            AnimationTimeline[] hideAnimations = _HideAnimationDictionary.Keys.ToArray();
            AnimationTimeline[] showAnimations = _ShowAnimationDictionary.Keys.ToArray();

            for ( int i = 0; i < showAnimations.Length; i++ )
            {
                if ( showAnimations[i] is DoubleAnimation )
                {
                    DoubleAnimation newAnimation = showAnimations[i] as DoubleAnimation;
                    DoubleAnimation oldAnimation = _touchShowAnimation[i] as DoubleAnimation;

                    UpdateAnimation( newAnimation, oldAnimation, isReverse );
                    UpdateShowAnimation( newAnimation, isReverse );
                }
                else if ( showAnimations[i] is Int32Animation )
                {
                    Int32Animation newAnimation = showAnimations[i] as Int32Animation;
                    Int32Animation oldAnimation = _touchShowAnimation[i] as Int32Animation;

                    UpdateAnimation( newAnimation, oldAnimation, isReverse );
                    UpdateShowAnimation( newAnimation, isReverse );
                }
            }

            for ( int i = 0; i < hideAnimations.Length; i++ )
            {
                if ( hideAnimations[i] is DoubleAnimation )
                {
                    DoubleAnimation newAnimation = hideAnimations[i] as DoubleAnimation;
                    DoubleAnimation oldAnimation = _touchHideAnimation[i] as DoubleAnimation;

                    UpdateAnimation( newAnimation, oldAnimation, isReverse );
                    UpdateHideAnimation( newAnimation, isReverse );
                }
                else if ( hideAnimations[i] is Int32Animation )
                {
                    Int32Animation newAnimation = hideAnimations[i] as Int32Animation;
                    Int32Animation oldAnimation = _touchHideAnimation[i] as Int32Animation;

                    UpdateAnimation( newAnimation, oldAnimation, isReverse );
                    UpdateHideAnimation( newAnimation, isReverse );
                }
            }

            UpdateAnimationClocks();
        }

        #endregion

        #region Transition specific methods


        /// <summary>
        /// Adds an animation for hiding an element, for this specific class
        /// </summary>
        /// <typeparam name="T">Animation type</typeparam>
        /// <param name="hideAnimation">Animation to add</param>
        /// <param name="objectToAnimate">Object to animate</param>
        /// <param name="propertyToAnimate">Property to animate</param>
        protected override void AddHideAnimation<T>( T hideAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate )
        {
            base.AddHideAnimation( hideAnimation, objectToAnimate, propertyToAnimate );

            // The clone is stored separately, so later edits to the live animation's From and To
            // leave this copy with the original endpoints.
            _touchHideAnimation.Add( ( hideAnimation as AnimationTimeline ).Clone() );
        }

        /// <summary>
        /// Adds an animation for showing an element
        /// </summary>
        /// <typeparam name="T">Animation Type</typeparam>
        /// <param name="showAnimation">Animation to add</param>
        /// <param name="objectToAnimate">Object to animate</param>
        /// <param name="propertyToAnimate">Property to animate</param>
        protected override void AddShowAnimation<T>( T showAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate )
        {
            base.AddShowAnimation( showAnimation, objectToAnimate, propertyToAnimate );

            _touchShowAnimation.Add( ( showAnimation as AnimationTimeline ).Clone() );
        }

        protected override void PrepareStartAnimation()
        {
            base.PrepareStartAnimation();
            // Runs after the base has prepared its start, retargeting every animation toward its
            // original end.
            CreateEndTouchAnimations( false );
        }

        protected override void PrepareReverseAnimation()
        {
            base.PrepareReverseAnimation();

            // Reversing retargets each animation toward its original start.
            CreateEndTouchAnimations( true );
        }

        protected override void ClearTransitionParameters()
        {
            base.ClearTransitionParameters();
            // Clearing the lists after the base keeps the next transition's indices starting at
            // zero, in step with newly registered animations.
            _touchHideAnimation.Clear();
            _touchShowAnimation.Clear();
        }

        #endregion

        #endregion

    }
}
