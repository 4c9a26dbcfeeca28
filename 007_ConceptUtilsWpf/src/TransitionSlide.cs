using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Defines a transition effect based on animations.
	/// </summary>
	public class TransitionSlide : TouchTransition
	{
		/// <summary>
		/// Gets or sets the slide orientation.
		/// </summary>
		/// <value>The orientation.</value>
		public Orientation Orientation { get; set; }

		private UIElement _elementToShow;
		private UIElement _elementToHide;

		/// <summary>
		/// Initializes a new instance of the <see cref="TransitionSlide" /> class.
		/// </summary>
		/// <param name="transitionsContainer">The transitions container.</param>
		public TransitionSlide(FrameworkElement transitionsContainer)
			: base(transitionsContainer)
		{
			// Horizontal by default, and TouchResponsiveDirection follows Orientation, so swipes
			// are also horizontal unless Orientation is changed.
			Orientation = Orientation.Horizontal;
			// Cubic ease-out set here as the easing for the end of a touch gesture.
			_EndTouchEasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
		}

		#region Public methods

		/// <summary>
		/// Initializes all the items presenters before the first display.
		/// </summary>
		/// <param name="itemsContainers">The items containers to initialize.</param>
		public override void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
		{
			// Every page starts collapsed, and InitializeAnimations makes only the pair in play
			// visible.
			foreach (UIElement element in itemsContainers)
			{
				element.Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Initializes the animations.
		/// </summary>
		/// <param name="elementToHide">The element to hide.</param>
		/// <param name="elementToShow">The element to show.</param>
		/// <param name="isBackward">if set to <c>true</c> the direction backward is considered, else the direction forward is considered.</param>
		/// <returns>
		/// True if initialisation has properly done, else false.
		/// </returns>
		protected override bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward)
		{
			// The incoming element is shown even when there is nothing to hide, so the first page
			// appears at once and the method returns false without animating.
			if (elementToShow != null)
			{
				elementToShow.Visibility = Visibility.Visible;
			}

			if (elementToHide != null && elementToShow != null)
			{
				// Both elements are kept so that Finalize and PrepareReverseAnimation can act on
				// them after this call returns.
				_elementToShow = elementToShow;
				_elementToHide = elementToHide;

				_elementToHide.Visibility = Visibility.Visible;

				// With a width of 800, going forward moves the old element from 0 to -800 and the
				// new one from 800 to 0. Going backward flips both signs.
				var coefficientSlideDirection = isBackward ? -1 : 1;

				if (Orientation == Orientation.Vertical)
				{
					CreateTouchAnimations(
						0,
						-coefficientSlideDirection * TransitionsContainer.ActualHeight,
						elementToHide, elementToShow,
						TranslateTransform.YProperty);
				}
				else
				{
					CreateTouchAnimations(
						0,
						-coefficientSlideDirection * TransitionsContainer.ActualWidth,
						elementToHide, elementToShow,
						TranslateTransform.XProperty);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Finalize the transition after completion or cancellation.
		/// </summary>
		/// <param name="cancel">if set to <c>true</c> the animation is cancelled.</param>
		protected override void Finalize(bool cancel = false)
		{
			// On cancel the old element stays visible because it slides back. Nothing is collapsed
			// when an element replaces itself.
			if (_elementToHide != _elementToShow && !cancel)
			{
				_elementToHide.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Reverses the storyboard animations in order to be displayed backward.
		/// Should be run every time the <see cref="AnimationsReady" /> is set to false.
		/// </summary>
		protected override void PrepareReverseAnimation()
		{
			base.PrepareReverseAnimation();

			// The references are swapped so that after a reversed run Finalize collapses the
			// element that actually left the screen.
			UIElement swap = _elementToShow;
			_elementToShow = _elementToHide;
			_elementToHide = swap;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Creates the animations.
		/// </summary>
		/// <param name="hideFrom">The hide from.</param>
		/// <param name="hideTo">The hide to.</param>
		/// <param name="elementToHide">The element to hide.</param>
		/// <param name="elementToShow">The element to show.</param>
		/// <param name="transformProperty">The transform property.</param>
		private void CreateTouchAnimations(
			double hideFrom,
			double hideTo,
			UIElement elementToHide,
			UIElement elementToShow,
			DependencyProperty transformProperty)
		{
			// Hide the old element.
			AddHideAnimation(new DoubleAnimation { From = hideFrom, To = hideTo }, GetAnimatableObject(elementToHide), transformProperty);

			// Show the new element.
			AddShowAnimation(new DoubleAnimation { From = -hideTo, To = hideFrom }, GetAnimatableObject(elementToShow), transformProperty);
		}

		/// <summary>
		/// Returns the dependency object to be animated.
		/// </summary>
		/// <param name="elementToTransform">The element to transform.</param>
		/// <returns>The dependency object to be animated.</returns>
		private DependencyObject GetAnimatableObject(UIElement elementToTransform)
		{
			// An existing TranslateTransform is reused. Any other render transform is replaced, so
			// a transform set in the markup is lost.
			var translateTransformAnimated = elementToTransform.RenderTransform as TranslateTransform;

			if (translateTransformAnimated == null)
			{
				translateTransformAnimated = new TranslateTransform();
				elementToTransform.RenderTransform = translateTransformAnimated;
			}

			return translateTransformAnimated;
		}

		#endregion

		/// <summary>
		/// Gets the touch responsive direction.
		/// </summary>
		/// <value>
		/// The touch responsive direction.
		/// </value>
		public override TouchResponsiveDirection TouchResponsiveDirection
		{
			get
			{
				// None is returned only for an Orientation value outside the two defined members.
				switch (Orientation)
				{
					case Orientation.Horizontal:
						return TouchResponsiveDirection.Horizontal;
					case Orientation.Vertical:
						return TouchResponsiveDirection.Vertical;
					default:
						return TouchResponsiveDirection.None;
				}
			}
		}
	}
}
