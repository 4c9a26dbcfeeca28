/*
 * Shows one item of a Selector at a time and animates each change of selection through a
 * BaseTransition, either built from the Transition enum value or supplied as CustomTransition.
 * Selection changes made by code, by a one-point mouse drag or by a multi-touch swipe all reach
 * InitializeTransitionToItem, which hands the old and new generated containers to the transition
 * before Start is called. During a drag the transition's Percentage follows the pointer, and on
 * release ManageTouchEnd either sets the new selection or calls Start(true). Drag state such as
 * _nextTouchDisplayedItem, _isEndTouchTransitionStarted and the percentage fields lasts across
 * these calls and is reset in Transition_Ended. Selection changes are animated only after
 * InitializeItems has run on generated containers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public class MultiContentDisplayer : Selector
    {
		#region Contructors
		
		static MultiContentDisplayer()
		{
			// Makes WPF look up a default style keyed by this type rather than by the Selector
			// base type.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiContentDisplayer), new FrameworkPropertyMetadata(typeof(MultiContentDisplayer)));
		}
		
		public MultiContentDisplayer()
		{
			// Both helpers are created before anything else because the touch property callbacks
			// write to them without a null check.
			_mouseTouchHelper = new MouseTouchHelper(this);
			_multiTouchHelper = new MultiTouchHelper(this);
			// Container generation is asynchronous, so InitializeItems is driven from this event
			// instead of being called from the constructor.
			ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
			// Hiding, showing, disabling or enabling the control re-runs
			// SelectFirstEnableAndVisibleItem, so the selection moves off an item that can no
			// longer be shown.
			IsVisibleChanged += MultiContentDisplayer_IsVisibleChanged;
			IsEnabledChanged += MultiContentDisplayer_IsEnabledChanged;
		}
		
		#endregion
		
        #region Properties and Events

        #region Transition Properties and Events

        #region Classic Transition Property

        /// <summary>
        /// In seconds; converted with TimeSpan.FromSeconds wherever a transition's Duration is set.
        /// </summary>
        internal const double DefaultTransitionDuration = 0.3;
        /// <summary>
        /// Default for TouchTransitionPointsNumber; being above 1, it routes gestures to the
        /// multi-touch helper rather than the mouse helper.
        /// </summary>
        internal const uint DefaultTouchTransitionPointsNumber = 2;
        /// <summary>
        /// Default minimal move, in the helpers' units, before a drag counts as a transition
        /// gesture.
        /// </summary>
        internal const uint DefaultTouchDeltaToStartTransition = 20;
        internal const ClassicTransitionTypes DefaultClassicTransition = ClassicTransitionTypes.SlideLeftRight;

        /// <summary>
        /// Transition dependency property
        /// </summary>
        public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(ClassicTransitionTypes), typeof(MultiContentDisplayer), new PropertyMetadata(DefaultClassicTransition, (sender, e) => (sender as MultiContentDisplayer).OnTransitionPropertyChanged(e)));

        /// <summary>
        /// Transition property 
        /// </summary>
        public ClassicTransitionTypes Transition
        {
            get
            {
                return (ClassicTransitionTypes)GetValue(TransitionProperty);
            }
            set
            {
                SetValue(TransitionProperty, value);
            }
        }

        /// <summary>
        /// Executed when Transition dependency property changed
        /// </summary>
        private void OnTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Has no effect while CustomTransition is set, because SetClassicTransition only acts
            // when CustomTransition is null.
            SetClassicTransition();
        }

        #endregion

        #region Custom Transition Property

        /// <summary>
        /// CustomTransition dependency property
        /// </summary>
        public static readonly DependencyProperty CustomTransitionProperty = DependencyProperty.Register("CustomTransition", typeof(BaseTransition), typeof(MultiContentDisplayer), new UIPropertyMetadata((sender, e) => (sender as MultiContentDisplayer).OnCustomTransitionPropertyChanged(e)));

        /// <summary>
        /// CustomTransition property
        /// </summary>
        public BaseTransition CustomTransition
        {
            get
            {
                return (BaseTransition)GetValue(CustomTransitionProperty);
            }
            set
            {
                SetValue(CustomTransitionProperty, value);
            }
        }

        /// <summary>
        /// Executed when CustomTransition dependency property changed
        /// </summary>
        private void OnCustomTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old custom transition loses its Ended handler; setting null here leaves
            // _transition null, so items are then switched by visibility alone in
            // InitializeTransitionToItem.
            ConfigureNewTransition(e.OldValue as BaseTransition, e.NewValue as BaseTransition);
        }
        #endregion

        #region TransitionDuration Property

        /// <summary>
        /// TransitionDuration dependency property
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(double), typeof(MultiContentDisplayer), new UIPropertyMetadata(DefaultTransitionDuration, (sender, e) => (sender as MultiContentDisplayer).TransitionDurationPropertyChanged(e)));

        /// <summary>
        /// Duration of transition between two items (in second)
        /// </summary>
        public double TransitionDuration
        {
            get
            {
                return (double)GetValue(TransitionDurationProperty);
            }
            set
            {
                SetValue(TransitionDurationProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Static, so a subscriber receives begin and end notifications from every
        /// MultiContentDisplayer instance, with the instance passed as sender.
        /// </summary>
        public static event EventHandler TransitionBegin;
        public static event EventHandler TransitionEnd;

        /// <summary>
        /// Executed when a transition is started (when process setting a transition)
        /// </summary>
        private void DoTransitionBegin()
        {
            if(TransitionBegin != null)
            {
                TransitionBegin.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Executed when a transition is ended
        /// </summary>
        private void DoTransitionEnd()
        {
            if (TransitionEnd != null)
            {
                TransitionEnd.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Executed when TransitionDuration dependency property changed
        /// </summary>
        /// <param name="e"></param>
        private void TransitionDurationPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_transition != null)
            {
                // Only the current transition is updated here; a transition created later takes
                // the duration in ConfigureNewTransition.
                _transition.Duration = TimeSpan.FromSeconds(TransitionDuration);
            }
        }

        /// <summary>
        /// Null until OnApplyTemplate or a transition property callback assigns it; the touch
        /// checks use "is ITouchTransition", which is false for null.
        /// </summary>
        private BaseTransition _transition = null;

        /// <summary>
        /// Search the transition to use depending of the transition property value
        /// </summary>
        private void SetClassicTransition()
        {
            // A custom transition always takes precedence, so the enum value is ignored while one
            // is set.
            if (CustomTransition == null)
            {
                BaseTransition newTransition = null;
                if (Transition == ClassicTransitionTypes.SlideUpDown)
                {
                    newTransition = new TransitionSlide(this) { Orientation = Orientation.Vertical };
                }
                else if (Transition == ClassicTransitionTypes.SlideLeftRight)
                {
                    newTransition = new TransitionSlide(this) { Orientation = Orientation.Horizontal };
                }
                else if (Transition == ClassicTransitionTypes.Fade)
                {
                    newTransition = new TransitionFade(this);
                }
                else if (Transition == ClassicTransitionTypes.RotationSlideLeftRight)
                {
                    newTransition = new TransitionRotationSlide(this) { Orientation = Orientation.Horizontal };
                }
                else if (Transition == ClassicTransitionTypes.RotationSlideUpDown)
                {
                    newTransition = new TransitionRotationSlide(this) { Orientation = Orientation.Vertical };
                }
                else if (Transition == ClassicTransitionTypes.SwitchOnBottom)
                {
                    newTransition = new TransitionSwitch(this) { Direction = Dock.Bottom };
                }
                else if (Transition == ClassicTransitionTypes.SwitchOnTop)
                {
                    newTransition = new TransitionSwitch(this) { Direction = Dock.Top };
                }
                else if (Transition == ClassicTransitionTypes.SwitchOnLeft)
                {
                    newTransition = new TransitionSwitch(this) { Direction = Dock.Left };
                }
                else if (Transition == ClassicTransitionTypes.SwitchOnRight)
                {
                    newTransition = new TransitionSwitch(this) { Direction = Dock.Right };
                }
                // Any enum value not matched above leaves newTransition null, which clears
                // _transition in ConfigureNewTransition.
                ConfigureNewTransition(_transition, newTransition);
            }
        }

        /// <summary>
        /// Change the old transition by the new one
        /// </summary>
        /// <param name="oldTransition"></param>
        /// <param name="newTransition"></param>
        private void ConfigureNewTransition(BaseTransition oldTransition, BaseTransition newTransition)
        {
            if (oldTransition != null)
            {
                // Detaching first keeps a replaced transition from still resetting this control's
                // drag state when it ends.
                oldTransition.Ended -= Transition_Ended;
            }
            if (newTransition != null)
            {
                // TransitionDuration uses DefaultTransitionDuration from its metadata unless it
                // is set.
                newTransition.Duration = TimeSpan.FromSeconds(TransitionDuration);

                // Adapt mouse and touch helper
                newTransition.Ended += Transition_Ended;
                // Both helpers are adapted because either one may drive the drag, depending on
                // TouchTransitionPointsNumber.
                AdaptTouchHelperToTransition(_mouseTouchHelper, newTransition);
                AdaptTouchHelperToTransition(_multiTouchHelper, newTransition);
            }
            // Assigned even when null, so a null new transition also removes the previous one.
            _transition = newTransition;
        }

        /// <summary>
        /// Changes parameters of the touch helper according to the transition
        /// </summary>
        /// <param name="touchHelper"></param>
        /// <param name="newTransition"></param>
        private void AdaptTouchHelperToTransition(BaseTouchHelper touchHelper, BaseTransition newTransition)
        {
            // A transition that is not an ITouchTransition leaves the helpers' detection setting
            // as it was.
            if (touchHelper != null && newTransition is ITouchTransition)
            {
                switch (((ITouchTransition)newTransition).TouchResponsiveDirection)
                {
                    case TouchResponsiveDirection.Horizontal:
                        touchHelper.TouchMovesDetection = TouchMovesDetections.Horizontal;
                        break;
                    case TouchResponsiveDirection.Vertical:
                        touchHelper.TouchMovesDetection = TouchMovesDetections.Vertical;
                        break;
                    case TouchResponsiveDirection.Both:
                        touchHelper.TouchMovesDetection = TouchMovesDetections.Both;
                        break;
                }
            }
        }

        #region IsTouchTransitionEnabled Property

        /// <summary>
        /// IsTouchTransitionEnabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsTouchTransitionEnabledProperty = DependencyProperty.Register("IsTouchTransitionEnabled", typeof(bool), typeof(MultiContentDisplayer));

        /// <summary>
        /// Define if transition is enabled by touch
        /// </summary>
        public bool IsTouchTransitionEnabled
        {
            get
            {
                return (bool)GetValue(IsTouchTransitionEnabledProperty);
            }
            set
            {
                SetValue(IsTouchTransitionEnabledProperty, value);
            }
        }
        #endregion

        #region TouchDelta Property

        /// <summary>
        /// TouchDeltaToStartTransition dependency property
        /// </summary>
        public static readonly DependencyProperty TouchDeltaToStartTransitionProperty = DependencyProperty.Register("TouchDeltaToStartTransition", typeof(uint), typeof(MultiContentDisplayer), new UIPropertyMetadata((uint)DefaultTouchDeltaToStartTransition, (sender, e) => (sender as MultiContentDisplayer).TouchDeltaToStartTransitionPropertyChanged(e)));

        /// <summary>
        /// Minimal delta to start transition on touch
        /// </summary>
        public uint TouchDeltaToStartTransition
        {
            get
            {
                return (uint)GetValue(TouchDeltaToStartTransitionProperty);
            }
            set
            {
                SetValue(TouchDeltaToStartTransitionProperty, value);
            }
        }

        /// <summary>
        /// Executed when TouchDeltaToStartTransition dependency property changed
        /// </summary>
        private void TouchDeltaToStartTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The callback only fires on a change, so the default of 20 is never pushed into the
            // helpers by this code.
            _mouseTouchHelper.MinimalTouchMove = TouchDeltaToStartTransition;
            _multiTouchHelper.MinimalTouchMove = TouchDeltaToStartTransition;
        }
        #endregion

        #region TouchTransitionPointsNumber

        /// <summary>
        /// TouchTransitionPointsNumber dependency property
        /// </summary>
        public static readonly DependencyProperty TouchTransitionPointsNumberProperty = DependencyProperty.Register("TouchTransitionPointsNumber", typeof(uint), typeof(MultiContentDisplayer), new UIPropertyMetadata(DefaultTouchTransitionPointsNumber, (sender, e) => (sender as MultiContentDisplayer).TouchTransitionPointsNumberPropertyChanged(e)));

        /// <summary>
        /// Minimal touch points number to start transition
        /// </summary>
        public uint TouchTransitionPointsNumber
        {
            get
            {
                return (uint)GetValue(TouchTransitionPointsNumberProperty);
            }
            set
            {
                SetValue(TouchTransitionPointsNumberProperty, value);
            }
        }

        /// <summary>
        /// Executed when TouchTransitionPointsNumber dependency property changed
        /// </summary>
        /// <param name="e"></param>
        private void TouchTransitionPointsNumberPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Maximal number of point is the simultanous touch capacity
            if (TouchTransitionPointsNumber > ConceptUtilsWpfUtils.MaximumSimultaneousTouch)
            {
                // Clamps to the device's simultaneous touch capacity, falling back to 1 when that
                // capacity is 0 or less; e.g. with a capacity of 2, setting 5 stores 2, re-enters
                // this callback once with 2, and both runs then set MinimalTouchPoints to 2.
                TouchTransitionPointsNumber = (uint)(ConceptUtilsWpfUtils.MaximumSimultaneousTouch > 0 ? ConceptUtilsWpfUtils.MaximumSimultaneousTouch : 1);
            }

            // Only the multi-touch helper needs a point count; the mouse path always works with a
            // single point.
            _multiTouchHelper.MinimalTouchPoints = TouchTransitionPointsNumber;
        }
        #endregion
		
		#endregion

        #endregion

        #region Members

        /// <summary>
        /// Item a drag is moving towards, chosen by GetNextAvailableItem; null when no drag target
        /// is prepared or none is usable.
        /// </summary>
        private object _nextTouchDisplayedItem = null;
        /// <summary>
        /// True from the moment a release hands the drag to an ending animation until
        /// Transition_Ended, blocking further drag moves and stopping TransitionToSelectedItem from
        /// re-initializing the prepared pair.
        /// </summary>
        private bool _isEndTouchTransitionStarted = false;
        /// <summary>
        /// Progress the running transition had reached when a new press interrupted it; 0 means the
        /// next drag starts fresh.
        /// </summary>
        private double _oldPercentage = 0;
        /// <summary>
        /// Percentage at the last mouse release, used as the base when a following press interrupts
        /// the animation.
        /// </summary>
        private double _oldPercentageAfterTouch = 0;
        /// <summary>
        /// Direction of the last prepared transition: true when the new item's index is lower than
        /// the old one's.
        /// </summary>
        private bool _isLastBackward = false;
        private MouseTouchHelper _mouseTouchHelper = null;
        private MultiTouchHelper _multiTouchHelper = null;
        /// <summary>
        /// While true, OnSelectionChanged skips its transition, so selection set internally does
        /// not start a second one.
        /// </summary>
        private bool _internalChange = false;
		/// <summary>
		/// OnSelectionChanged ignores changes until containers exist and have been handed to the
		/// transition.
		/// </summary>
		private bool _itemsInitialized = false;
		public const string PresenterName = "PART_ItemsPresenter";

        #endregion

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Every new press starts a gesture that may drive the transition again.
            _isEndTouchTransitionStarted = false;

            // Stop transition if it has already begin
            if (_transition is ITouchTransition && _transition.IsStarted)
            {
                _oldPercentage = _transition.ActualProgress;
                _transition.Stop();
                // Resumes from the combined progress; e.g. released at 0.4 and the animation then
                // ran to 0.5 of the remainder gives 0.4 + 0.5 * 0.6 = 0.7.
                _transition.Percentage = _oldPercentageAfterTouch + _oldPercentage * (1 - _oldPercentageAfterTouch);
            }

            // Evaluated after the stop above, since IsMouseTouchEnable requires the transition not
            // to be started.
            if (IsMouseTouchEnable)
            {
                _mouseTouchHelper.InitializeMouseTouch(e);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (IsMouseTouchEnable && e.LeftButton == MouseButtonState.Pressed)
            {
                // Captured before MoveMousePoint changes it, so ManageTouchMove can tell whether
                // this is the first accepted move of the gesture.
                TouchMoveStates previousTouchMoveState = _mouseTouchHelper.TouchMoveState;
                if (_mouseTouchHelper.MoveMousePoint(e))
                {
                    ManageTouchMove(previousTouchMoveState, _mouseTouchHelper.TouchMoveVector);
                    // Marked handled only when the helper accepted the move, so small moves below
                    // the threshold still reach child content.
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (IsMouseTouchEnable)
            {
                // Safe to read because IsMouseTouchEnable has just confirmed _transition is an
                // ITouchTransition.
                _oldPercentageAfterTouch = _transition.Percentage;

                if (IsMouseTouchEnable &&
                    _mouseTouchHelper.RemoveMouseTouch())
                {
                    // The helper reports a completed drag, so the release decides between
                    // committing and cancelling the move.
                    ManageTouchEnd(_mouseTouchHelper.TouchMoveVector);
                    e.Handled = true;
                }
                else
                {
                    // Without a drag, Start(false) is called, as TransitionToSelectedItem does for
                    // a selection made by code.
                    _transition.Start(false);
                }

                // Clears the interruption progress so the next drag in ManageTouchTransition uses
                // the fresh-drag formula.
                _oldPercentage = 0;
            }
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);

            if (IsMultiTouchEnable)
            {
                // Each finger is registered; the helper decides when enough points are down to
                // count as a gesture.
                _multiTouchHelper.AddTouchPoint(e);
            }
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);

            if (IsMultiTouchEnable)
            {
                TouchMoveStates previousTouchMoveState = _multiTouchHelper.TouchMoveState;
                if (_multiTouchHelper.MoveTouchPoint(e))
                {
                    ManageTouchMove(previousTouchMoveState, _multiTouchHelper.TouchMoveVector);
                    e.Handled = true;
                }
            }
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);

            // Touch points are removed on leave rather than on touch-up; the drag ends once the
            // helper reports the gesture finished.
            if (IsMultiTouchEnable && _multiTouchHelper.RemoveTouchPoint(e))
            {
                ManageTouchEnd(_multiTouchHelper.TouchMoveVector);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Test to know if touch navigation is possible by the mouse
        /// </summary>
        private bool IsMouseTouchEnable
        {
            get
            {
                // E.g. with TouchTransitionPointsNumber 1 the mouse drives the drag; with 2 only
                // the multi-touch path does, unless MouseTouchHelper.ForceMouseTouch is set; a
                // running or non-touch transition disables both.
                return IsTouchTransitionEnabled && (MouseTouchHelper.ForceMouseTouch || TouchTransitionPointsNumber == 1) && _transition is ITouchTransition && !_transition.IsStarted;
            }
        }

        /// <summary>
        /// Test to know if multitouch navigation is possible
        /// </summary>
        private bool IsMultiTouchEnable
        {
            get
            {
                // Mutually exclusive with the mouse path unless ForceMouseTouch is set, since this
                // needs more than one point.
                return IsTouchTransitionEnabled && TouchTransitionPointsNumber > 1 && _transition is ITouchTransition && !_transition.IsStarted;
            }
        }

        private void ManageTouchMove(TouchMoveStates previousTouchMoveState, Vector touchVector)
        {
            // Once a release has started the ending animation, further moves are ignored until
            // Transition_Ended.
            if (!_isEndTouchTransitionStarted)
            {
                if (previousTouchMoveState == TouchMoveStates.DetectingMove)
                {
                    // Raised when the helper was still in DetectingMove before this move, i.e. on
                    // the move that turns detection into a drag.
                    DoTransitionBegin();
                }

                ManageTouchTransition(GetTouchValue(touchVector));
            }
        }

        /// <summary>
        /// Picks the vector component matching the transition's responsive direction; e.g.
        /// Horizontal with vector (-150, 30) gives -150, while Both or a non-touch transition gives
        /// 0, which moves nothing.
        /// </summary>
        private double GetTouchValue(Vector touchVector)
        {
            double touchValue = 0;

            if (_transition is ITouchTransition)
            {
                // Horizontal
                if (((ITouchTransition)_transition).TouchResponsiveDirection == TouchResponsiveDirection.Horizontal)
                {
                    touchValue = touchVector.X;
                }
                // Vertical
                if (((ITouchTransition)_transition).TouchResponsiveDirection == TouchResponsiveDirection.Vertical)
                {
                    touchValue = touchVector.Y;
                }
            }
            return touchValue;
        }

        private void ManageTouchTransition(double touchValue)
        {
            // Forward
            if (touchValue < 0)
            {
                // A negative value means a drag towards lower coordinates, which targets the next
                // index; TryToInitializeTouchTransitionToIndex only prepares a target while the
                // transition is completed, so later moves reuse the first target.
                TryToInitializeTouchTransitionToIndex(SelectedIndex + 1);
            }
            // Backward
            if (touchValue > 0)
            {
                TryToInitializeTouchTransitionToIndex(SelectedIndex - 1);
            }

            // With no target and a completed transition there is nothing to move, so the
            // percentage stays 0.
            if (_nextTouchDisplayedItem != null || !_transition.IsCompleted)
            {
                // Backward
                if ((touchValue > 0 && SelectedIndex > 0) ||
                 // Forward
                 (touchValue < 0 && SelectedIndex < this.Items.Count - 1) ||
                 // Cyclic 
                 (_transition is ICyclicTransition || _oldPercentage > 0))
                {
                    if (_oldPercentage == 0)
                    {
                        // Fresh drag: progress is distance over width, e.g. 150 px on a 600 px
                        // wide control gives 0.25; the width is used for vertical transitions too.
                        _transition.Percentage = Math.Abs(touchValue) / this.ActualWidth;
                    }
                    else
                    {
                        // Resumed drag: starts from the combined interrupted progress, then adds
                        // or subtracts the drag according to the last direction; e.g. base 0.7,
                        // forward, touchValue -60, width 600 gives 0.1 + 0.7 = 0.8.
                        double oldPercentage = _oldPercentageAfterTouch + _oldPercentage * (1 - _oldPercentageAfterTouch);
                        if (!_isLastBackward)
                        {
                            _transition.Percentage = -touchValue / this.ActualWidth + oldPercentage;
                        }
                        else
                        {
                            _transition.Percentage = touchValue / this.ActualWidth + oldPercentage;
                        }
                    }
                }
                else
                {
                    // Dragging past an end of a non-cyclic list keeps the current item fully
                    // shown.
                    _transition.Percentage = 0;
                }
            }
            else
            {
                _transition.Percentage = 0;
            }
        }

        private void ManageTouchEnd(Vector touchVector)
        {
            if (!_isEndTouchTransitionStarted)
            {
                double touchValue = GetTouchValue(touchVector);
                int maxIndex = this.Items.Count - 1;

                // A completed transition means the drag never moved anything, so there is nothing
                // to finish.
                if (!_transition.IsCompleted)
                {
                    // Set before any selection change so that TransitionToSelectedItem continues
                    // the prepared transition instead of re-initializing it.
                    _isEndTouchTransitionStarted = true;
                    // Transition to a new element
                    if ((Math.Abs(touchValue) > 100 && ((touchValue < 0 && SelectedIndex < maxIndex) || (touchValue > 0 && SelectedIndex > 0))) ||
                        // Transiion to a new element if cyclic 
                        (_transition is ICyclicTransition && Math.Abs(touchValue) > 100) ||
                        // Transiion to next or previous element
                        (_nextTouchDisplayedItem == null || SelectedItem == _nextTouchDisplayedItem))
                    {
                        // Transiion to next or previous element
                        if (_nextTouchDisplayedItem != null && SelectedItem != _nextTouchDisplayedItem)
                        {
                            // Setting SelectedItem reaches TransitionToSelectedItem, which with
                            // the flag set skips InitializeTransitionToItem and DoTransitionBegin
                            // and just calls Start(false).
                            SelectedItem = _nextTouchDisplayedItem;
                        }
                        else
                        {
                            // Reached when there is no target or the target is already selected,
                            // as after a resumed drag.
                            InternalChange(touchValue);
                        }
                    }
                    else
                    {
                        // Start(true) is called for drags that did not pass the threshold.
                        _transition.Start(true);
                    }
                }
            }
        }

        private void InternalChange(double touchValue)
        {
            // Compares the release direction with the direction the transition was prepared in;
            // only a reversal selects another item.
            if (_isLastBackward)
            {
                if (touchValue < 0)
                {
                    _transition.Start(true);
                    // Guards the selection below so OnSelectionChanged does not initialize a
                    // second transition over the one just started.
                    _internalChange = true;
                    // Searches forward from the next index, skipping unusable items; if none is
                    // found the selection stays as it is.
                    GetNextAvailableItem(SelectedIndex + 1, false);
                    if (_nextTouchDisplayedItem != null)
                    {
                        SelectedItem = _nextTouchDisplayedItem;
                    }
                    _internalChange = false;
                }
                else
                {
                    _transition.Start(false);
                }
            }
            else
            {
                if (touchValue > 0)
                {
                    _transition.Start(true);
                    _internalChange = true;
                    // Mirror of the branch above: searches backward from the previous index.
                    GetNextAvailableItem(SelectedIndex - 1, true);
                    if (_nextTouchDisplayedItem != null)
                    {
                        SelectedItem = _nextTouchDisplayedItem;
                    }
                    _internalChange = false;
                }
                else
                {
                    _transition.Start(false);
                }
            }
        }

        private void TryToInitializeTouchTransitionToIndex(int nextdisplayedIndex)
        {
            // Test if it is cyclic diaporama
            if (_transition is ICyclicTransition)
            {
                // Cyclic transitions wrap around; e.g. with 5 items, -1 becomes 4 and 5 becomes 0.
                if (nextdisplayedIndex < 0)
                {
                    nextdisplayedIndex = this.Items.Count - 1;
                }
                else if (nextdisplayedIndex >= this.Items.Count)
                {
                    nextdisplayedIndex = 0;
                }
            }
            // Only prepares a new target while no transition is in progress, so a drag keeps the
            // target chosen by its first move.
            if (nextdisplayedIndex >= 0 && nextdisplayedIndex < this.Items.Count && _transition.IsCompleted)
            {
                // Backward when the target index is lower, or when wrapping from the first item to
                // the last; e.g. SelectedIndex 0 and target 4 of 5 items gives true.
                GetNextAvailableItem(nextdisplayedIndex, nextdisplayedIndex < SelectedIndex || (nextdisplayedIndex == this.Items.Count - 1 && SelectedIndex == 0));
                if (_nextTouchDisplayedItem != null)
                {
                    // The target is passed as the new item and the current selection as the old
                    // one, which also sets _isLastBackward.
                    InitializeTransitionToItem(_nextTouchDisplayedItem, SelectedItem);
                }
            }
        }

        /// <summary>
        /// Stores the result in _nextTouchDisplayedItem: the first item from index onward in the
        /// given direction that is not a disabled or non-Visible UIElement, or null; non-UIElement
        /// items always qualify.
        /// </summary>
        private void GetNextAvailableItem(int index, bool isBackward)
        {
            // Test if it is cyclic diaporama
            if (_transition is ICyclicTransition)
            {
                if (index < 0)
                {
                    index = this.Items.Count - 1;
                }
                else if (index >= this.Items.Count)
                {
                    index = 0;
                }
            }

            // An index still out of range (non-cyclic list) leaves _nextTouchDisplayedItem as it
            // was.
            if (index >= 0 && index <= this.Items.Count - 1)
            {
                // Bounds the walk to one pass over the list, so a cyclic walk over only unusable
                // items ends.
                int remaining = this.Items.Count;
                do
                {
                    _nextTouchDisplayedItem = this.Items.GetItemAt(index);
                    if (isBackward)
                    {
                        index--;
                    }
                    else
                    {
                        index++;
                    }
                    // Test if it is cyclic diaporama
                    if (_transition is ICyclicTransition)
                    {
                        if (index < 0)
                        {
                            index = this.Items.Count - 1;
                        }
                        else if (index >= this.Items.Count)
                        {
                            index = 0;
                        }
                    }
                    if (_nextTouchDisplayedItem is UIElement &&
                        (!(_nextTouchDisplayedItem as UIElement).IsEnabled ||
                        (_nextTouchDisplayedItem as UIElement).Visibility != Visibility.Visible))
                    {
                        // In a do-while, continue jumps to the loop condition; e.g. items [A, B
                        // collapsed, C] from index 1 forward: B is skipped, the index becomes 2, C
                        // is taken and the loop breaks.
                        continue;
                    }
                    break;
                }
                while (--remaining > 0 && index >= 0 && index <= this.Items.Count - 1);

                // The loop can also end on an unusable item when it runs out of indexes, so the
                // last candidate is checked again here.
                if (_nextTouchDisplayedItem is UIElement &&
                    (!(_nextTouchDisplayedItem as UIElement).IsEnabled ||
                    (_nextTouchDisplayedItem as UIElement).Visibility != Visibility.Visible))
                {
                    _nextTouchDisplayedItem = null;
                }
            }
        }

        private void MultiContentDisplayer_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SelectFirstEnableAndVisibleItem();
        }

        private void MultiContentDisplayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SelectFirstEnableAndVisibleItem();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The first transition is built here, once the template exists, unless a property
            // change already built one.
            if (_transition == null)
            {
                SetClassicTransition();
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other statuses are ignored; only fully generated containers can be handed to the
            // transition.
            if (this.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                InitializeItems();
            }
        }

		// Initialize Items after Rendering to wait PresenterHost
		private void InitializeItems()
		{
			// Set first so selection changes from now on start transitions.
			_itemsInitialized = true;
			List<UIElement> containers = new List<UIElement>();

			foreach (var item in this.Items)
			{
				// Items without a generated container are skipped, so the list may be shorter than
				// Items.
				if (ItemContainerGenerator.ContainerFromItem(item) is UIElement container)
				{
					containers.Add(container);
				}
			}
			if (_transition != null)
			{
				_transition.InitializeItemsPresenters(containers);
			}
			else
			{
				foreach (UIElement container in containers)
				{
					// Without a transition every container starts hidden;
					// InitializeTransitionToItem later makes only the selected one visible.
					container.Visibility = Visibility.Collapsed;
				}
			}

			// Queued at Render priority rather than called directly, so selection runs in a later
			// dispatcher pass.
			ConceptUtilsWpfUtils.BeginInvoke(DispatcherPriority.Render, SelectFirstEnableAndVisibleItem);
		}

        // Select the first enabled and visible item
        private void SelectFirstEnableAndVisibleItem()
        {
            // Picks a new item only when nothing is selected or the selected UIElement is disabled
            // or not Visible; otherwise the current item is re-shown.
            if (SelectedIndex < 0 || (SelectedItem is UIElement && (!(SelectedItem as UIElement).IsEnabled || (SelectedItem as UIElement).Visibility != Visibility.Visible)))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (!(Items[i] is UIElement) || ((Items[i] as UIElement).IsEnabled && (Items[i] as UIElement).Visibility == Visibility.Visible))
                    {
                        // Setting SelectedIndex raises OnSelectionChanged, which starts the
                        // transition to this item; if no item is usable nothing is selected.
                        SelectedIndex = i;
                        break;
                    }
                }
            }
            else
            {
                // A null old item makes InitializeTransitionToItem treat the move as forward with
                // no outgoing container.
                TransitionToSelectedItem(null);
            }
        }

		
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			// Every item, UIElement or not, gets its own ContentControl container, which is why
			// code looks up containers with ContainerFromItem.
			return false;
		}

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // A new source whose containers already exist is initialized here, since StatusChanged
            // may not fire again.
            if (this.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                InitializeItems();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (_itemsInitialized && !_internalChange)
            {
                object oldSelectedItem = null;
                if (e.RemovedItems.Count > 0)
                {
                    // Selector is single-selection here, so the first removed item is the
                    // previously selected one.
                    oldSelectedItem = e.RemovedItems[0];
                }
                TransitionToSelectedItem(oldSelectedItem);
            }
        }

        private void TransitionToSelectedItem(object oldSelectedItem)
        {
            // Falls back to the first item, or to no selection when the list is empty, without
            // triggering a nested transition.
            if (!this.Items.Contains(SelectedItem))
            {
                _internalChange = true;
                if (this.Items.Count > 0)
                {
                    SelectedItem = this.Items[0];
                }
                else
                {
                    SelectedItem = null;
                }
                _internalChange = false;
            }

            // At the end of a drag the transition is already prepared with the right pair, so it
            // is not re-initialized.
            if (!_isEndTouchTransitionStarted)
            {
                InitializeTransitionToItem(SelectedItem, oldSelectedItem);
            }

            // A completed transition after initialization means there is nothing to animate, so
            // neither the event nor Start runs.
            if (_transition != null && !_transition.IsCompleted)
            {
                if (!_isEndTouchTransitionStarted)
                {
                    DoTransitionBegin();
                }
                _transition.Start(false);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Matches IsItemItsOwnContainerOverride returning false: every item is wrapped in a
            // ContentControl.
            return new ContentControl();
        }


        private void InitializeTransitionToItem(object newItem, object oldItem)
        {
            // Backward only when both items are in the list and the old index is higher; e.g. old
            // 3, new 1 gives true, and a null or missing item gives false.
            bool isLastBackward = oldItem != null && newItem != null && Items.Contains(oldItem) && Items.Contains(newItem) && Items.IndexOf(oldItem) > Items.IndexOf(newItem);
            _isLastBackward = isLastBackward;
            // Nothing is initialized if the new item has no generated container yet.
            var newDisplayedItem = ItemContainerGenerator.ContainerFromItem(newItem) as UIElement;

            if (newDisplayedItem != null)
            {
                // Initialize Previous Item

                UIElement oldDisplayedItem = null;
                if (oldItem != null)
                {
                    oldDisplayedItem = ItemContainerGenerator.ContainerFromItem(oldItem) as UIElement;
                }

                if (_transition != null)
                {
					// The transition decides how the two containers are shown; a null old
					// container means there is no outgoing item.
					_transition.Initialize(oldDisplayedItem, newDisplayedItem, isLastBackward);
				}
                else
                {
                    // Without a transition the change is immediate: the new container is shown and
                    // the old one collapsed.
                    newDisplayedItem.Visibility = Visibility.Visible;
                    if (oldDisplayedItem != null)
                    {
                        oldDisplayedItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Execute by transition at the end
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Transition_Ended(object sender, EventArgs e)
        {
            // Clears all drag state so the next gesture starts fresh; this handler is attached in
            // ConfigureNewTransition and removed when the transition is replaced.
            _oldPercentageAfterTouch = 0;
            _nextTouchDisplayedItem = null;
            _isEndTouchTransitionStarted = false;
            DoTransitionEnd();
        }
    }
}
