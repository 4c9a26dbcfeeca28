using System.Collections.Generic;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Transições responsivas à touch
    /// </summary>
    public abstract class TouchTransition : BaseTransition, ITouchTransition
    {
        /// <summary>
        /// Quando a passagem de estados estiver próxima de se completar, essa função de easing é aplicada
        /// </summary>
        protected IEasingFunction _EndTouchEasingFunction;
        #region Properties and Attibutes
        
        /// <summary>
        /// animações touch de ocultação (no final do gesto touch)
        /// </summary>
        private List<AnimationTimeline> _touchHideAnimation;
        /// <summary>
        /// animações touch de exibição (no final do gesto touch)
        /// </summary>
        private List<AnimationTimeline> _touchShowAnimation;
        /// <summary>
        /// Direção da transition responsiva de acordo com o touch do usuário.
        /// </summary>
        public abstract TouchResponsiveDirection TouchResponsiveDirection { get; }
        #endregion


        #region Constructors
        public TouchTransition(FrameworkElement transitionsContainer)
            : base(transitionsContainer)
        {
            _touchHideAnimation = new List<AnimationTimeline>();
            _touchShowAnimation = new List<AnimationTimeline>();
        }
        #endregion

        
        #region Methods
        /// <summary>
        /// metodo com a "logica" de atualização das animações.
        /// </summary>
        /// <param name="newAnimation">animação a ser atualizada</param>
        /// <param name="oldAnimation">animação a ser usada como base para a atualização</param>
        /// <param name="isReverse">flag referente a direção da transition</param>
        private void UpdateAnimation(DoubleAnimation newAnimation, DoubleAnimation oldAnimation, bool isReverse)
        {
            // The new start is the value reached so far, taken from the untouched clone, so a
            // release at Percentage 0.5 of a 0 to 800 slide resumes from the point GetCurrent
            // gives for 400 rather than jumping back to 0.
            newAnimation.From = GetCurrent(oldAnimation.From.Value, oldAnimation.To.Value, Percentage);

            // Reversing sends the element back to the clone's start value, cancelling the step;
            // otherwise it finishes at the clone's end value.
            if (isReverse)
                newAnimation.To = oldAnimation.From;

            else
                newAnimation.To = oldAnimation.To;
        }
        /// <summary>
        /// metodo com a "logica" de atualização das animações.
        /// </summary>
        /// <param name="newAnimation">animação a ser atualizada</param>
        /// <param name="oldAnimation">animação a ser usada como base para a atualização</param>
        /// <param name="isReverse">flag referente a direção da transition</param>
        private void UpdateAnimation(Int32Animation newAnimation, Int32Animation oldAnimation, bool isReverse)
        {
            // The interpolated value is truncated toward zero by the cast, so a midpoint of 2.5
            // resumes from 2.
            newAnimation.From = (int)GetCurrent(oldAnimation.From.Value, oldAnimation.To.Value, Percentage);

            if (isReverse)
                newAnimation.To = oldAnimation.From;

            else
                newAnimation.To = oldAnimation.To;
        }

        /// <summary>
        /// Cria as animações que serão aplicadas quando o usuário soltar
        /// o dedo da tela. Le o valor restante de animação da transition, caso 100% sera
        /// aplicado o valor total do segundo state, 0% o valor total do primeiro state,
        /// caso seja 50, aplica-se o meio de cada um dos states.
        /// </summary>
        protected virtual void CreateEndTouchAnimations(bool isReverse)
        {
            // Both arrays are matched to the clone lists by position, so the dictionary keys must
            // enumerate in the order the animations were added; Dictionary keeps insertion order
            // only while nothing is removed.
            var haytemp = _HideAnimationDictionary.Keys.ToArray();
            var haytemp1 = _ShowAnimationDictionary.Keys.ToArray();

            // Keys that are neither DoubleAnimation nor Int32Animation are skipped, and their
            // clone slot at the same index is left unused.
            for (int i = 0; i < haytemp1.Length; i++)
            {
                if (haytemp1[i] is DoubleAnimation)
                {
                    var x = haytemp1[i] as DoubleAnimation;
                    // The clone keeps the original From and To, because the live animation in the
                    // key is overwritten here and can no longer serve as the base.
                    UpdateAnimation(x, _touchShowAnimation[i] as DoubleAnimation, isReverse);
                    this.UpdateShowAnimation(x, isReverse);
                }

                else if (haytemp1[i] is Int32Animation)
                {
                    var x = haytemp1[i] as Int32Animation;
                    UpdateAnimation(x, _touchShowAnimation[i] as Int32Animation, isReverse);
                    this.UpdateShowAnimation(x, isReverse);
                }
            }

            for (int i = 0; i < haytemp.Length; i++)
            {
                if (haytemp[i] is DoubleAnimation)
                {
                    var x = haytemp[i] as DoubleAnimation;
                    UpdateAnimation(x, _touchHideAnimation[i] as DoubleAnimation, isReverse);
                    this.UpdateHideAnimation(x, isReverse);
                }

                else if (haytemp[i] is Int32Animation)
                {
                    var x = haytemp[i] as Int32Animation;
                    UpdateAnimation(x, _touchHideAnimation[i] as Int32Animation, isReverse);
                    this.UpdateHideAnimation(x, isReverse);
                }

            }

            // Runs after both lists are rewritten so the clocks pick up the new From and To
            // values.
            UpdateAnimationClocks();
        }
        #region Heranços de BaseTransition
        
        /// <summary>
        /// Cria a animação responsável por ocultar um elemento e adiciona um clone dela
        /// na lista *_touchHideAnimation*, que será utilizada quando o touch acabar.
        /// </summary>
        protected override void AddHideAnimation<T>(T hideAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate)
        {
            base.AddHideAnimation(hideAnimation, objectToAnimate, propertyToAnimate);
            // The clone is taken at registration, before any touch update edits the live
            // animation, and its list index equals the animation's registration order.
            _touchHideAnimation.Add(hideAnimation.Clone());
        }

        /// <summary>
        /// Cria a animação responsável por exibir um elemento e adiciona um clone dela
        /// na lista *_touchShowAnimation*, que será utilizada quando o touch acabar.
        /// </summary>
        protected override void AddShowAnimation<T>(T showAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate)
        {
            base.AddShowAnimation(showAnimation, objectToAnimate, propertyToAnimate);
            _touchShowAnimation.Add(showAnimation.Clone());
        }

        protected override void PrepareStartAnimation()
        {
            base.PrepareStartAnimation();
            // The base preparation runs first, then the live animations are rebased on the current
            // Percentage.
            CreateEndTouchAnimations(false);
        }

        protected override void PrepareReverseAnimation()
        {
            base.PrepareReverseAnimation();
            CreateEndTouchAnimations(true);
        }
        
        protected override void ClearTransitionParameters()
        {
            base.ClearTransitionParameters();
            // Both clone lists are emptied together with the base parameters so indexes stay
            // aligned with the next set of registered animations.
            _touchHideAnimation.Clear();
            _touchShowAnimation.Clear();
        }

        #endregion        
        #endregion
    }
}
