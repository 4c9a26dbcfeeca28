using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

// ReSharper disable CheckNamespace

namespace Concept.Utils.Wpf
	// ReSharper restore CheckNamespace
{
	/// <summary>
	///   Defines a transition effect based on animations.
	/// </summary>
	public class TransitionSwitch : BaseTransition
	{
		/// <summary>
		///   Gets or sets the switch direction.
		/// </summary>
		/// <value>The direction.</value>
		public Dock Direction { get; set; }

		private UIElement _elementToShow;
		private UIElement _elementToHide;

		/// <summary>
		///   Initializes a new instance of the <see cref="TransitionSwitch" /> class.
		/// </summary>
		/// <param name="transitionsContainer">The transitions container.</param>
		public TransitionSwitch(FrameworkElement transitionsContainer)
			: base(transitionsContainer)
		{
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

		#region Private methods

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
			// The incoming element is shown even when there is nothing to hide, and the method
			// then returns false without animating.
			if (elementToShow != null)
			{
				elementToShow.Visibility = Visibility.Visible;
			}

			if (elementToHide != null && elementToShow != null)
			{
				_elementToShow = elementToShow;
				_elementToHide = elementToHide;

				TranslateTransform transform = null;
				if (!(elementToShow.RenderTransform is TranslateTransform))
				{
					transform = new TranslateTransform();
					_elementToShow.RenderTransform = transform;
				}
				else
				{
					transform = elementToShow.RenderTransform as TranslateTransform;
				}

				// The incoming element is parked one container size off screen on the Direction
				// side, so it stays out of view until its delayed animation starts. For example,
				// Dock.Right with a width of 800 gives X = 800.
				switch (Direction)
				{
					case Dock.Bottom:
						transform.Y = TransitionsContainer.ActualHeight;
						break;
					case Dock.Left:
						transform.X = -TransitionsContainer.ActualWidth;
						break;
					case Dock.Right:
						transform.X = TransitionsContainer.ActualWidth;
						break;
					case Dock.Top:
						transform.Y = -TransitionsContainer.ActualHeight;
						break;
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
			// Nothing changes when an element replaces itself.
			if (_elementToHide != _elementToShow)
			{
				if (!cancel)
				{
					_elementToHide.Visibility = Visibility.Collapsed;
					_elementToShow.Visibility = Visibility.Visible;
				}
				else
				{
					_elementToShow.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Creates the animations.
		/// </summary>
		/// <param name="hideFrom">The hide from.</param>
		/// <param name="hideTo">The hide to.</param>
		/// <param name="elementToHide">The element to hide.</param>
		/// <param name="elementToShow">The element to show.</param>
		/// <param name="transformProperty">The transform property.</param>
		private void CreateAnimations(
			double hideFrom,
			double hideTo,
			UIElement elementToHide,
			UIElement elementToShow,
			DependencyProperty transformProperty)
		{
			// Hide the old element.
			AddHideAnimation(new DoubleAnimation { From = hideFrom, To = hideTo }, GetAnimatableObject(elementToHide), transformProperty);

			// Show new element after animation.
			_ShowStoryboard.BeginTime = Duration;

			// The new element enters from the side the old one left, starting only after the hide
			// has finished because of BeginTime = Duration.
			AddShowAnimation(new DoubleAnimation { From = hideTo, To = hideFrom }, GetAnimatableObject(elementToShow), transformProperty);
		}

		/// <summary>
		/// Creates the animations.
		/// </summary>
		/// <param name="hideFrom">The hide from.</param>
		/// <param name="hideTo">The hide to.</param>
		/// <param name="elementToHide">The element to hide.</param>
		/// <param name="elementToShow">The element to show.</param>
		/// <param name="transformProperty">The transform property.</param>
		private void CreateOpacityAnimations(
			double hideFrom,
			double hideTo,
			UIElement elementToHide,
			UIElement elementToShow,
			DependencyProperty transformProperty)
		{
			AddHideAnimation(new DoubleAnimation { From = hideFrom, To = hideTo }, GetAnimatableObject(elementToHide), transformProperty);

			// Show new element after animation.
			_ShowStoryboard.BeginTime = Duration;

			AddShowAnimation(new DoubleAnimation { From = hideTo, To = hideFrom }, GetAnimatableObject(elementToShow), transformProperty);
		}

		/// <summary>
		/// Prepares the start animation.
		/// </summary>
		protected override void PrepareStartAnimation()
		{
			// The base preparation runs first. The animations are then built for the pair that
			// InitializeAnimations stored. For example, Dock.Left with a width of 600 moves the
			// old element from 0 to -600, then the new one from -600 to 0.
			base.PrepareStartAnimation();

			switch (Direction)
			{
				case Dock.Bottom:
					CreateAnimations(0, TransitionsContainer.ActualHeight, _elementToHide, _elementToShow, TranslateTransform.YProperty);
					break;
				case Dock.Left:
					CreateAnimations(0, -TransitionsContainer.ActualWidth, _elementToHide, _elementToShow, TranslateTransform.XProperty);
					break;
				case Dock.Right:
					CreateAnimations(0, TransitionsContainer.ActualWidth, _elementToHide, _elementToShow, TranslateTransform.XProperty);
					break;
				case Dock.Top:
					CreateAnimations(0, -TransitionsContainer.ActualHeight, _elementToHide, _elementToShow, TranslateTransform.YProperty);
					break;
			}
		}

		/// <summary>
		/// Returns the dependency object to be animated.
		/// </summary>
		/// <param name="elementToTransform">The element to transform.</param>
		/// <returns>The dependency object to be animated.</returns>
		private DependencyObject GetAnimatableObject(UIElement elementToTransform)
		{
			// An existing TranslateTransform is reused. Any other render transform is replaced.
			var translateTransformAnimated = elementToTransform.RenderTransform as TranslateTransform;

			if (translateTransformAnimated == null)
			{
				translateTransformAnimated = new TranslateTransform();
				elementToTransform.RenderTransform = translateTransformAnimated;
			}

			return translateTransformAnimated;
		}

		#endregion
	}
}
