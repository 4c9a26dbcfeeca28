/*
 * A WPF selector that lists pages in a navigation bar and shows the selected page in a content
 * panel, switching pages with an optional animated transition and, when enabled, a multi-finger
 * swipe. Each item is moved into a hidden ContentControl wrapper inside the PART_ElementsPanel
 * template part. Selection changes from the bar, a tree view, a swipe or code reach NavigateTo,
 * which hands the old and new wrappers to the current transition or just toggles their visibility.
 * On template application and on each ItemsSource change, menu titles, images and categories are
 * filled from IControlInfoProviderV2 items or class names, and the items are grouped into
 * CategoryContainers. StyleType swaps the control's whole Style for a saved default, one of the
 * merged tab or tree view styles, or CustomStyle. Pages can only be shown once the template is
 * applied, since wrappers exist only after the elements panel is found; a selection made earlier
 * is replayed at the end of OnApplyTemplate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Concept.Utils;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// A WPF navigation control 
    /// </summary>
    [TemplatePart(Name = PartElementsPanelName, Type = typeof(Panel))]
    [TemplatePart(Name = PartItemsName, Type = typeof(ItemsControl))]
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(ListBoxItem))]
    public class NavigationControlV2 : Selector, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// The tab items style name in the application dictionary
        /// </summary>
        public const string TabItemsStyleName = "TabNavigationControlV2Style";
        /// <summary>
        /// The tree view item style name in the application dictionary
        /// </summary>
        public const string TreeViewItemsStyleName = "TreeViewNavigationControlV2Style";

        /// <summary>
        /// Template part names looked up in OnApplyTemplate; a template lacking either part makes
        /// OnApplyTemplate throw NotSupportedException.
        /// </summary>
        private const string PartElementsPanelName = "PART_ElementsPanel";
        private const string PartItemsName = "PART_Items";
        /// <summary>
        /// Seconds per transition step, converted with TimeSpan.FromSeconds, so the default gives
        /// 300 ms.
        /// </summary>
        private const double DefaultTransitionDuration = 0.3;
        /// <summary>
        /// Default number of fingers a swipe needs; the TransitionTouchNumer setter may lower it to
        /// the screen's simultaneous touch maximum.
        /// </summary>
        private const int DefaultTransitionTouchNumer = 2;
        /// <summary>
        /// Default distance a multi-finger swipe must travel along the bar's axis before the
        /// selection moves, in the units of TouchEventArgs.GetTouchPoint relative to this control.
        /// </summary>
        private const int DefaultTouchDeltaToStartTransition = 20;

        /// <summary>
        /// Navigation bar placement dependency property
        /// </summary>
        public static readonly DependencyProperty NavBarPlacementProperty = DependencyProperty.Register("NavigationBarDock", typeof(Dock), typeof(NavigationControlV2), new UIPropertyMetadata(Dock.Left));

        /// <summary>
        /// Navigation bar background dependency property
        /// </summary>
        public static readonly DependencyProperty NavigationBarBackgroundProperty = DependencyProperty.Register("NavigationBarBackground", typeof(Brush), typeof(NavigationControlV2), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// Transition dependency property
        /// </summary>
        public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(NavigationControlV2Transitions), typeof(NavigationControlV2), new PropertyMetadata(NavigationControlV2Transitions.SwitchOnRight, TransitionPropertyChanged));

        /// <summary>
        /// Custom transition dependency property
        /// </summary>
        public static readonly DependencyProperty CustomTransitionProperty = DependencyProperty.Register("CustomTransition", typeof(BaseTransitionV2), typeof(NavigationControlV2), new UIPropertyMetadata(null, (sender, e) => { (sender as NavigationControlV2).CustomTransitionPropertyChanged(e); }));

        /// <summary>
        /// Selected item style type property
        /// </summary>
        public static readonly DependencyProperty StyleTypeProperty = DependencyProperty.Register("StyleType", typeof(NavigationControlV2StyleType), typeof(NavigationControlV2), new UIPropertyMetadata(NavigationControlV2StyleType.ButtonItemsStyle, StyleTypePropertyChanged));

        /// <summary>
        /// Custom style property
        /// </summary>
        public static readonly DependencyProperty CustomStyleProperty = DependencyProperty.Register("CustomStyle", typeof(Style), typeof(NavigationControlV2), new PropertyMetadata(null, CustomStylePropertyChanged));

        /// <summary>
        /// Category containers property
        /// </summary>
        public static readonly DependencyProperty CategoryContainersProperty = DependencyProperty.Register("CategoryContainers", typeof(ObservableCollection<CategoryContainer>), typeof(NavigationControlV2), new UIPropertyMetadata(new ObservableCollection<CategoryContainer>()));

        /// <summary>
        /// Backing value of TransitionDuration, copied into _transition whenever either one
        /// changes.
        /// </summary>
        private double _transitionDuration;
        private bool _isTouchTransitionEnabled;
        private int _transitionTouchNumer;
        /// <summary>
        /// Touch device id mapped to the point where that finger entered or pressed on this
        /// control; swipe distances are measured from it.
        /// </summary>
        private Dictionary<int, TouchPoint> _touchBasePoints;
        /// <summary>
        /// Set once a swipe has moved the selection and cleared only when fingers lift below the
        /// required count, so one swipe moves at most one step.
        /// </summary>
        private bool _touchTransitionStarted;
        /// <summary>
        /// Transition used by NavigateTo: CustomTransition when set, otherwise the one built by
        /// SetDefaultTransition; null means pages are swapped by visibility alone.
        /// </summary>
        private BaseTransitionV2 _transition;
        private ItemsControl _itemsControl;
        /// <summary>
        /// Style held for ButtonItemsStyle, saved when StyleType leaves that type and restored when
        /// it returns.
        /// </summary>
        private Style _defaultStyle;
        private Panel _elementsPanel;
        /// <summary>
        /// Wrapper now on screen; null until the first navigation, and the transition receives it
        /// as its starting element.
        /// </summary>
        private FrameworkElement _displayedElementWrapper;
        /// <summary>
        /// Each item mapped to the hidden ContentControl that hosts it in the elements panel;
        /// filled by FillElementsPanel and read by NavigateTo and IndexOf.
        /// </summary>
        private Dictionary<FrameworkElement, ContentControl> _elementWrapperDictionary = new Dictionary<FrameworkElement, ContentControl>();

        #endregion

        #region Constructor

        /// <summary>
        /// NavigationControlV2 static constructor
        /// </summary>
        static NavigationControlV2()
        {
            //Apply theme style key
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControlV2), new FrameworkPropertyMetadata(typeof(NavigationControlV2)));

            // Adds a change callback to the inherited ItemsSource so a new source wraps its items
            // and rebuilds titles and categories.
            ItemsControl.ItemsSourceProperty.OverrideMetadata(typeof(NavigationControlV2), new FrameworkPropertyMetadata((s, e) => { (s as NavigationControlV2).OnItemsSourceChanged(e); }));
            // Runs once, when the type is first used, so the tab and tree view styles are in the
            // application resources before any SetStyleType lookup.
            LoadStylesDictionary();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NavigationControlV2()
        {
            // Every instance listens for language switches so its menu texts can be re-read from
            // their bindings.
            Intl.Dictionnary.SelectedLanguageChanged.Event += new EventHandler(SelectedLanguageChanged);
            //Default transition duration
            TransitionDuration = DefaultTransitionDuration;
            //Default TransitionTouchNumer
            TransitionTouchNumer = DefaultTransitionTouchNumer;
            //Default TouchDeltaToStartTransition
            TouchDeltaToStartTransition = DefaultTouchDeltaToStartTransition;

            _touchBasePoints = new Dictionary<int, TouchPoint>();

            // The metadata default is one collection shared by every instance; setting a new one
            // here keeps each control's categories apart.
            SetCurrentValue(CategoryContainersProperty, new ObservableCollection<CategoryContainer>());

            // TreeViewItemsStyle: a page chosen in the tree becomes the selected item, which
            // OnSelectionChanged shows; a category, or an item of a tree inside a page, is not one
            // of the Items and selects nothing.
            AddHandler(TreeView.SelectedItemChangedEvent, new RoutedPropertyChangedEventHandler<object>((s, e) =>
            {
                if (Items.Contains(e.NewValue))
                    SelectedItem = e.NewValue;
            }));
        }

        /// <summary>
        /// Re-reads the localized header texts after a language change. In tree view mode the
        /// top-level items are the categories, so each category's own header is refreshed and its
        /// TreeViewItem is then searched for the containers of the pages inside it; in other modes
        /// each item of Items has its container in the items part.
        /// </summary>
        private void SelectedLanguageChanged(object sender, EventArgs e)
        {
            // _itemsControl comes from the template, so before the template is applied it is null,
            // the else branch runs and every refresh call returns at once.
            if (_itemsControl is TreeView)
            {
                foreach (CategoryContainer category in CategoryContainers)
                {
                    RefreshBindingOnFirstTextBlock(_itemsControl, category);

                    // Null while the category's container isn't generated;
                    // RefreshBindingOnFirstTextBlock then does nothing for its pages.
                    TreeViewItem treeViewItem = _itemsControl.ItemContainerGenerator.ContainerFromItem(category) as TreeViewItem;
                    foreach (UIElement item in category.Controls)
                        RefreshBindingOnFirstTextBlock(treeViewItem, item);
                }
            }
            else
            {
                foreach (object item in this.Items)
                {
                    // Items that aren't UIElements pass null and are skipped.
                    RefreshBindingOnFirstTextBlock(_itemsControl, item as UIElement);
                }
            }
        }

        /// <summary>
        /// Finds the container generated for element, takes the first TextBlock in its visual tree
        /// and, if its Text is bound, pushes the source value again so a translated text appears. A
        /// missing items control, element, container, TextBlock or binding each ends the call with
        /// no effect.
        /// </summary>
        private void RefreshBindingOnFirstTextBlock(ItemsControl items, object element)
        {
            if (element == null || items == null)
                return;

            DependencyObject obj = items.ItemContainerGenerator.ContainerFromItem(element);
            if (obj != null)
            {
                TextBlock textBlock = VisualTreeHelpers.FindFirstChild<TextBlock>(obj);
                if (textBlock != null)
                {
                    BindingExpression binding = textBlock.GetBindingExpression(TextBlock.TextProperty);
                    if (binding != null)
                        binding.UpdateTarget();
                }
            }
        }

        #endregion

        #region Property getters and setters

        /// <summary>
        /// Gets or sets the the location of the navigation bar depending on its DockPanel dock position.
        /// </summary>
        public Dock NavigationBarDock
        {
            get { return (Dock)GetValue(NavBarPlacementProperty); }
            set { SetValue(NavBarPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background of the navigation control panel
        /// </summary>
        public Brush NavigationBarBackground
        {
            get { return (Brush)GetValue(NavigationBarBackgroundProperty); }
            set { SetValue(NavigationBarBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default transition type between elements
        /// </summary>
        public NavigationControlV2Transitions Transition
        {
            get { return (NavigationControlV2Transitions)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the custom transition between elements
        /// </summary>
        public BaseTransitionV2 CustomTransition
        {
            get { return (BaseTransitionV2)GetValue(CustomTransitionProperty); }
            set { SetValue(CustomTransitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style type for the selected items
        /// </summary>
        public NavigationControlV2StyleType StyleType
        {
            get { return (NavigationControlV2StyleType)GetValue(StyleTypeProperty); }
            set { SetValue(StyleTypeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the custom style of the selected items
        /// </summary>
        public Style CustomStyle
        {
            get { return (Style)GetValue(CustomStyleProperty); }
            set { SetValue(CustomStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the category containers.
        /// </summary>
        public ObservableCollection<CategoryContainer> CategoryContainers { get { return (ObservableCollection<CategoryContainer>)GetValue(CategoryContainersProperty); } set { SetValue(CategoryContainersProperty, value); } }

        /// <summary>
        /// Gets or sets the the time of the Navigation control for a transition step. 
        /// </summary>
        /// <remarks>
        /// This property cannot be a dependency property because of the Expression Blend support.
        /// </remarks>
        public double TransitionDuration
        {
            get { return _transitionDuration; }
            set
            {
                // Only a real change touches the transition; e.g. setting 0.5 gives the current
                // transition a 500 ms Duration at once, and transitions made later get it from
                // SetDefaultTransition or CustomTransitionPropertyChanged.
                if (_transitionDuration != value)
                {
                    _transitionDuration = value;

                    //If transition is already defined, update transition duration
                    if (_transition != null)
                        _transition.Duration = TimeSpan.FromSeconds(TransitionDuration);
                }
            }
        }

        /// <summary>
        /// Returns the index of the FrameworkElement.
        /// </summary>
        /// <param name="elementWrapper"></param>
        /// <returns></returns>
        public int IndexOf(FrameworkElement elementWrapper)
        {
            // Reverse lookup: scans the wrapper dictionary for the entry whose wrapper is
            // elementWrapper and returns the position of that entry's item in Items.
            return Items.IndexOf(_elementWrapperDictionary.FirstOrDefault(x => x.Value == elementWrapper).Key);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the touch transition is enabled
        /// </summary>
        public bool IsTouchTransitionEnabled
        {
            get { return _isTouchTransitionEnabled; }
            set
            {
                // Touch is only wired when a positive finger count is set; the constructor's
                // default of 2 may have been lowered to zero by the screen's maximum, in which
                // case a diagnostic is written and nothing changes.
                if (TransitionTouchNumer > 0)
                {
                    // Skipping unchanged values keeps each handler attached once; removal with a
                    // new delegate works because delegates to the same method on the same instance
                    // compare equal.
                    if (_isTouchTransitionEnabled != value)
                    {

                        _isTouchTransitionEnabled = value;

                        if (_isTouchTransitionEnabled)
                        {
                            TouchEnter += new EventHandler<TouchEventArgs>(NavigationControlV2_TouchEnter);
                            TouchDown += new EventHandler<TouchEventArgs>(NavigationControlV2_TouchDown);
                            TouchUp += new EventHandler<TouchEventArgs>(NavigationControlV2_TouchUp);
                            TouchLeave += new EventHandler<TouchEventArgs>(NavigationControlV2_TouchLeave);
                            TouchMove += new EventHandler<TouchEventArgs>(NavigationControlV2_TouchMove);
                        }
                        else
                        {
                            TouchEnter -= new EventHandler<TouchEventArgs>(NavigationControlV2_TouchEnter);
                            TouchDown -= new EventHandler<TouchEventArgs>(NavigationControlV2_TouchDown);
                            TouchUp -= new EventHandler<TouchEventArgs>(NavigationControlV2_TouchUp);
                            TouchLeave -= new EventHandler<TouchEventArgs>(NavigationControlV2_TouchLeave);
                            TouchMove -= new EventHandler<TouchEventArgs>(NavigationControlV2_TouchMove);
                        }
                    }
                }
                else Utils.ConceptUtilsUtils.WriteDiagnostic("NavigationControlV2 : Touch cannot be supported on the current screen.");
            }
        }

        /// <summary>
        /// Indicates the mininum delta in the touch transition to start transiting
        /// </summary>
        public int TouchDeltaToStartTransition { get; set; }

        /// <summary>
        /// Gets or sets the number of touch to start transition, the default value is 2
        /// </summary>
        public int TransitionTouchNumer 
        {
            get { return _transitionTouchNumer; }
            set
            {
                // Values above ConceptUtilsWpfUtils.MaximumSimultaneousTouch are clamped to it;
                // e.g. with a maximum of 4, setting 6 stores 4. A new count is used from the next
                // touch move or lift.
                if (_transitionTouchNumer != value)
                {
                    if (_transitionTouchNumer != value)
                    {
                        if (value <= ConceptUtilsWpfUtils.MaximumSimultaneousTouch)
                            _transitionTouchNumer = value;
                        else
                        {
                            _transitionTouchNumer = ConceptUtilsWpfUtils.MaximumSimultaneousTouch;
                        }
                    }
                        
                }
            }
        }

        private void NavigationControlV2_TouchEnter(object sender, TouchEventArgs e)
        {
            TouchEnterDown(sender, e);
        }

        private void NavigationControlV2_TouchDown(object sender, TouchEventArgs e)
        {
            TouchEnterDown(sender, e);
        }

        private void NavigationControlV2_TouchUp(object sender, TouchEventArgs e)
        {
            TouchUpLeave(sender, e);
        }

        private void NavigationControlV2_TouchLeave(object sender, TouchEventArgs e)
        {
            TouchUpLeave(sender, e);
        }

        /// <summary>
        /// TouchEnter and TouchDown both arrive for a finger landing on the control, so only the
        /// first records the base point; adding the same id twice would throw.
        /// </summary>
        private void TouchEnterDown(object sender, TouchEventArgs e)
        {
            if (!_touchBasePoints.ContainsKey(e.TouchDevice.Id))
                _touchBasePoints.Add(e.TouchDevice.Id, e.GetTouchPoint(sender as NavigationControlV2));
        }

        /// <summary>
        /// Forgetting the finger on lift or leave keeps the count of fingers down accurate for
        /// TouchMove.
        /// </summary>
        private void TouchUpLeave(object sender, TouchEventArgs e)
        {
            if (_touchBasePoints.ContainsKey(e.TouchDevice.Id))
                _touchBasePoints.Remove(e.TouchDevice.Id);

            //Remove the last id to go back to only one touch
            if (_touchTransitionStarted && _touchBasePoints.Count < TransitionTouchNumer)
                _touchTransitionStarted = false;
        }

        /// <summary>
        /// Reacts only while no swipe has fired, exactly TransitionTouchNumer fingers are down and
        /// the moving finger is the last key the base point dictionary enumerates, so a
        /// multi-finger move is judged once per event instead of once per finger. The delta is base
        /// minus current, so a move up or left is positive and selects the next enabled item, a
        /// move down or right the previous one.
        /// </summary>
        private void NavigationControlV2_TouchMove(object sender, TouchEventArgs e)
        {
            //Only considering touch with the required number of touch points
            if (!_touchTransitionStarted && _touchBasePoints.Count == TransitionTouchNumer && _touchBasePoints.Last().Key == e.TouchDevice.Id)
            {
                //Calculate delta
                double currentDelta = 0;
                double deltaX = _touchBasePoints[e.TouchDevice.Id].Position.X - e.GetTouchPoint(sender as NavigationControlV2).Position.X;
                double deltaY = _touchBasePoints[e.TouchDevice.Id].Position.Y - e.GetTouchPoint(sender as NavigationControlV2).Position.Y;

                //Evaluate delta with user chosen orientation
                bool isBarOnLeftOrRight = NavigationBarDock == Dock.Left || NavigationBarDock == Dock.Right;

                // With the bar docked left or right only a mostly vertical move counts, with it
                // docked top or bottom only a mostly horizontal one; a move along the other axis
                // leaves the delta at zero. E.g. bar on the left, finger from Y 300 to Y 270 with
                // X steady: deltaY is 30, above the default 20, so the next item is selected.
                if (isBarOnLeftOrRight && Math.Abs(deltaY) > Math.Abs(deltaX))
                    currentDelta = deltaY;

                if (!isBarOnLeftOrRight && Math.Abs(deltaX) > Math.Abs(deltaY))
                    currentDelta = deltaX;

                //Delta is big enough, start transition 
                if (currentDelta < -TouchDeltaToStartTransition)
                {
                    SelectPreviousEnabledItem();

                    _touchTransitionStarted = true;
                }

                if (currentDelta > TouchDeltaToStartTransition)
                {
                    SelectNextEnabledItem();

                    _touchTransitionStarted = true;
                }
            }
        }

        /// <summary>
        /// Steps forward past UIElement items that are disabled or not Visible; items that aren't
        /// UIElements are always selectable. E.g. at index 1 with item 2 disabled and item 3
        /// enabled, index 3 is selected; if nothing qualifies up to the end, the selection stays.
        /// With no selection (index -1) the search starts at index 0.
        /// </summary>
        private void SelectNextEnabledItem()
        {
            if (SelectedIndex < Items.Count - 1)
            {
                int nextIndex = SelectedIndex + 1;

                while (nextIndex <= Items.Count - 1 && Items[nextIndex] is UIElement && (!((UIElement)Items[nextIndex]).IsEnabled || ((UIElement)Items[nextIndex]).Visibility != Visibility.Visible))
                    nextIndex++;

                if (nextIndex <= Items.Count - 1)
                    SelectedIndex = nextIndex;
            }
        }

        /// <summary>
        /// Same search going backwards; at index 0 or with no selection nothing happens, and if
        /// every earlier item is skipped the selection stays.
        /// </summary>
        private void SelectPreviousEnabledItem()
        {
            if (SelectedIndex > 0)
            {
                int previousIndex = SelectedIndex - 1;

                while (previousIndex >= 0 && Items[previousIndex] is UIElement && (!((UIElement)Items[previousIndex]).IsEnabled || ((UIElement)Items[previousIndex]).Visibility != Visibility.Visible))
                    previousIndex--;

                if (previousIndex >= 0)
                    SelectedIndex = previousIndex;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when any part of the selection has changed.
        /// </summary>
        /// <param name="e">An System.Windows.Controls.SelectionChangedEventArgs that contains the event data.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // Before the template is applied the panel is null and nothing is shown;
            // OnApplyTemplate then shows the selection made meanwhile. A selection that isn't a
            // UIElement in Items leaves the displayed page as it is.
            base.OnSelectionChanged(e);

            //Loads the new selected control
            if (SelectedItem is UIElement && Items.Contains(SelectedItem) && _elementsPanel != null)
                NavigateTo((FrameworkElement)SelectedItem);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Order matters: wrappers must exist before any NavigateTo, and the transition is
            // built before the first page is chosen so the initial navigation already uses it.
            base.OnApplyTemplate();

            //Getting the items control cotaning the menus items
            _itemsControl = GetTemplateChild(PartItemsName) as ItemsControl;

            //Checking if header has been found
            if (_itemsControl == null)
                throw new NotSupportedException("The NavigationControlV2 needs a ItemsControl PART named \"PART_Items\" to work correctly");

            //Getting the transition container
            _elementsPanel = GetTemplateChild(PartElementsPanelName) as Panel;

            //Checking if transition container has been found
            if (_elementsPanel == null)
                throw new NotSupportedException("The NavigationControlV2 needs a Panel PART named \"PART_ElementsPanel\" to work correctly");

            //Fill elements panel
            FillElementsPanel();

            //Management of IControlInfoProvider controls
            ManageAllIControlInfoProviderItems();

            //Management of default menu title values
            ManageAllDefaultMenuTitleValues();

            //Category containers 
            RegenerateAllCategoryContainers();

            //Set transition as default value if one has been selected
            SetDefaultTransition();

            //Setting initial control
            if (SelectedIndex < 0)
            {
                // No selection yet: select the first item that is not a UIElement or is enabled
                // and visible; setting SelectedIndex goes through OnSelectionChanged, which now
                // finds the panel and shows the page. If no item qualifies, no page is shown. A
                // selection made before the template existed is shown directly, since
                // OnSelectionChanged skipped it then.
                for (int id = 0; id < Items.Count; id++)
                {
                    if (!(Items[id] is UIElement) || (((UIElement)Items[id]).IsEnabled && ((UIElement)Items[id]).Visibility == Visibility.Visible))
                    {
                        SelectedIndex = id;
                        break;
                    }
                }
            }
            else NavigateTo((FrameworkElement)SelectedItem);
        }

        #endregion

        #region Events

        /// <summary>
        /// <see cref="INotifyPropertyChanged"/> event implementation
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does property change
        /// </summary>
        /// <param name="name">Modified property</param>
        protected void DoPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region Property change

        /// <summary>
        /// SetStyleType receives the previous style type so it can save the current Style when
        /// leaving ButtonItemsStyle.
        /// </summary>
        public static void StyleTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NavigationControlV2 nav = (NavigationControlV2)sender;

            nav.SetStyleType((NavigationControlV2StyleType)e.OldValue);
        }

        /// <summary>
        /// Dependency property changed method for Custom Style
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Contains dependency property change information</param>
        public static void CustomStylePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NavigationControlV2 nav = (NavigationControlV2)sender;

            // Only applied while CustomItemsStyle is active; otherwise the value waits until
            // SetStyleType switches to that type.
            if (nav.StyleType == NavigationControlV2StyleType.CustomItemsStyle)
                nav.Style = nav.CustomStyle;
        }

        private static void TransitionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NavigationControlV2 nav = (NavigationControlV2)sender;
            // Rebuilds the transition; while CustomTransition is set the new Transition value is
            // stored but not used.
            nav.SetDefaultTransition();
        }

        #endregion

        #region Private methods and events 

        private void SetStyleType(NavigationControlV2StyleType oldStyleType)
        {
            // Skipped at design time, so the designer keeps the current look and no resource
            // lookups run there.
            if (!ConceptUtilsWpfUtils.IsDesignTime)
            {
                // Saving only when leaving ButtonItemsStyle keeps the button-style Style across
                // moves between the other types; e.g. Button to Tab saves it, Tab to TreeView
                // saves nothing, TreeView to Button restores it.
                if (oldStyleType == NavigationControlV2StyleType.ButtonItemsStyle)
                    _defaultStyle = Style;

                switch (StyleType)
                {
                    case NavigationControlV2StyleType.ButtonItemsStyle:
                        Style = _defaultStyle;
                        break;
                    case NavigationControlV2StyleType.TabItemsStyle:
                        // FindResource throws when the key is missing; LoadStylesDictionary merges
                        // both keyed styles at type initialization unless the application already
                        // defines them.
                        Style = (Style)FindResource(TabItemsStyleName);
                        break;
                    case NavigationControlV2StyleType.TreeViewItemsStyle:
                        Style = (Style)FindResource(TreeViewItemsStyleName);
                        break;
                    case NavigationControlV2StyleType.CustomItemsStyle:
                        Style = CustomStyle;
                        break;
                }
            }
        }

        /// <summary>
        /// Dependecy property changed callback for CustomTransition
        /// </summary>
        /// <param name="e">Dependency changed event info</param>
        private void CustomTransitionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // A custom transition replaces the default one and takes the current duration; setting
            // it to null leaves no transition until SetDefaultTransition runs again, e.g. when
            // Transition changes or the template is applied.
            _transition = e.NewValue as BaseTransitionV2;

            if(_transition != null)
                _transition.Duration = TimeSpan.FromSeconds(TransitionDuration);
        }

        /// <summary>
        /// Sets the default transition object
        /// </summary>
        private void SetDefaultTransition()
        {
            // Each call creates a fresh transition object for the chosen kind and gives it the
            // current duration; None clears it, so pages are then swapped by visibility.
            if (CustomTransition == null)
            {
                switch (Transition)
                {
                    case NavigationControlV2Transitions.None:
                        _transition = null;
                        break;
                    case NavigationControlV2Transitions.Fade:
                        _transition = new TransitionFadeV2();
                        break;
                    case NavigationControlV2Transitions.SwitchOnRight:
                        _transition = new TransitionSwitchV2() { MoveDirection = ExpandDirection.Right };
                        break;
                    case NavigationControlV2Transitions.SwitchOnLeft:
                        _transition = new TransitionSwitchV2() { MoveDirection = ExpandDirection.Left };
                        break;
                    case NavigationControlV2Transitions.SwitchOnUp:
                        _transition = new TransitionSwitchV2() { MoveDirection = ExpandDirection.Up };
                        break;
                    case NavigationControlV2Transitions.SwitchOnDown:
                        _transition = new TransitionSwitchV2() { MoveDirection = ExpandDirection.Down };
                        break;
                    case NavigationControlV2Transitions.SlideUpDown:
                        _transition = new TransitionSlideV2() { Orientation = Orientation.Vertical };
                        break;
                    case NavigationControlV2Transitions.SlideLeftRight:
                        _transition = new TransitionSlideV2() { Orientation = Orientation.Horizontal };
                        break;
                }

                if (_transition != null)
                    _transition.Duration = TimeSpan.FromSeconds(TransitionDuration);
            }
        }

        /// <summary>
        /// Fills transition container with elements
        /// </summary>
        private void FillElementsPanel()
        {
            // The foreach casts every item to FrameworkElement. Items already wrapped are skipped,
            // so a call after an ItemsSource change wraps only the new ones.
            foreach (FrameworkElement item in Items)
            {
                if (!_elementWrapperDictionary.ContainsKey(item))
                {
                    // An element can have only one logical parent, so it is detached from this
                    // control before becoming the wrapper's content.
                    RemoveLogicalChild(item);
                    ContentControl wrapper = new ContentControl();
                    wrapper.Content = item;
                    // Wrappers start hidden; NavigateTo or the transition makes the selected one
                    // visible.
                    wrapper.Visibility = Visibility.Hidden;
                    _elementWrapperDictionary.Add(item, wrapper);
                    _elementsPanel.Children.Add(wrapper);
                }
            }
        }

        /// <summary>
        /// Switch to the next element
        /// </summary>
        /// <param name="element">Selected Element</param>
        private void NavigateTo(FrameworkElement element)
        {
            // The element must have been wrapped by FillElementsPanel, or the dictionary lookup
            // throws.
            ContentControl currentElementWrapper = _elementWrapperDictionary[element];

            // The transition gets the previous wrapper, null on the first navigation, and the new
            // one, and handles their visibility itself.
            if (_transition != null)
                _transition.Begin(_displayedElementWrapper, currentElementWrapper);
            else
            {
                if(_displayedElementWrapper != null)
                    _displayedElementWrapper.Visibility = Visibility.Hidden;
                
                if(currentElementWrapper != null)
                    currentElementWrapper.Visibility = Visibility.Visible;
            }

            // Remembered so the next navigation hides or transitions from it.
            _displayedElementWrapper = currentElementWrapper;
        }

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied there is no panel and OnApplyTemplate wraps the items
            // later; titles and categories are refreshed either way.
            if (_elementsPanel != null)
                FillElementsPanel();
            ManageAllIControlInfoProviderItems();
            ManageAllDefaultMenuTitleValues();
            RegenerateAllCategoryContainers();
        }

        #endregion

        #region Style Loader

        /// <summary>
        /// Merges the tab and tree view style dictionaries of this assembly into the application
        /// resources, each only if its style key isn't already found there, so an application style
        /// with the same key wins and repeated loads add nothing. Needs Application.Current to
        /// exist.
        /// </summary>
        private static void LoadStylesDictionary()
        {
            //Load tab style dictionary
            if (!Application.Current.Resources.Contains(TabItemsStyleName))
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = ConceptUtilsWpfUtils.GetUri(typeof(NavigationControlV2), "Compatibility/NavigationControlV2/NavigationControlV2Tab.xaml", true);
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
            }

            //Load treeview style dictionary
            if (!Application.Current.Resources.Contains(TreeViewItemsStyleName))
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                dictionary.Source = ConceptUtilsWpfUtils.GetUri(typeof(NavigationControlV2), "Compatibility/NavigationControlV2/NavigationControlV2TreeView.xaml", true);
                Application.Current.Resources.MergedDictionaries.Add(dictionary);
            }
        }

        #endregion

        #region CategoryContainers

        private void RegenerateAllCategoryContainers()
        {
            // Cleared first, so categories whose items are gone disappear.
            CategoryContainers.Clear();

            // Without ItemsSource the direct children in Items are grouped; with one, ItemsSource
            // is grouped, and the second call returns at once when ItemsSource is null.
            if (ItemsSource == null)
                GenerateCategoryContainers(Items);
            GenerateCategoryContainers(ItemsSource);
        }

        #endregion

        #region Default Values management

        private void ManageAllIControlInfoProviderItems()
        {
            // Both lists are read; with an ItemsSource set, Items shows the same elements, so they
            // are handled twice with the same result.
            ManageIControlInfoProviderItems(Items);
            ManageIControlInfoProviderItems(ItemsSource);
        }

        private void ManageAllDefaultMenuTitleValues()
        {
            // Every caller runs this after the provider step, so a provider's title is kept and
            // only untitled elements get their class name.
            ManageDefaultMenuTitleValues(Items);
            ManageDefaultMenuTitleValues(ItemsSource);
        }

        private void ManageDefaultMenuTitleValues(IEnumerable items)
        {
            if (items != null)
            {
                foreach (object obj in items)
                {
                    if (obj is UIElement)
                    {
                        UIElement element = (UIElement)obj;

                        //If no menu title has been set, the title is the control class name by default
                        if (element.GetValue(NavigationControl.MenuTitleProperty) == null)
                        {
                            // E.g. a page of class SettingsPage with no title gets the title
                            // SettingsPage.
                            string defaultTitle = element.GetType().Name;
                            element.SetValue(NavigationControl.MenuTitleProperty, defaultTitle);
                        }
                    }
                }
            }
        }

        private void ManageIControlInfoProviderItems(IEnumerable items)
        {
            if (items != null)
            {
                foreach (object obj in items)
                {
                    if (obj is UIElement)
                    {
                        UIElement element = (UIElement)obj;

                        if (element is IControlInfoProviderV2)
                        {
                            // Provider values overwrite any title, image or category already set
                            // on the element, on every call; the title is stored as the ToString
                            // text of the provider's MenuTitle.
                            IControlInfoProviderV2 controlInfoProvider = (IControlInfoProviderV2)element;

                            //Apply IControlInfoProvider values
                            element.SetValue(NavigationControl.MenuTitleProperty, controlInfoProvider.MenuTitle.ToString());
                            element.SetValue(NavigationControl.MenuImageSourceProperty, controlInfoProvider.MenuImageSource);
                            element.SetValue(NavigationControl.MenuCategoryProperty, controlInfoProvider.MenuCategory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups UIElement items into CategoryContainers by their MenuCategory, keeping item order
        /// within each group; elements without a category go to a shared default category whose
        /// default text is Common.
        /// </summary>
        private void GenerateCategoryContainers(IEnumerable items)
        {
            if (items != null)
            {
                foreach (object obj in items)
                {
                    if (obj is UIElement)
                    {
                        UIElement item = (UIElement)obj;

                        IntlText category;

                        if (item.GetValue(NavigationControl.MenuCategoryProperty) != null)
                            category = item.GetValue(NavigationControl.MenuCategoryProperty) as IntlText;
                        else
                            category = new IntlText("Concept.Utils.Wpf.NavigationControlV2.DefaultCategory", "Common");

                        bool already = false;

                        foreach (CategoryContainer container in CategoryContainers)
                        {
                            // Categories match when both DefaultText and ItemCode are equal, so
                            // separate IntlText objects with the same values share one container;
                            // e.g. three pages in one category and one page without a category
                            // give two containers.
                            if (category.DefaultText == container.Category.DefaultText && category.ItemCode == container.Category.ItemCode)
                            {
                                already = true;
                                container.Controls.Add(item);
                                break;
                            }
                        }

                        if (!already)
                        {
                            CategoryContainer container = new CategoryContainer();
                            container.Category = category;
                            container.Controls = new List<UIElement>();
                            container.Controls.Add((UIElement)item);
                            CategoryContainers.Add(container);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
