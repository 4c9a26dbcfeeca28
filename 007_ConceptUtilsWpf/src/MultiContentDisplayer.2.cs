/*
 * A Selector that shows one item at a time and animates between the previous and the newly
 * selected item through a BaseTransition object. That object is either CustomTransition or one
 * built from the Transition enum. Selection changes flow through TransitionToSelectedItem into
 * InitializeTransitionToItem, then the transition is started. Mouse drags (MouseTouchHelper) and
 * multi-finger drags (MultiTouchHelper) instead drive the transition's Percentage directly while
 * they last. On release, the code either commits the neighbour item or restarts the transition.
 * The drag state fields are shared across these handlers and are reset in Transition_Ended.
 */
namespace Concept.Utils.Wpf
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;

    #endregion Using Directives

    public class MultiContentDisplayer : Selector
    {
        #region Fields

        /// <summary>
        /// Seconds; converted with TimeSpan.FromSeconds wherever a transition's Duration is set.
        /// </summary>
        internal const double DefaultTransitionDuration = 0.3;
        /// <summary>
        /// With this default of 2, IsMultiTouchEnable applies, and mouse dragging needs
        /// MouseTouchHelper.ForceMouseTouch.
        /// </summary>
        internal const uint DefaultTouchTransitionPointsNumber = 2;
        /// <summary>
        /// Copied into the helpers' MinimalTouchMove only by the change callback; the constructor
        /// does not push this default into them.
        /// </summary>
        internal const uint DefaultTouchDeltaToStartTransition = 20;
        internal const ClassicTransitionTypes DefaultClassicTransition = ClassicTransitionTypes.SlideLeftRight;

        public const string PresenterName = "PART_ItemsPresenter";

        /// <summary>
        /// Each change rebuilds the classic transition, but SetClassicTransition does nothing while
        /// CustomTransition is non-null.
        /// </summary>
        public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(ClassicTransitionTypes), typeof(MultiContentDisplayer),
            new PropertyMetadata(DefaultClassicTransition, (sender, e) => ((MultiContentDisplayer)sender).OnTransitionPropertyChanged(e)));
        /// <summary>
        /// Swapping values moves the Ended subscription from the old object to the new one; a null
        /// new value leaves _transition null until Transition changes or OnApplyTemplate runs.
        /// </summary>
        public static readonly DependencyProperty CustomTransitionProperty = DependencyProperty.Register("CustomTransition", typeof(BaseTransition), typeof(MultiContentDisplayer),
            new UIPropertyMetadata((sender, e) => ((MultiContentDisplayer)sender).OnCustomTransitionPropertyChanged(e)));
        /// <summary>
        /// Seconds. Starts at DefaultTransitionDuration until set.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(double), typeof(MultiContentDisplayer),
            new UIPropertyMetadata(DefaultTransitionDuration, (sender, e) => ((MultiContentDisplayer)sender).TransitionDurationPropertyChanged(e)));

        /// <summary>
        /// Active transition, custom or classic; null until a property change or OnApplyTemplate
        /// builds one, so the touch paths test it with "is ITouchTransition" before use.
        /// </summary>
        BaseTransition _transition;

        /// <summary>
        /// No metadata, so it is false until set; it is read on every input event through
        /// IsMouseTouchEnable and IsMultiTouchEnable.
        /// </summary>
        public static readonly DependencyProperty IsTouchTransitionEnabledProperty = DependencyProperty.Register("IsTouchTransitionEnabled", typeof(bool), typeof(MultiContentDisplayer));
        public static readonly DependencyProperty TouchDeltaToStartTransitionProperty = DependencyProperty.Register("TouchDeltaToStartTransition", typeof(uint), typeof(MultiContentDisplayer),
            new UIPropertyMetadata(DefaultTouchDeltaToStartTransition, (sender, e) => ((MultiContentDisplayer)sender).TouchDeltaToStartTransitionPropertyChanged(e)));
        /// <summary>
        /// The change callback clamps this to the device touch limit and forwards it to the
        /// multi-touch helper.
        /// </summary>
        public static readonly DependencyProperty TouchTransitionPointsNumberProperty = DependencyProperty.Register("TouchTransitionPointsNumber", typeof(uint), typeof(MultiContentDisplayer),
            new UIPropertyMetadata(DefaultTouchTransitionPointsNumber, (sender, e) => ((MultiContentDisplayer)sender).TouchTransitionPointsNumberPropertyChanged(e)));

        /// <summary>
        /// Item a drag is heading to, found by GetNextAvailableItem; it is committed as
        /// SelectedItem on release and cleared in Transition_Ended.
        /// </summary>
        object _nextTouchDisplayedItem;
        /// <summary>
        /// Set once a release begins finishing the transition; it blocks further drag handling and
        /// skips reinitialisation in TransitionToSelectedItem until Transition_Ended or the next
        /// left-button press clears it.
        /// </summary>
        bool _isEndTouchTransitionStarted;
        MouseTouchHelper _mouseTouchHelper;
        MultiTouchHelper _multiTouchHelper;

        /// <summary>
        /// OnSelectionChanged ignores selections until containers have been generated once.
        /// </summary>
        bool _itemsInitialized;
        /// <summary>
        /// Progress captured when a new press interrupts a running touch transition; a nonzero
        /// value means the drag resumes mid-way. It is reset to 0 on left-button release.
        /// </summary>
        double _oldPercentage;
        /// <summary>
        /// Percentage at the last mouse release. Together with _oldPercentage it rebuilds the
        /// visible position: released at 0.4 and interrupted at progress 0.5 gives 0.4 + 0.5 × 0.6
        /// = 0.7.
        /// </summary>
        double _oldPercentageAfterTouch;
        /// <summary>
        /// Direction chosen by the last InitializeTransitionToItem; it sets the sign of a resumed
        /// drag and which way InternalChange commits.
        /// </summary>
        bool _isLastBackward;

        /// <summary>
        /// While true, OnSelectionChanged does not start a transition, so selections the control
        /// makes itself do not trigger a second animation.
        /// </summary>
        bool _internalChange;

        #endregion Fields

        #region Construtors

        static MultiContentDisplayer()
        {
            // Makes the theme style keyed by this type supply the template that OnApplyTemplate
            // waits for.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiContentDisplayer), new FrameworkPropertyMetadata(typeof(MultiContentDisplayer)));
        }

        public MultiContentDisplayer()
        {
            // Both helpers exist from construction, so the property callbacks can write
            // MinimalTouchMove and MinimalTouchPoints without null checks.
            _mouseTouchHelper = new MouseTouchHelper(this);
            _multiTouchHelper = new MultiTouchHelper(this);
            // InitializeItems runs each time the generator reports ContainersGenerated.
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            // Visibility and enabled changes re-run SelectFirstEnableAndVisibleItem, which moves
            // off an unusable item or replays the current one.
            IsVisibleChanged += MultiContentDisplayer_IsVisibleChanged;
            IsEnabledChanged += MultiContentDisplayer_IsEnabledChanged;
        }

        #endregion Construtors

        #region Properties

        public ClassicTransitionTypes Transition
        {
            get { return (ClassicTransitionTypes)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        void OnTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            SetClassicTransition();
        }

        public BaseTransition CustomTransition
        {
            get { return (BaseTransition)GetValue(CustomTransitionProperty); }
            set { SetValue(CustomTransitionProperty, value); }
        }

        void OnCustomTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ConfigureNewTransition(e.OldValue as BaseTransition, e.NewValue as BaseTransition);
        }

        public double TransitionDuration
        {
            get { return (double)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        /// <summary>
        /// Static, so subscribers hear every instance; the sender tells them which displayer raised
        /// it.
        /// </summary>
        public static event EventHandler TransitionBegin;
        public static event EventHandler TransitionEnd;

        void DoTransitionBegin()
        {
            if (TransitionBegin != null)
                TransitionBegin(this, EventArgs.Empty);
        }

        void DoTransitionEnd()
        {
            if (TransitionEnd != null)
                TransitionEnd(this, EventArgs.Empty);
        }

        void TransitionDurationPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only the current transition is updated; a later one picks the value up in
            // ConfigureNewTransition.
            if (_transition != null)
                _transition.Duration = TimeSpan.FromSeconds(TransitionDuration);
        }

        void SetClassicTransition()
        {
            if (CustomTransition == null)
            {
                BaseTransition transition = null;

                // An enum value not listed here leaves transition null, so _transition is cleared
                // and items fall back to plain Visibility toggling.
                switch (Transition)
                {
                    case ClassicTransitionTypes.SlideUpDown:
                        transition = new TransitionSlide(this) { Orientation = Orientation.Vertical };
                        break;

                    case ClassicTransitionTypes.SlideLeftRight:
                        transition = new TransitionSlide(this) { Orientation = Orientation.Horizontal };
                        break;

                    case ClassicTransitionTypes.Fade:
                        transition = new TransitionFade(this);
                        break;

                    case ClassicTransitionTypes.RotationSlideLeftRight:
                        transition = new TransitionRotationSlide(this) { Orientation = Orientation.Horizontal };
                        break;

                    case ClassicTransitionTypes.RotationSlideUpDown:
                        transition = new TransitionRotationSlide(this) { Orientation = Orientation.Vertical };
                        break;

                    case ClassicTransitionTypes.SwitchOnBottom:
                        transition = new TransitionSwitch(this) { Direction = Dock.Bottom };
                        break;

                    case ClassicTransitionTypes.SwitchOnTop:
                        transition = new TransitionSwitch(this) { Direction = Dock.Top };
                        break;

                    case ClassicTransitionTypes.SwitchOnLeft:
                        transition = new TransitionSwitch(this) { Direction = Dock.Left };
                        break;

                    case ClassicTransitionTypes.SwitchOnRight:
                        transition = new TransitionSwitch(this) { Direction = Dock.Right };
                        break;
                }

                // The current transition is passed as the old one so its Ended handler is detached
                // before replacement.
                ConfigureNewTransition(_transition, transition);
            }
        }

        void ConfigureNewTransition(BaseTransition oldTransition, BaseTransition newTransition)
        {
            // Without detaching, a discarded transition ending would still reset the drag state
            // and raise TransitionEnd.
            if (oldTransition != null)
                oldTransition.Ended -= Transition_Ended;

            if (newTransition != null)
            {
                newTransition.Duration = TimeSpan.FromSeconds(TransitionDuration);
                newTransition.Ended += Transition_Ended;

                // Both helpers follow the new transition's responsive direction; a non-touch
                // transition leaves their previous direction unchanged.
                AdaptTouchHelperToTransition(_mouseTouchHelper, newTransition);
                AdaptTouchHelperToTransition(_multiTouchHelper, newTransition);
            }

            _transition = newTransition;
        }

        void AdaptTouchHelperToTransition(BaseTouchHelper touchHelper, BaseTransition newTransition)
        {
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

        public bool IsTouchTransitionEnabled
        {
            get { return (bool)GetValue(IsTouchTransitionEnabledProperty); }
            set { SetValue(IsTouchTransitionEnabledProperty, value); }
        }

        public uint TouchDeltaToStartTransition
        {
            get { return (uint)GetValue(TouchDeltaToStartTransitionProperty); }
            set { SetValue(TouchDeltaToStartTransitionProperty, value); }
        }

        void TouchDeltaToStartTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            _mouseTouchHelper.MinimalTouchMove = TouchDeltaToStartTransition;
            _multiTouchHelper.MinimalTouchMove = TouchDeltaToStartTransition;
        }

        public uint TouchTransitionPointsNumber
        {
            get { return (uint)GetValue(TouchTransitionPointsNumberProperty); }
            set { SetValue(TouchTransitionPointsNumberProperty, value); }
        }

        void TouchTransitionPointsNumberPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // A value above MaximumSimultaneousTouch is replaced by that maximum, or by 1 when the
            // maximum is 0 or less. Example: maximum 4, value set to 10, so the setter stores 4,
            // the callback re-enters, and 4 passes the check.
            if (TouchTransitionPointsNumber > ConceptUtilsWpfUtils.MaximumSimultaneousTouch)
                TouchTransitionPointsNumber = ConceptUtilsWpfUtils.MaximumSimultaneousTouch > 0 ? (uint)ConceptUtilsWpfUtils.MaximumSimultaneousTouch : 1;

            _multiTouchHelper.MinimalTouchPoints = TouchTransitionPointsNumber;
        }

        #endregion Properties

        #region Events

        #region Touch Input Events

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // If a touch transition is still running, it is stopped and its Percentage is frozen
            // where the content visibly is, so the new drag resumes from there.
            _isEndTouchTransitionStarted = false;
            if (_transition is ITouchTransition && _transition.IsStarted)
            {
                _oldPercentage = _transition.ActualProgress;
                _transition.Stop();
                _transition.Percentage = _oldPercentageAfterTouch + _oldPercentage * (1 - _oldPercentageAfterTouch);
            }
            // Checked after Stop, so IsStarted is now false and a running transition can be
            // grabbed.
            if (IsMouseTouchEnable)
                _mouseTouchHelper.InitializeMouseTouch(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (IsMouseTouchEnable && e.LeftButton == MouseButtonState.Pressed)
            {
                // Read before MoveMousePoint so ManageTouchMove can detect the first recognised
                // move, with the previous state DetectingMove, and raise TransitionBegin once.
                TouchMoveStates previousTouchState = _mouseTouchHelper.TouchMoveState;

                if (_mouseTouchHelper.MoveMousePoint(e))
                {
                    ManageTouchMove(previousTouchState, _mouseTouchHelper.TouchMoveVector);
                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            if (IsMouseTouchEnable)
            {
                // IsMouseTouchEnable already requires an ITouchTransition, so _transition is
                // non-null here; the stored Percentage lets a later press resume.
                _oldPercentageAfterTouch = _transition.Percentage;

                // A recognised drag goes to ManageTouchEnd; otherwise the transition is restarted
                // with Start(false).
                if (IsMouseTouchEnable && _mouseTouchHelper.RemoveMouseTouch())
                {
                    ManageTouchEnd(_mouseTouchHelper.TouchMoveVector);
                    e.Handled = true;
                }
                else
                    _transition.Start(false);

                // Clears the interrupted progress so the next drag starts fresh unless another
                // press captures it again.
                _oldPercentage = 0;
            }
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);

            // Each finger is registered with the helper, which applies MinimalTouchPoints before
            // reporting moves.
            if (IsMultiTouchEnable)
                _multiTouchHelper.AddTouchPoint(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);

            if (IsMultiTouchEnable)
            {
                // Reads the state from the multi-touch helper, so DetectingMove here reflects the
                // finger drag.
                TouchMoveStates previousTouchState = _multiTouchHelper.TouchMoveState;

                if (_multiTouchHelper.MoveTouchPoint(e))
                {
                    ManageTouchMove(previousTouchState, _multiTouchHelper.TouchMoveVector);
                    e.Handled = true;
                }
            }
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);

            // A finger leaving ends the drag when RemoveTouchPoint reports that the tracked
            // gesture is over.
            if (IsMultiTouchEnable && _multiTouchHelper.RemoveTouchPoint(e))
            {
                ManageTouchEnd(_multiTouchHelper.TouchMoveVector);
                e.Handled = true;
            }
        }

        #region Private Methods

        bool IsMouseTouchEnable
        {
            // Requires touch enabled, either single-point mode or ForceMouseTouch, a touch-capable
            // transition and no running animation.
            get { return IsTouchTransitionEnabled && (MouseTouchHelper.ForceMouseTouch || TouchTransitionPointsNumber == 1) && _transition is ITouchTransition && !_transition.IsStarted; }
        }

        bool IsMultiTouchEnable
        {
            // With more than one point configured and ForceMouseTouch off, mouse and multi-touch
            // dragging exclude each other.
            get { return IsTouchTransitionEnabled && TouchTransitionPointsNumber > 1 && _transition is ITouchTransition && !_transition.IsStarted; }
        }

        /// <summary>
        /// Manage when the user has move the mouse or the fingers.
        /// </summary>
        /// <param name="previousTouchMoveState">The previous touch state.</param>
        /// <param name="touchVector">The values.</param>
        void ManageTouchMove(TouchMoveStates previousTouchMoveState, Vector touchVector)
        {
            // Once a release is finishing the transition, later moves are ignored.
            if (!_isEndTouchTransitionStarted)
            {
                if (previousTouchMoveState == TouchMoveStates.DetectingMove)
                    DoTransitionBegin();

                ManageTouchTransition(GetTouchValue(touchVector));
            }
        }

        /// <summary>
        /// Return the value direction based on the transition.
        /// </summary>
        /// <param name="touchVector">The values.</param>
        double GetTouchValue(Vector touchVector)
        {
            // Stays 0 for Both direction or for non-touch transitions; ManageTouchTransition then
            // targets no neighbour and pins Percentage at 0.
            double touchValue = 0;

            if (_transition is ITouchTransition)
            {
                if (((ITouchTransition)_transition).TouchResponsiveDirection == TouchResponsiveDirection.Horizontal)
                    touchValue = touchVector.X;
                if (((ITouchTransition)_transition).TouchResponsiveDirection == TouchResponsiveDirection.Vertical)
                    touchValue = touchVector.Y;
            }

            return touchValue;
        }

        /// <summary>
        /// Initilaize the touch transition.
        /// </summary>
        /// <param name="touchValue">The vector value.</param>
        void ManageTouchTransition(double touchValue)
        {
            // Negative values, a drag left or up, target the next index; positive values target
            // the previous one; zero targets none.
            if (touchValue < 0)
                TryToInitializeTouchTransitionToIndex(SelectedIndex + 1);
            if (touchValue > 0)
                TryToInitializeTouchTransitionToIndex(SelectedIndex - 1);

            // Percentage follows the drag only when a target or unfinished transition exists and
            // there is room that way, the transition is cyclic, or an interrupted transition is
            // being resumed.
            if ((_nextTouchDisplayedItem != null || !_transition.IsCompleted) &&
                (((touchValue > 0 && SelectedIndex > 0) ||
                (touchValue < 0 && SelectedIndex < Items.Count - 1) ||
                _transition is ICyclicTransition) || _oldPercentage > 0))
            {
                if (_oldPercentage == 0)
                    _transition.Percentage = Math.Abs(touchValue / ActualWidth);
                else
                {
                    // Resumes from the frozen position. Example: start 0.7, not backward, drag -60
                    // on width 600 gives 0.1 + 0.7 = 0.8.
                    double startPercentage = _oldPercentageAfterTouch + _oldPercentage * (1 - _oldPercentageAfterTouch);

                    if (!_isLastBackward)
                        _transition.Percentage = (-touchValue / ActualWidth) + startPercentage;
                    else
                        _transition.Percentage = (touchValue / ActualWidth) + startPercentage;
                }
            }
            else
                _transition.Percentage = 0;
        }

        /// <summary>
        /// End the manual transition.
        /// </summary>
        void ManageTouchEnd(Vector touchVector)
        {
            if (!_isEndTouchTransitionStarted)
            {
                double touchValue = GetTouchValue(touchVector);
                int maximum = Items.Count - 1;

                // A completed transition has nothing left to finish.
                if (!_transition.IsCompleted)
                {
                    _isEndTouchTransitionStarted = true;

                    // Start(true) runs when the drag passes 100 toward an existing neighbour on a
                    // non-cyclic transition, or when no target was found. Otherwise the target is
                    // committed or InternalChange runs, unless the target is already selected.
                    // Example: 3 items, index 0: a drag of -150 starts Start(true), while -50
                    // commits item 1.
                    if ((!((Math.Abs(touchValue) > 100 && ((touchValue < 0 && SelectedIndex < maximum) || (touchValue > 0 && SelectedIndex > 0)) && !(_transition is ICyclicTransition) && Math.Abs(touchValue) > 100) && _nextTouchDisplayedItem != null) || SelectedItem == _nextTouchDisplayedItem))
                    {
                        // Goes through OnSelectionChanged; with the end flag set,
                        // TransitionToSelectedItem skips reinitialising and only starts the
                        // prepared transition.
                        if (_nextTouchDisplayedItem != null && !(SelectedItem == _nextTouchDisplayedItem))
                            SelectedItem = _nextTouchDisplayedItem;
                        else
                        {
                            // Reached when the drag target is already the selected item.
                            InternalChange(touchValue);
                        }
                    }
                    else
                        _transition.Start(true);
                }
            }
        }

        /// <summary>
        /// Make the internal change.
        /// </summary>
        void InternalChange(double touchValue)
        {
            // Handles a drag against the prepared direction: it runs Start(true), then selects the
            // next usable item that way with _internalChange set so no second transition starts.
            // Otherwise it uses Start(false).
            if (_isLastBackward)
            {
                if (touchValue < 0)
                {
                    _transition.Start(true);
                    _internalChange = true;
                    // Overwrites _nextTouchDisplayedItem; a null result leaves the selection
                    // unchanged.
                    GetNextAvailableItem(SelectedIndex + 1, false);
                    if (_nextTouchDisplayedItem != null)
                        SelectedItem = _nextTouchDisplayedItem;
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
                    GetNextAvailableItem(SelectedIndex - 1, true);
                    if (_nextTouchDisplayedItem != null)
                        SelectedItem = _nextTouchDisplayedItem;
                    _internalChange = false;
                }
                else
                {
                    _transition.Start(false);
                }
            }
        }

        /// <summary>
        /// Find the next available item.
        /// </summary>
        void TryToInitializeTouchTransitionToIndex(int nextdisplayedIndex)
        {
            // Cyclic transitions wrap the index: with 5 items, -1 becomes 4 and 5 becomes 0.
            if (_transition is ICyclicTransition)
            {
                if (nextdisplayedIndex < 0)
                    nextdisplayedIndex = Items.Count - 1;
                else if (nextdisplayedIndex >= Items.Count)
                    nextdisplayedIndex = 0;
            }

            if (nextdisplayedIndex >= 0 && nextdisplayedIndex < Items.Count)
            {
                // A target is prepared only while no transition is in progress, so one drag keeps
                // the target it first chose.
                if (_transition.IsCompleted)
                {
                    // Backward when the target index is lower, or when wrapping from the first
                    // item to the last: with 5 items, selected 0 and target 4 is backward.
                    GetNextAvailableItem(nextdisplayedIndex, nextdisplayedIndex < SelectedIndex || (nextdisplayedIndex == Items.Count - 1 && SelectedIndex == 0));

                    if (_nextTouchDisplayedItem != null)
                        InitializeTransitionToItem(_nextTouchDisplayedItem, SelectedItem);
                }
            }
        }

        /// <summary>
        /// Find the next available item.
        /// </summary>
        void GetNextAvailableItem(int index, bool isBackward)
        {
            if (_transition is ICyclicTransition)
            {
                if (index < 0)
                    index = Items.Count - 1;
                else if (index >= Items.Count)
                    index = 0;
            }

            if (index >= 0 && index <= Items.Count - 1)
            {
                // Scans in the given direction, skipping UIElement items that are disabled or not
                // Visible; non-UIElement items are accepted at once. The scan stops at an edge or
                // after Count checks, so a fully unusable cyclic list cannot loop forever.
                int checkedCount = 0;
                do
                {
                    _nextTouchDisplayedItem = Items.GetItemAt(index);
                    if (isBackward)
                        index--;
                    else
                        index++;

                    if (_transition is ICyclicTransition)
                    {
                        if (index < 0)
                            index = Items.Count - 1;
                        else if (index >= Items.Count)
                            index = 0;
                    }
                }
                while (_nextTouchDisplayedItem is UIElement && (!((UIElement)_nextTouchDisplayedItem).IsEnabled || ((UIElement)_nextTouchDisplayedItem).Visibility != Visibility.Visible) && index >= 0 && index <= Items.Count - 1 && ++checkedCount < Items.Count);

                // If the scan ended on an unusable item, no target is reported.
                if (_nextTouchDisplayedItem is UIElement && (!((UIElement)_nextTouchDisplayedItem).IsEnabled || ((UIElement)_nextTouchDisplayedItem).Visibility != Visibility.Visible))
                {
                    _nextTouchDisplayedItem = null;
                }
            }
        }

        void MultiContentDisplayer_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-checks the selection whenever the control's enabled state changes.
            SelectFirstEnableAndVisibleItem();
        }

        void MultiContentDisplayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SelectFirstEnableAndVisibleItem();
        }

        #endregion Private Methods

        #endregion Touch Input Events

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Builds the transition here if no property change has done so already.
            if (_transition == null)
                SetClassicTransition();
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                InitializeItems();
        }

        void InitializeItems()
        {
            _itemsInitialized = true;
            // Items with no generated container are skipped.
            List<UIElement> uiElements = new List<UIElement>();

            foreach (object item in Items)
            {
                UIElement element = ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                if (element != null)
                    uiElements.Add(element);
            }

            // Without a transition, every container is collapsed; InitializeTransitionToItem later
            // shows just the selected one.
            if (_transition != null)
                _transition.InitializeItemsPresenters(uiElements);
            else
            {
                foreach (UIElement element in uiElements)
                    element.Visibility = Visibility.Collapsed;
            }
            // The selection is queued at Render priority rather than made inline.
            ConceptUtilsWpfUtils.BeginInvoke(DispatcherPriority.Render, new Action(SelectFirstEnableAndVisibleItem));
        }

        void SelectFirstEnableAndVisibleItem()
        {
            // With nothing selected, or a disabled or hidden UIElement selected, the first usable
            // item is chosen; otherwise the current selection is replayed with no old item.
            if (SelectedIndex < 0 || (SelectedItem is UIElement && (!((UIElement)SelectedItem).IsEnabled || ((UIElement)SelectedItem).Visibility != Visibility.Visible)))
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    // Non-UIElement items count as usable; if none qualifies, the selection stays
                    // unchanged.
                    if (!(Items[i] is UIElement) || (((UIElement)Items[i]).IsEnabled && ((UIElement)Items[i]).Visibility == Visibility.Visible))
                    {
                        SelectedIndex = i;
                        break;
                    }
                }
            }
            else
                TransitionToSelectedItem(null);
        }

        #region Other Items Management

        /// <summary>
        /// Every item, UIElements included, gets a generated ContentControl, so transitions always
        /// operate on containers.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // Items may already be generated here, so initialisation is not left to StatusChanged
            // alone.
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                InitializeItems();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Only the first removed item is treated as the previous one.
            if (_itemsInitialized && !_internalChange)
            {
                object oldSelectedItem = null;
                if (e.RemovedItems.Count > 0)
                    oldSelectedItem = e.RemovedItems[0];

                TransitionToSelectedItem(oldSelectedItem);
            }
        }

        void TransitionToSelectedItem(object oldSelectedItem)
        {
            // A selection missing from Items falls back to the first item, or to null, under
            // _internalChange so the nested change does not start its own transition.
            if (!Items.Contains(SelectedItem))
            {
                _internalChange = true;

                if (Items.Count > 0)
                    SelectedItem = Items[0];
                else
                    SelectedItem = null;
                _internalChange = false;
            }
            // During an end-of-drag, the drag already initialised the transition, so it is only
            // started.
            if (!_isEndTouchTransitionStarted)
                InitializeTransitionToItem(SelectedItem, oldSelectedItem);

            // TransitionBegin is skipped at end-of-drag because ManageTouchMove already raised it.
            if (_transition != null && !_transition.IsCompleted)
            {
                if (!_isEndTouchTransitionStarted)
                    DoTransitionBegin();

                _transition.Start(false);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        void InitializeTransitionToItem(object newItem, object oldItem)
        {
            // Backward only when both items are present and the old index is higher: old 3 and new
            // 1 is backward, while a null old item is forward.
            bool isBackward = oldItem != null && newItem != null && Items.Contains(oldItem) && Items.Contains(newItem) && Items.IndexOf(oldItem) > Items.IndexOf(newItem);
            _isLastBackward = isBackward;

            var newElement = ItemContainerGenerator.ContainerFromItem(newItem) as UIElement;

            if (newElement != null)
            {
                UIElement oldElement = null;
                if (oldItem != null)
                    oldElement = ItemContainerGenerator.ContainerFromItem(oldItem) as UIElement;

                if (_transition != null)
                    _transition.Initialize(oldElement, newElement, isBackward);
                else
                {
                    // Without a transition, the new container is shown and the old one collapsed
                    // immediately.
                    newElement.Visibility = Visibility.Visible;
                    if (oldElement != null)
                        oldElement.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion Other Items Management

        void Transition_Ended(object sender, EventArgs e)
        {
            // Resets all drag state so the next press or selection starts fresh.
            _oldPercentageAfterTouch = 0;
            _nextTouchDisplayedItem = null;
            _isEndTouchTransitionStarted = false;
            DoTransitionEnd();
        }

        #endregion Events
    }
}
