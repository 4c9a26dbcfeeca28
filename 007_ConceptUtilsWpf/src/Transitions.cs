/*
 * Runs transitions between two WPF elements using two storyboards: one animates the outgoing
 * element, the other the incoming one, both driven against a single container element. Start hands
 * the pair to Initialize, where the subclass prepares the elements in InitializeAnimations. Start
 * then clears earlier animations, lets the subclass add new ones through PrepareStartAnimation or
 * PrepareReverseAnimation, and begins both storyboards as controllable. When the show storyboard
 * completes, Finalize runs, Ended is raised, and the latest request received mid-transition is
 * started from the element just shown. TransitionFade fades opacity from 1 to 0 on the outgoing
 * element and from 0 to 1 on the incoming one.
 */
using System; 
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Media.Animation; 
using System.Windows.Threading; 
using System.Collections.Generic;
using System.Windows.Media.Effects;

namespace Concept.Utils.Wpf
{
    public abstract class BaseTransition
    {
        /// <summary>
        /// Prefix for the names RegisterAnimation gives Freezable targets in the container's name
        /// scope; the object's hash code is appended.
        /// </summary>
        private const string DefaultObjectName = "myObject";

        private const double DefaultTransitionTimeInSeconds = 0.5;

        private const int EndDelta = 25;

        #region Fields

        private TimeSpan _duration;

        /// <summary>
        /// Fraction of Duration already played. SeekStoryboard seeks to it, and RegisterAnimation
        /// shortens new animations by it.
        /// </summary>
        private double _percentage;

        protected Storyboard _HideStoryboard;

        protected Storyboard _ShowStoryboard;

        /// <summary>
        /// Maps each show animation to the object and property it targets, so UpdateShowAnimation
        /// can re-target the same instance later.
        /// </summary>
        protected Dictionary<AnimationTimeline, AnimationParameters> _ShowAnimationDictionary;

        protected Dictionary<AnimationTimeline, AnimationParameters> _HideAnimationDictionary;

        /// <summary>
        /// Set by Cancel and passed to Finalize when the show storyboard completes;
        /// AnimationCompleted resets it.
        /// </summary>
        bool isCanceled = false;

        #endregion

        public BaseTransition(FrameworkElement transitionsContainer)
        {
            _HideStoryboard = new Storyboard();
            _ShowStoryboard = new Storyboard();

            _ShowStoryboard.Completed += ShowAnimationClock_Completed;

            // Runs after both storyboards exist, so the Duration setter's null checks pass and
            // both storyboards take the 0.5 second value.
            Duration = TimeSpan.FromSeconds(DefaultTransitionTimeInSeconds);

            // A new instance counts as completed, so the first Initialize call takes the setup
            // branch instead of queuing.
            IsCompleted = true;
            IsStarted = false;
            TransitionsContainer = transitionsContainer;

            _HideAnimationDictionary = new Dictionary<AnimationTimeline, AnimationParameters>();
            _ShowAnimationDictionary = new Dictionary<AnimationTimeline, AnimationParameters>();

            _names = new List<string>();
        }

        #region Public members

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Storyboard durations are reassigned only when the value actually changes.
                if (_duration != value)
                {
                    _duration = value;

                    if (_HideStoryboard != null)
                        _HideStoryboard.Duration = _duration;

                    if (_ShowStoryboard != null)
                        _ShowStoryboard.Duration = _duration;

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
                if (_percentage != value)
                {
                    Console.WriteLine(value);
                    _percentage = value;

                    // Only positive values seek. Resetting to 0 (as Initialize does) leaves the
                    // storyboards where they are.
                    if (_percentage > 0)
                    {
                        SeekStoryboard(_HideStoryboard, _percentage, TransitionsContainer);
                        SeekStoryboard(_ShowStoryboard, _percentage, TransitionsContainer);
                    }
                }
            }
        }

        public bool IsStarted
        {
            get;
            private set;
        }

        public bool IsCompleted
        {
            get;
            private set;
        }

        public double ActualProgress
        {
            get
            {
                // Progress comes from the show storyboard only, read on the container the
                // storyboards were begun with; it is 0 when no clock exists.
                if (_ShowStoryboard != null)
                {
                    if (_ShowStoryboard.GetCurrentProgress(TransitionsContainer).HasValue)
                        return _ShowStoryboard.GetCurrentProgress(TransitionsContainer).Value;
                }

                return 0;

            }
        }

