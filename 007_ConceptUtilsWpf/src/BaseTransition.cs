/*
 * Runs a page transition as two WPF storyboards, one hiding the outgoing element and one showing
 * the incoming one, both begun on the container and sharing one duration. A subclass reports
 * through InitializeAnimations whether a transition is needed, then fills the storyboards from
 * PrepareStartAnimation or PrepareReverseAnimation through AddHideAnimation and AddShowAnimation.
 * Percentage seeks both storyboards to a fraction of the duration, and animations added later are
 * shortened to the remaining time. When the show storyboard completes, Finalize and the Ended
 * event run, and a request queued during the run starts the next transition from the element just
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Subclasses must implement InitializeAnimations and usually override PrepareStartAnimation,
    /// PrepareReverseAnimation and Finalize.
    /// </summary>
    public abstract class BaseTransition
    {
        /// <summary>
        /// Prefix for the names under which Freezable targets are registered in the container,
        /// followed by the object's hash code.
        /// </summary>
        private const string DefaultObjectName = "myObject";

        private const double DefaultTransitionTimeInSeconds = 0.5;
        private const int EndDelta = 25;
        private TimeSpan _duration;
        private double _percentage;
        private bool isCanceled;
        protected Storyboard _HideStoryboard;
        protected Storyboard _ShowStoryboard;
        protected Dictionary<AnimationTimeline, AnimationParameters> _ShowAnimationDictionary;
        protected Dictionary<AnimationTimeline, AnimationParameters> _HideAnimationDictionary;
        private UIElement _elementToHide;
        private UIElement _elementToShow;
        /// <summary>
        /// A target requested while a transition is still running is held here with its direction,
        /// and is started once the current transition completes.
        /// </summary>
        private UIElement _elementToShowNext;
        private bool _isBackwardext;
        private bool _isBackward;
        DateTime _beginTime;
        /// <summary>
        /// Names registered in the container's namescope, kept so that ClearAnimations can
        /// unregister them and no name is registered twice.
        /// </summary>
        private List<string> _names;

        /// <summary>
        /// Returns true when there is something to animate; a false result leaves IsCompleted true,
        /// so Start does nothing.
        /// </summary>
        protected abstract bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward);

        public BaseTransition(FrameworkElement transitionsContainer)
        {
            _HideStoryboard = new Storyboard();
            _ShowStoryboard = new Storyboard();
            // Only the show storyboard's completion is handled, so the show animations decide when
            // the whole transition ends.
            _ShowStoryboard.Completed += new EventHandler(ShowAnimationClock_Completed);

            Duration = TimeSpan.FromSeconds(DefaultTransitionTimeInSeconds);

            // Starting as completed lets the first Initialize call take effect instead of being
            // queued.
            IsCompleted = true;
            IsStarted = false;
            TransitionsContainer = transitionsContainer;

            _HideAnimationDictionary = new Dictionary<AnimationTimeline, AnimationParameters>();
            _ShowAnimationDictionary = new Dictionary<AnimationTimeline, AnimationParameters>();
            _names = new List<string>();
        }

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Both storyboards always get the same duration, which SeekStoryboard and
                // RegisterAnimation read back to turn fractions into times.
                if (_duration != value)
                {
                    _duration = value;
                    if (_HideStoryboard != null)
                    {
                        _HideStoryboard.Duration = _duration;
                    }
                    if (_ShowStoryboard != null)
                    {
                        _ShowStoryboard.Duration = _duration;
                    }
                }
            }
        }

        public double Percentage
        {
            get
            {
                return _percentage;
            }
            set
            {
                // A value above zero seeks and pauses both storyboards at that fraction; zero only
                // stores the value.
                if (_percentage != value)
                {
                    Console.WriteLine(value);
                    _percentage = value;
                    if (_percentage > 0)
                    {
                        SeekStoryboard(_HideStoryboard, _percentage, TransitionsContainer);
                        SeekStoryboard(_ShowStoryboard, _percentage, TransitionsContainer);
                    }
                }
            }
        }

        public bool IsStarted { get; private set; }
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Fraction of the show storyboard reached on the container, or 0 when that storyboard has
        /// no clock there.
        /// </summary>
        public double ActualProgress
        {
            get
            {
                if (_ShowStoryboard != null)
                {
                    if (_ShowStoryboard.GetCurrentProgress(TransitionsContainer).HasValue)
                    {
                        return _ShowStoryboard.GetCurrentProgress(TransitionsContainer).Value;
                    }
                }
                return 0;
            }
        }

        public FrameworkElement TransitionsContainer { get; private set; }

        public virtual void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {
        }


        /// <summary>
        /// While a transition runs, the new target only replaces any earlier queued one; otherwise
        /// state is reset to 0 percent and the subclass is asked to set up.
        /// </summary>
        public virtual void Initialize(UIElement elementToHide, UIElement elementToShow, bool isBackward)
        {
            if (IsCompleted)
            {
                Percentage = 0;
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;
                _isBackward = isBackward;
                ClearTransitionParameters();
                IsCompleted = !InitializeAnimations(elementToHide, elementToShow, isBackward);
                UpdateAnimationClocks();
            }
            else
            {
                _elementToShowNext = elementToShow;
                _isBackwardext = isBackward;
            }
        }

        protected virtual void ClearTransitionParameters()
        {
            _ShowAnimationDictionary.Clear();
            _HideAnimationDictionary.Clear();
            ClearAnimations();
        }

        /// <summary>
        /// Seeking does nothing at 0 percent, so a fresh transition stays at its start until Start
        /// begins it.
        /// </summary>
        protected void UpdateAnimationClocks()
        {
            _HideStoryboard.CreateClock();
            SeekStoryboard(_HideStoryboard, _percentage, TransitionsContainer);
            _ShowStoryboard.CreateClock();
            SeekStoryboard(_ShowStoryboard, _percentage, TransitionsContainer);
        }

        protected virtual void AddHideAnimation<T>(T hideAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate) where T : AnimationTimeline
        {
            RegisterAnimation(hideAnimation, objectToAnimate, propertyToAnimate);
            _HideStoryboard.Children.Add(hideAnimation);
            _HideAnimationDictionary.Add(hideAnimation, new AnimationParameters { ObjectToAnimate = objectToAnimate, PropertyToAnimate = propertyToAnimate });
        }

        /// <summary>
        /// Each animation lasts only the time still left: with a 0.5 s duration and Percentage 0.4
        /// it gets 500 − 200 = 300 ms.
        /// </summary>
        private void RegisterAnimation<T>(T animation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate, bool isReverse = false) where T : AnimationTimeline
        {
            if (Percentage <= 1)
            {
                animation.Duration = TimeSpan.FromMilliseconds(Duration.TotalMilliseconds - Duration.TotalMilliseconds * Percentage);
            }
            // Freezable targets are reached by a name registered in the container, and each
            // distinct object is registered once.
            if (objectToAnimate is Freezable)
            {
                string objectName = DefaultObjectName + objectToAnimate.GetHashCode();
                if (!_names.Contains(objectName))
                {
                    TransitionsContainer.RegisterName(objectName, objectToAnimate);
                    _names.Add(objectName);
                }

                Storyboard.SetTargetName(animation, objectName);
                Storyboard.SetTargetProperty(animation, new PropertyPath(propertyToAnimate));
            }
            else
            {
                Storyboard.SetTarget(animation, objectToAnimate);
                // Other targets are set directly with a path such as "(UIElement.Opacity)", built
                // from the owner type and the property.
                String animatedPropertyString = String.Format("({0}.{1})", propertyToAnimate.OwnerType.Name, propertyToAnimate);
                Storyboard.SetTargetProperty(animation, new PropertyPath(animatedPropertyString));
            }
        }

        protected virtual void AddShowAnimation<T>(T showAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate) where T : AnimationTimeline
        {
            RegisterAnimation(showAnimation, objectToAnimate, propertyToAnimate);
            _ShowStoryboard.Children.Add(showAnimation);
            _ShowAnimationDictionary.Add(showAnimation, new AnimationParameters { ObjectToAnimate = objectToAnimate, PropertyToAnimate = propertyToAnimate });
        }

        /// <summary>
        /// The animation must already be a key of the show dictionary, added by AddShowAnimation;
        /// its recorded target and property are reused, and it gets a new duration from the current
        /// Percentage.
        /// </summary>
        protected void UpdateShowAnimation<T>(T newAnimation, bool isReverse) where T : AnimationTimeline
        {
            RegisterAnimation(newAnimation,
                _ShowAnimationDictionary[newAnimation].ObjectToAnimate,
                _ShowAnimationDictionary[newAnimation].PropertyToAnimate,
                 isReverse);
            _ShowStoryboard.Children.Add(newAnimation);
        }

        /// <summary>
        /// The animation must already be a key of the hide dictionary, added by AddHideAnimation;
        /// its target and property are looked up there.
        /// </summary>
        protected void UpdateHideAnimation<T>(T newAnimation, bool isReverse) where T : AnimationTimeline
        {
            RegisterAnimation(newAnimation,
                _HideAnimationDictionary[newAnimation].ObjectToAnimate,
                _HideAnimationDictionary[newAnimation].PropertyToAnimate,
                 isReverse);
            _HideStoryboard.Children.Add(newAnimation);
        }

        public void Start(UIElement elementToHide, UIElement elementToShow, bool isBackward = false)
        {
            // The running state is read before Initialize, because a call made during a transition
            // only queues the target and must not restart the storyboards.
            bool wasRunning = IsStarted;
            Initialize(elementToHide, elementToShow, isBackward);
            if (!wasRunning)
                Start();
        }

        /// <summary>
        /// Does nothing unless Initialize left the transition incomplete; earlier children and
        /// names are cleared before the subclass adds fresh animations.
        /// </summary>
        public void Start(bool reverse = false)
        {
            if (!IsCompleted)
            {
                IsStarted = true;
                ClearAnimations();
                if (reverse)
                {
                    PrepareReverseAnimation();
                }
                else
                {
                    PrepareStartAnimation();
                }
                BeginStoryboards();
            }
        }

        protected void BeginStoryboards()
        {
            _beginTime = DateTime.Now;
            // Storyboards are begun as controllable so that Pause and Seek can act on them later.
            _HideStoryboard.Begin(TransitionsContainer, true);
            _ShowStoryboard.Begin(TransitionsContainer, true);
        }

        public void Stop()
        {
            IsStarted = false;
            ClearAnimations();
            // The hide storyboard's progress is added to the stored fraction and capped at 1: 0.2
            // plus 0.5 gives 0.7. The animations are then rebuilt and both storyboards seek to
            // that point.
            if (_HideStoryboard.GetCurrentProgress(TransitionsContainer).HasValue)
            {
                var percent = Math.Min(1, _percentage + _HideStoryboard.GetCurrentProgress(TransitionsContainer).Value);
                ClearTransitionParameters();
                IsCompleted = !InitializeAnimations(_elementToHide, _elementToShow, _isBackward);
                Percentage = percent;
                UpdateAnimationClocks();
            }
        }

        /// <summary>
        /// Only sets a flag; it is passed to Finalize when the show storyboard completes.
        /// </summary>
        public void Cancel()
        {
            isCanceled = true;
        }

        protected virtual void PrepareStartAnimation()
        {
        }

        protected virtual void PrepareReverseAnimation()
        {
        }

        private void ControlAnimationClocksInitialization()
        {
            _HideStoryboard.Children.Clear();
            _ShowStoryboard.Children.Clear();
        }

        protected virtual void Finalize(bool cancel = false)
        {
        }

        /// <summary>
        /// Resets the flags before raising Ended, so that handlers see a finished transition and
        /// may start another.
        /// </summary>
        private void AnimationCompleted(bool cancel = false)
        {
            Finalize(cancel);
            IsCompleted = true;
            IsStarted = false;
            isCanceled = false;
            DoEnded();
        }

        private void ShowAnimationClock_Completed(object sender, EventArgs e)
        {
            if (IsStarted)
            {
                AnimationCompleted(isCanceled);

                // A queued target equal to the element just shown is dropped; any other starts a
                // forward transition from that element.
                if (_elementToShowNext != null)
                {
                    if (_elementToShowNext != _elementToShow)
                    {
                        Initialize(_elementToShow, _elementToShowNext, _isBackwardext);
                        Start(false);
                    }
                    _elementToShowNext = null;
                }
            }
        }

        public event EventHandler Ended;

        protected void DoEnded()
        {
            if (Ended != null)
            {
                Ended(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Linear interpolation from from toward to: from 1 to 0 at 0.25 gives 1 − 1 × 0.25 = 0.75.
        /// </summary>
        protected double GetCurrent(double from, double to, double percent)
        {
            return from - (from - to) * percent;
        }

        /// <summary>
        /// Pausing before removing children keeps the storyboards still, and unregistering the
        /// names lets the same objects be registered again.
        /// </summary>
        private void ClearAnimations()
        {
            _HideStoryboard.Pause(TransitionsContainer);
            _ShowStoryboard.Pause(TransitionsContainer);

            _HideStoryboard.Children.Clear();
            _ShowStoryboard.Children.Clear();

            foreach (var name in _names)
            {
                TransitionsContainer.UnregisterName(name);
            }
            _names.Clear();
        }

        private void SeekStoryboard(Storyboard storyboard, double percentage, FrameworkElement element)
        {
            if (storyboard != null)
            {
                if (percentage > 0)
                {
                    // Begins, jumps to the fraction of the duration and pauses: with 0.5 s and 0.4
                    // it halts at 0.2 s.
                    storyboard.Begin(element, true);
                    storyboard.Seek(element, TimeSpan.FromSeconds(Duration.TotalSeconds * percentage), TimeSeekOrigin.BeginTime);
                    storyboard.Pause(element);
                }
            }
        }

        /// <summary>
        /// Number of show animations added since the last ClearTransitionParameters, or 0 when the
        /// dictionary is null.
        /// </summary>
        protected int ShowAnimationCount
        {
            get
            {
                if (_ShowAnimationDictionary != null)
                {
                    return _ShowAnimationDictionary.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
