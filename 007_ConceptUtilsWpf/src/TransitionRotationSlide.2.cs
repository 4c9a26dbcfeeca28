using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Transition no estilo com giro mais leve e para os lados diremtos (sentido reverso)
    /// </summary>
    public class TransitionRotationSlide : TouchTransition
    {
        #region Attributes
        private UIElement _elementToShow;
        private UIElement _elementToHide;
        #endregion

        #region Properties
        /// <summary>
        /// Direção da animação (Horiontal ou Vertical)
        /// </summary>
        public Orientation Orientation { get; set; }
        #endregion

        #region Constructors
        public TransitionRotationSlide(FrameworkElement transitionsContainer)
            : base(transitionsContainer)
        {
            Orientation = Orientation.Horizontal;
            _EndTouchEasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
        }
        #endregion

        #region Methods
        
        /// <summary>
        /// Collapse all elements on the first run.
        /// </summary>
        /// <param name="itemsContainers">dependency object collection</param>
        public override void InitializeItemsPresenters(System.Collections.Generic.IEnumerable<UIElement> itemsContainers)
        {
            foreach (var item in itemsContainers)
                item.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Cria as animações padrão que serão usadas durante a transition.
        /// </summary>
        protected override bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward)
        {
            if (elementToShow != null)
                elementToShow.Visibility = Visibility.Visible;

            if (elementToHide != null)
            {
                // Elements are stored only when there is an element to hide, so Finalize relies on
                // the most recent transition that had one.
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;
                // The hiding element is made visible in case InitializeItemsPresenters collapsed
                // it earlier.
                _elementToHide.Visibility = Visibility.Visible;

                int signal = isBackward ? -1 : 1;
                // se a orientação da animção for vertical
                if (Orientation == Orientation.Vertical)
                {
                    // The hiding element leaves by a full container height, upward when going
                    // forward and downward when backward; the showing element enters from the
                    // opposite side, starting at the negated target.
                    CreateTouchAnimations(0.0, -signal * TransitionsContainer.ActualHeight, elementToHide, elementToShow, TranslateTransform.YProperty);
                    // A sideways drift of one tenth of the container width, for example 80 for a
                    // width of 800, runs alongside the main slide.
                    CreateTouchAnimations(0.0, TransitionsContainer.ActualWidth / 10, elementToHide, elementToShow, TranslateTransform.XProperty);

                    CreateTouchScaleAnimations(1.0, 0.75, elementToHide, elementToShow, ScaleTransform.ScaleXProperty);
                    // Skew uses the scale helper so the showing element goes from 10 degrees back
                    // to 0, mirroring the hiding element rather than negating it.
                    CreateTouchScaleAnimations(0.0, 10.0, elementToHide, elementToShow, SkewTransform.AngleYProperty);
                    CreateTouchOpacityAnimations(1.0, 0.0, elementToHide, elementToShow, OpacityProperty);
                    CreateTouchScaleAnimations(0.0, 10.0, elementToHide, elementToShow, SkewTransform.AngleXProperty);
                }
                // se a orientação da animação for horizontal
                else
                {
                    CreateTouchAnimations(0.0, -signal * TransitionsContainer.ActualWidth, elementToHide, elementToShow, TranslateTransform.XProperty);
                    CreateTouchAnimations(0.0, TransitionsContainer.ActualHeight / 10, elementToHide, elementToShow, TranslateTransform.YProperty);

                    CreateTouchScaleAnimations(1.0, 0.75, elementToHide, elementToShow, ScaleTransform.ScaleYProperty);
                    CreateTouchScaleAnimations(0.0, 10.0, elementToHide, elementToShow, SkewTransform.AngleXProperty);
                    CreateTouchOpacityAnimations(1.0, 0.0, elementToHide, elementToShow, OpacityProperty);
                    CreateTouchScaleAnimations(0.0, 10.0, elementToHide, elementToShow, SkewTransform.AngleYProperty);
                }

                return true;
            }

            // With no element to hide, no animations are created and false is returned, although a
            // non-null showing element has already been made visible.
            return false;
        }

        /// <summary>
        /// Ao final da transition, colapsa o elemento que saiu (ou o que entraria, caso cancelada).
        /// </summary>
        /// <param name="cancel">indica se a transition foi cancelada</param>
        protected override void Finalize(bool cancel = false)
        {
            // When the same element is both hidden and shown, nothing is collapsed, so it stays
            // visible.
            if (_elementToHide != _elementToShow)
            {
                if (!cancel)
                    _elementToHide.Visibility = Visibility.Collapsed;

                else
                    _elementToShow.Visibility = Visibility.Collapsed;
            }
        }

        protected override void PrepareReverseAnimation()
        {
            base.PrepareReverseAnimation();
            // Swapping lets Finalize collapse the right element after the animation runs back
            // toward the original state.
            UIElement temp = _elementToShow;
            _elementToShow = _elementToHide;
            _elementToHide = temp;
        }

        #region Heranços de BaseTransition

        /// <summary>
        /// Cria uma animação (ocultar ou exibir) e a adiciona na ultima posição da lista.
        /// </summary>
        /// <param name="hideFrom">De onde começa a variação da animação que ocutará o elemento</param>
        /// <param name="hideTo">Onde termina a variação da animação que ocutará o elemento</param>
        /// <param name="elementToHide">Elemanto a ser ocultado</param>
        /// <param name="elementToShow">Elemanto a ser exibido</param>
        /// <param name="transformProperty">Transformação utilizada (Translate, Scale ou Rotate)</param>
        private void CreateTouchAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            this.AddHideAnimation(new DoubleAnimation
            {
                From = hideFrom,
                To = hideTo,
            },
            GetAnimatableObject(elementToHide, transformProperty),
            transformProperty
            );

            // The showing element starts at the negated hiding target, so it comes in from the
            // side opposite to where the old one leaves.
            this.AddShowAnimation(new DoubleAnimation
            {
                From = -hideTo,
                To = hideFrom
            },
            GetAnimatableObject(elementToShow, transformProperty),
            transformProperty
            );
        }

        private void CreateTouchScaleAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            this.AddHideAnimation(new DoubleAnimation
            {
                From = hideFrom,
                To = hideTo,
            },
            GetAnimatableObject(elementToHide, transformProperty),
            transformProperty
            );

            this.AddShowAnimation(new DoubleAnimation
            {
                From = hideTo,
                To = hideFrom,
            },
            GetAnimatableObject(elementToShow, transformProperty),
            transformProperty
            );
        }

        private void CreateTouchOpacityAnimations(double hideFrom, double hideTo, UIElement elementToHide, UIElement elementToShow, DependencyProperty transformProperty)
        {
            this.AddHideAnimation(new DoubleAnimation
            {
                From = hideFrom,
                To = hideTo,
            },
            GetAnimatableObject(elementToHide, transformProperty),
            transformProperty
            );

            this.AddShowAnimation(new DoubleAnimation
            {
                From = hideTo,
                To = hideFrom,
            },
            GetAnimatableObject(elementToShow,transformProperty),
            transformProperty
            );
        }

        /// <summary>
        /// Filtra as propriedades de transform da UIElement, e retorna a que satisfaz a condição *tProperty*
        /// </summary>
        /// <param name="elementToTransform">Elemento que será transformado na tranisiton.</param>
        /// <param name="dependencyProperty">Dependency property</param>
        private DependencyObject GetAnimatableObject(UIElement elementToTransform, DependencyProperty dependencyProperty,bool add = true)
        {
            // procura na TransfomGroup do UIElement
            TransformGroup transformGroup = elementToTransform.RenderTransform as TransformGroup;

            //se o render transform não for um TransformGroup, significa que é singular. Assim, adiciona um transform gorup
            if (transformGroup == null)
            {
                // An existing single transform is replaced, not wrapped, so any previous
                // RenderTransform is lost.
                elementToTransform.RenderTransform = new TransformGroup();
                transformGroup = elementToTransform.RenderTransform as TransformGroup;
            }

            // caso o tipo do transform seja translate e o count de crianças seja superior a 0
            if (dependencyProperty.OwnerType.Name == "TranslateTransform")
            {
                // The group is searched by fixed slot: translate at index 0, scale at 1, skew at
                // 2. A transform is reused only when it sits in its slot; otherwise a new one is
                // appended, which can put it at a different index.
                if (transformGroup.Children.Count > 0 && (transformGroup.Children[0] is TranslateTransform))
                    return transformGroup.Children[0];

                TranslateTransform t = new TranslateTransform();

                (elementToTransform.RenderTransform as TransformGroup).Children.Add(t);

                return t;
            }

            else if (dependencyProperty.OwnerType.Name == "ScaleTransform")
            {

                if (transformGroup.Children.Count > 1 && (transformGroup.Children[1] is ScaleTransform))
                    return transformGroup.Children[1];

                ScaleTransform s = new ScaleTransform();

                // Scale and skew are centred on the element's middle so it shrinks and leans
                // around its centre.
                elementToTransform.RenderTransformOrigin = new Point(0.5, 0.5);

                (elementToTransform.RenderTransform as TransformGroup).Children.Add(s);

                return s;
            }

            else if (dependencyProperty.OwnerType.Name == "SkewTransform")
            {

                if (transformGroup.Children.Count > 2 && (transformGroup.Children[2] is SkewTransform))
                    return transformGroup.Children[2];

                SkewTransform s = new SkewTransform();

                elementToTransform.RenderTransformOrigin = new Point(0.5, 0.5);

                (elementToTransform.RenderTransform as TransformGroup).Children.Add(s);

                return s;
            }

            else if (dependencyProperty.Name == "Opacity")
            {
                return elementToTransform;
            }

            else if (dependencyProperty.Name == "Width")
            {
                return elementToTransform;
            }

            // Any other property returns null, so it cannot be animated by these helpers.
            return null;
        }

        #endregion
        #region Heranças de TouchTransition
        /// <summary>
        /// Get the current TouchResponsiveDirection for the Transition.
        /// </summary>
        public override TouchResponsiveDirection TouchResponsiveDirection
        {
            get
            {
                // Orientation has only two values, so the None branch is reached only with an
                // out-of-range cast value.
                if (Orientation == Orientation.Horizontal)
                    return TouchResponsiveDirection.Horizontal;

                else if (Orientation == Orientation.Vertical)
                    return TouchResponsiveDirection.Vertical;

                else
                    return TouchResponsiveDirection.None;
            }
        }
        #endregion
        #endregion
    }
}