        public FrameworkElement TransitionsContainer
        {
            get;
            private set;
        }

        public virtual void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {

        }

        /// <summary>
        /// While no transition is pending, this sets up a new one. Otherwise it only records the
        /// element to show next, overwriting any earlier queued element.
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

                // The transition counts as pending only if the subclass reports that it prepared
                // animations. TransitionFade returns false when there is no element to hide, so
                // Start then does nothing.
                IsCompleted = !InitializeAnimations(elementToHide, elementToShow, isBackward);

                UpdateAnimationClocks();
            }
            else
            {
                _elementToShowNext = elementToShow;
                _isBackwardext = isBackward;
            }
        }

        //верстка компонентов перехода
        protected abstract bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward);


        protected virtual void ClearTransitionParameters()
        {
            _ShowAnimationDictionary.Clear();
            _HideAnimationDictionary.Clear();
            ClearAnimations();
        }

        /// <summary>
        /// CreateClock builds fresh clocks from the current children. The seek then restores the
        /// position held in _percentage; it has no effect while that is 0.
        /// </summary>
        protected void UpdateAnimationClocks()
        {
            _HideStoryboard.CreateClock();
            SeekStoryboard(_HideStoryboard, _percentage, TransitionsContainer);

            _ShowStoryboard.CreateClock();
            SeekStoryboard(_ShowStoryboard, _percentage, TransitionsContainer);
        }

        /// <summary>
        /// Dictionary.Add throws if the same animation instance is added twice before
        /// ClearTransitionParameters empties the map.
        /// </summary>
        protected virtual void AddHideAnimation<T>(T hideAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate)
        where T:AnimationTimeline
        {
            RegisterAnimation<T>(hideAnimation, objectToAnimate, propertyToAnimate);

            _HideStoryboard.Children.Add(hideAnimation);

            _HideAnimationDictionary.Add(hideAnimation,new AnimationParameters() { ObjectToAnimate=objectToAnimate, PropertyToAnimate=propertyToAnimate});
        }


        private void RegisterAnimation<T>(T animation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate,bool isReverse=false)
         where T : AnimationTimeline
        {
            // Gives the animation only the unplayed part of Duration. For example, with 0.5 s and
            // Percentage 0.4, 500 − 500 × 0.4 = 300 ms.
            if(Percentage<=1)
                    animation.Duration=TimeSpan.FromMilliseconds(Duration.TotalMilliseconds-Duration.TotalMilliseconds*Percentage);

            // Freezables are targeted by a registered name, and each name is registered once per
            // cycle because RegisterName throws on duplicates. Other objects are targeted directly
            // with an "(Owner.Property)" path.
            if (objectToAnimate is Freezable)
            {
                var name = DefaultObjectName + objectToAnimate.GetHashCode();
                if (!_names.Contains(name))
                {
                    TransitionsContainer.RegisterName(name, objectToAnimate);
                    _names.Add(name);
                }
                Storyboard.SetTargetName(animation, name);
                Storyboard.SetTargetProperty(animation, new PropertyPath(propertyToAnimate));
            }
            else
            {
                Storyboard.SetTarget(animation, objectToAnimate);
                string path = string.Format("({0}.{1})", propertyToAnimate.OwnerType.Name, propertyToAnimate);
                Storyboard.SetTargetProperty(animation, new PropertyPath(path));
            }
        }

        protected virtual void AddShowAnimation<T>(T showAnimation, DependencyObject objectToAnimate, DependencyProperty propertyToAnimate)
                   where T : AnimationTimeline
        {
            RegisterAnimation<T>(showAnimation, objectToAnimate, propertyToAnimate);

            _ShowStoryboard.Children.Add(showAnimation);

            _ShowAnimationDictionary.Add(showAnimation, new AnimationParameters() { ObjectToAnimate = objectToAnimate, PropertyToAnimate = propertyToAnimate });
        }

        /// <summary>
        /// Looks up the target by the animation instance, so the animation must have been added
        /// through AddShowAnimation first; otherwise the lookup throws. It re-adds the animation to
        /// the storyboard after ClearAnimations has emptied its children.
        /// </summary>
        protected void UpdateShowAnimation<T>(T newAnimation, bool isReverse) where T : AnimationTimeline
        {
            RegisterAnimation<T>(newAnimation, _ShowAnimationDictionary[ newAnimation].ObjectToAnimate, _ShowAnimationDictionary[newAnimation].PropertyToAnimate, isReverse);
            _ShowStoryboard.Children.Add(newAnimation);
        }

        protected void UpdateHideAnimation<T>(T newAnimation, bool isReverse) where T : AnimationTimeline
        {
            RegisterAnimation<T>(newAnimation, _HideAnimationDictionary[newAnimation].ObjectToAnimate, _HideAnimationDictionary[newAnimation].PropertyToAnimate, isReverse);
            _HideStoryboard.Children.Add(newAnimation);
        }


        public void Start(UIElement elementToHide, UIElement elementToShow, bool isBackward = false)
        {
            // The running state is captured before Initialize. A call made during a running
            // transition only queues the element, and the completion handler starts it later.
            bool wasRunning = IsStarted;
            Initialize(elementToHide, elementToShow, isBackward);
            if (!wasRunning)
                Start(false);
        }

        public void Start(bool reverse = false)
        {
            // Nothing happens unless Initialize left a transition pending.
            if (!IsCompleted)
            {
                IsStarted = true;

                // Removes the previous animations and name registrations before the subclass adds
                // new ones.
                ClearAnimations();

                if (reverse)
                    PrepareReverseAnimation();
                else
                    PrepareStartAnimation();

                BeginStoryboards();

            }
        }

        protected void BeginStoryboards()
        {
            _beginTime = DateTime.Now;
            // The true argument makes the storyboards controllable, which Pause, Seek and
            // GetCurrentProgress on the container rely on.
            _HideStoryboard.Begin(TransitionsContainer, true);
            _ShowStoryboard.Begin(TransitionsContainer, true);
        }

        /// <summary>
        /// Clearing IsStarted also makes the completion handler ignore the show storyboard
        /// finishing.
        /// </summary>
        public void Stop()
        {
            IsStarted = false;

            ClearAnimations();

            if (_HideStoryboard.GetCurrentProgress(TransitionsContainer).HasValue)
            {
                // Adds this run's progress to what was already played and caps the sum at 1. For
                // example, 0.2 + 0.5 = 0.7 of Duration.
                var per = Math.Min(1, _percentage + _HideStoryboard.GetCurrentProgress(TransitionsContainer).Value);

                ClearTransitionParameters();

                // Rebuilds the transition for the same pair before storing the new percentage and
                // seeking the fresh clocks to it.
                IsCompleted = !InitializeAnimations(_elementToHide, _elementToShow, _isBackward);

                Percentage = per;
                UpdateAnimationClocks();

            }
        }

        public void Cancel()
        {
            // Does not halt the animation; it only changes what Finalize does once the show
            // storyboard completes.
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

        protected virtual void Finalize(bool cancel=false)
        {
        }

        /// <summary>
        /// Lets the subclass settle element states first, then marks the transition idle, resets
        /// the cancel flag and raises Ended.
        /// </summary>
        private void AnimationCompleted(bool cancel=false)
        {
            Finalize(cancel);
            IsCompleted = true;
            IsStarted = false;
            isCanceled = false;
            DoEnded();
        }

        private void ShowAnimationClock_Completed(object sender, EventArgs e)
        {
            // Completion only counts for a running transition, so completions after Stop are
            // ignored.
            if (IsStarted)
            {
                AnimationCompleted(isCanceled);

                if (_elementToShowNext != null)
                {
                    // A queued element equal to the one just shown starts nothing. The queue is
                    // cleared in either case.
                    if(_elementToShowNext!=_elementToShow)
                    {
                        // The element just shown becomes the element to hide. AnimationCompleted
                        // already set IsCompleted, so Initialize takes the setup branch.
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
                Ended(this, EventArgs.Empty);
        }

        /// <summary>
        /// Linear interpolation from 'from' towards 'to'. For example, from 1 to 0 at 0.25 gives 1
        /// − 1 × 0.25 = 0.75.
        /// </summary>
        protected double GetCurrent(double from, double to, double percent)
        {
            return from - (from - to) * percent;
        }

        /// <summary>
        /// Unregisters every name added by RegisterAnimation, so the same hash-based names can be
        /// registered again in the next cycle.
        /// </summary>
        private void ClearAnimations()
        {
            _HideStoryboard.Pause(TransitionsContainer);
            _ShowStoryboard.Pause(TransitionsContainer);
            _HideStoryboard.Children.Clear();
            _ShowStoryboard.Children.Clear();

            foreach (var name in _names)
                TransitionsContainer.UnregisterName(name);

            _names.Clear();
        }

        private void SeekStoryboard(Storyboard storyboard, double percentage, FrameworkElement element)
        {
            // Begins the storyboard, seeks to the fraction of Duration and pauses it there. For
            // example, 0.5 s at 0.4 freezes it at 0.2 s.
            if ((storyboard != null) && percentage > 0)
            {
                storyboard.Begin(element, true);
                storyboard.Seek(element, TimeSpan.FromSeconds(Duration.TotalSeconds * percentage), TimeSeekOrigin.BeginTime);
                storyboard.Pause(element);
            }

        }

        DateTime _beginTime;
        UIElement _elementToHide;
        UIElement _elementToShow;
        /// <summary>
        /// Element requested while a transition was pending; the completion handler consumes it.
        /// </summary>
        UIElement _elementToShowNext;

        bool _isBackwardext;
        bool _isBackward;


        protected int ShowAnimationCount
        {
            get
            {
                if (_ShowAnimationDictionary != null)
                    return _ShowAnimationDictionary.Count;
                else
                    return 0;
            }
        }

        List<string> _names;
        #endregion
    }

    public class TransitionFade : BaseTransition
    {
        public TransitionFade(FrameworkElement transitionsContainer)
            : base(transitionsContainer) { }

        UIElement _elementToShow;
        UIElement _elementToHide;
        /// <summary>
        /// All item containers start hidden; InitializeAnimations makes the incoming one visible.
        /// </summary>
        public override void InitializeItemsPresenters(IEnumerable<UIElement> itemsContainers)
        {
            foreach (var item in itemsContainers)
                item.Visibility = System.Windows.Visibility.Hidden;
        }
        protected override bool InitializeAnimations(UIElement elementToHide, UIElement elementToShow, bool isBackward)
        {
            if (elementToShow != null)
                elementToShow.Visibility = System.Windows.Visibility.Visible;

            // A transition is needed only when there is an outgoing element. Without one, the
            // incoming element simply appears.
            if (elementToHide != null)
            {
                _elementToShow = elementToShow;
                _elementToHide = elementToHide;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// When a transition finishes normally, the outgoing element is hidden. When it was
        /// cancelled, the incoming element is hidden instead, leaving the old one visible.
        /// </summary>
        protected override void Finalize(bool cancel = false)
        {
            if (_elementToHide != _elementToShow)
            {
                if (!cancel)
                    _elementToHide.Visibility = System.Windows.Visibility.Hidden;
                else
                    _elementToShow.Visibility = System.Windows.Visibility.Hidden;
            }
            
        }

        /// <summary>
        /// The show animation runs over the same property in the opposite direction to the hide
        /// animation.
        /// </summary>
        private void CreateAnimations(double hideFrom, double hideTo,UIElement elementToHide,UIElement elementToShow,DependencyProperty transformProperty)
        {
            AddHideAnimation<DoubleAnimation>(new DoubleAnimation()
            {
                From = hideFrom,
                To = hideTo,
            },
              elementToHide,
              transformProperty);

            AddShowAnimation<DoubleAnimation>(new DoubleAnimation()
            {
                From = hideTo,
                To = hideFrom,
            },
                elementToShow, transformProperty);
        }

        protected override void PrepareStartAnimation()
        {
            base.PrepareStartAnimation();

            // Opacity goes from 1 to 0 on the outgoing element and from 0 to 1 on the incoming
            // one.
            CreateAnimations(1, 0, _elementToHide, _elementToShow, UIElement.OpacityProperty);
        }
    }
}
