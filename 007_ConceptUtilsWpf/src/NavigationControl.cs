/*
 * Provides a TabControl whose tab strip serves as a navigation bar, placed on the left by default,
 * with attached menu properties (title, image, category) that item pages carry, plus settings for
 * transitions and touch. Whenever items or their generated containers change, every item is
 * visited again, and pages implementing IControlInfoProvider get their title and image copied into
 * the attached properties. NavigationControlTree extends this by grouping pages into
 * CategoryContainer entries by category, and turns a page picked in a tree into the selected item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Ink;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Concept.Utils.Wpf
{
    public class NavigationControl : TabControl
    {
        public const string TabItemsStyleName = "TabNavigationControlStyle";
        public const string TreeViewItemsStyleName = "TreeViewNavigationControlStyle";

        private static readonly IntlText _categoryGeneral = new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General", "General");
        public static IntlText CategoryGeneral
        {
            get { return NavigationControl._categoryGeneral; }
        }

        /// <summary>
        /// Gives the control its own default style and starts the tab strip on the left, matching
        /// the NavigationBarDock default so both agree before any change.
        /// </summary>
        static NavigationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControl), new FrameworkPropertyMetadata(typeof(NavigationControl)));
            TabStripPlacementProperty.OverrideMetadata(typeof(NavigationControl), new FrameworkPropertyMetadata(Dock.Left));
        }

        public NavigationControl()
        {
            ManageNewItems();

            ItemContainerGenerator.ItemsChanged += ItemContainerGenerator_ItemsChanged;
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Identifies the NavBarPlacement dependency property.
        /// </summary>
        public static readonly DependencyProperty NavBarPlacementProperty = DependencyProperty.Register("NavigationBarDock", typeof(Dock), typeof(NavigationControl), new UIPropertyMetadata(Dock.Left, NavigationBarDockPropertyChanged));

        /// <summary>
        /// Registered under the name NavigationBarDock; its change callback copies the value to
        /// TabStripPlacement. Setting TabStripPlacement directly does not update this property.
        /// </summary>
        public Dock NavigationBarDock
        {
            get { return (Dock)GetValue(NavBarPlacementProperty); }
            set { SetValue(NavBarPlacementProperty, value); }
        }

        /// <summary>
        /// Runs only on an actual change, which is why the TabStripPlacement default is also
        /// overridden to Left.
        /// </summary>
        public static void NavigationBarDockPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((NavigationControl)sender).TabStripPlacement = (Dock)e.NewValue;
        }

        /// <summary>
        /// Identifies the NavBarBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty NavigationBarBackgroundProperty = DependencyProperty.Register("NavigationBarBackground", typeof(Brush), typeof(NavigationControl), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// The default brush is one instance held in the metadata and shared by every control that
        /// keeps the default.
        /// </summary>
        public Brush NavigationBarBackground
        {
            get { return (Brush)GetValue(NavigationBarBackgroundProperty); }
            set { SetValue(NavigationBarBackgroundProperty, value); }
        }

        /// <summary>
        /// Identifies the NavigationBarVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty NavigationBarVisibilityProperty = DependencyProperty.Register("NavigationBarVisibility", typeof(Visibility), typeof(NavigationControl), new PropertyMetadata(Visibility.Visible));

        public Visibility NavigationBarVisibility
        {
            get { return (Visibility)GetValue(NavigationBarVisibilityProperty); }
            set { SetValue(NavigationBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the MenuContentProperty attached property.
        /// </summary>
        public static readonly DependencyProperty MenuTitleProperty = DependencyProperty.RegisterAttached("MenuTitle", typeof(string), typeof(NavigationControl));

        /// <summary>
        /// GetItemInformation fills MenuTitle for IControlInfoProvider items; any other item can
        /// set it directly in markup or code.
        /// </summary>
        public static string GetMenuTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(MenuTitleProperty);
        }
        public static void SetMenuTitle(DependencyObject obj, string value)
        {
            obj.SetValue(MenuTitleProperty, value);
        }


        /// <summary>
        /// Identifies the MenuImageSourceProperty attached property.
        /// </summary>
        public static readonly DependencyProperty MenuImageSourceProperty = DependencyProperty.RegisterAttached("MenuImageSource", typeof(ImageSource), typeof(NavigationControl));

        public static ImageSource GetMenuImageSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(MenuImageSourceProperty);
        }
        public static void SetMenuImageSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(MenuImageSourceProperty, value);
        }

        /// <summary>
        /// Identifies the MenuCategoryProperty attached property.
        /// </summary>
        public static readonly DependencyProperty MenuCategoryProperty = DependencyProperty.RegisterAttached("MenuCategory", typeof(IntlText), typeof(NavigationControl));

        /// <summary>
        /// NavigationControlTree reads this to group an item that does not implement
        /// IControlInfoProvider; for providers the tree overwrites it with the provider's
        /// MenuCategory.
        /// </summary>
        public static IntlText GetMenuCategory(DependencyObject obj)
        {
            return (IntlText)obj.GetValue(MenuCategoryProperty);
        }
        public static void SetMenuCategory(DependencyObject obj, IntlText value)
        {
            obj.SetValue(MenuCategoryProperty, value);
        }

        /// <summary>
        /// Identifies the dependency Transition property.
        /// </summary>
        public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register("Transition", typeof(ClassicTransitionTypes), typeof(NavigationControl), new PropertyMetadata(ClassicTransitionTypes.SlideLeftRight));

        public ClassicTransitionTypes Transition
        {
            get { return (ClassicTransitionTypes)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency CustomTransition property.
        /// </summary>
        public static readonly DependencyProperty CustomTransitionProperty = DependencyProperty.Register("CustomTransition", typeof(BaseTransition), typeof(NavigationControl));

        public BaseTransition CustomTransition
        {
            get { return (BaseTransition)GetValue(CustomTransitionProperty); }
            set { SetValue(CustomTransitionProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency TransitionDuration property.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(double), typeof(NavigationControl), new PropertyMetadata(0.3));

        public double TransitionDuration
        {
            get { return (double)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency IsTouchTransitionEnabled property.
        /// </summary>
        public static readonly DependencyProperty IsTouchTransitionEnabledProperty = DependencyProperty.Register("IsTouchTransitionEnabled", typeof(bool), typeof(NavigationControl));

        public bool IsTouchTransitionEnabled
        {
            get { return (bool)GetValue(IsTouchTransitionEnabledProperty); }
            set { SetValue(IsTouchTransitionEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency TouchDeltaToStartTransition property.
        /// </summary>
        public static readonly DependencyProperty TouchDeltaToStartTransitionProperty = DependencyProperty.Register("TouchDeltaToStartTransition", typeof(uint), typeof(NavigationControl), new PropertyMetadata((uint)20));

        public uint TouchDeltaToStartTransition
        {
            get { return (uint)GetValue(TouchDeltaToStartTransitionProperty); }
            set { SetValue(TouchDeltaToStartTransitionProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency TouchTransitionPointsNumber property.
        /// </summary>
        public static readonly DependencyProperty TouchTransitionPointsNumberProperty = DependencyProperty.Register("TouchTransitionPointsNumber", typeof(uint), typeof(NavigationControl), new PropertyMetadata((uint)2));

        public uint TouchTransitionPointsNumber
        {
            get { return (uint)GetValue(TouchTransitionPointsNumberProperty); }
            set { SetValue(TouchTransitionPointsNumberProperty, value); }
        }

        /// <summary>
        /// Re-reads all items on any item change; NavigationControlTree adds its own handler, which
        /// runs after this one.
        /// </summary>
        void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            ManageNewItems();
        }

        /// <summary>
        /// Also re-reads the items once containers are generated, so the pass runs again after the
        /// generator has finished.
        /// </summary>
        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                ManageNewItems();
        }

        /// <summary>
        /// Visits every item, not only new ones, so GetItemInformation must cope with seeing the
        /// same item again; here that only writes the same values again.
        /// </summary>
        protected void ManageNewItems()
        {
            foreach (object item in Items)
                GetItemInformation(item);
        }

        /// <summary>
        /// An item implementing IControlInfoProvider must also be a UIElement, or the cast below
        /// throws InvalidCastException. Items without the interface are left unchanged.
        /// </summary>
        protected virtual void GetItemInformation(object item)
        {
            var infoProvider = item as IControlInfoProvider;
            if (infoProvider != null)
            {
                ((UIElement)item).SetValue(MenuTitleProperty, infoProvider.MenuTitle);
                ((UIElement)item).SetValue(MenuImageSourceProperty, infoProvider.MenuImageSource);
            }
        }
    }

    /// <summary>
    /// Groups its pages by category: CategoryContainers holds one entry per distinct category, each
    /// listing its controls in the order they were met.
    /// </summary>
    public class NavigationControlTree : NavigationControl
    {
        /// <summary>
        /// The default collection is created once in the metadata, so each NavigationControlTree
        /// assigns its own collection when it is constructed.
        /// </summary>
        public static readonly DependencyProperty CategoryContainersProperty = DependencyProperty.Register("CategoryContainers", typeof(ObservableCollection<CategoryContainer>), typeof(NavigationControlTree), new UIPropertyMetadata(new ObservableCollection<CategoryContainer>()));

        static NavigationControlTree()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControlTree), new FrameworkPropertyMetadata(typeof(NavigationControlTree)));
        }

        /// <summary>
        /// The base handler, registered earlier, has already run its own pass on this change;
        /// clearing here discards that result before rebuilding.
        /// </summary>
        void NavigationControlTree_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            // Rebuild the categories so removed items and changed categories are reflected.
            CategoryContainers.Clear();
            ManageNewItems();
        }

        public NavigationControlTree()
        {
            SetValue(CategoryContainersProperty, new ObservableCollection<CategoryContainer>());
            // Registered after the base constructor's handler, so on each items change the rebuild
            // in NavigationControlTree_ItemsChanged is the last to run.
            ItemContainerGenerator.ItemsChanged += NavigationControlTree_ItemsChanged;

            // A page chosen in the template's tree becomes the selected item, which the
            // MultiContentDisplayer shows; a category, or an item of a tree inside a page, is not
            // one of the Items and selects nothing.
            AddHandler(TreeView.SelectedItemChangedEvent, new RoutedPropertyChangedEventHandler<object>((s, e) =>
            {
                if (Items.Contains(e.NewValue))
                    SelectedItem = e.NewValue;
            }));
        }

        /// <summary>
        /// The handlers and GetItemInformation always use whichever collection is current, so a
        /// collection set here is cleared and filled on the next items change.
        /// </summary>
        public ObservableCollection<CategoryContainer> CategoryContainers
        {
            get { return (ObservableCollection<CategoryContainer>)GetValue(CategoryContainersProperty); }
            set { SetValue(CategoryContainersProperty, value); }
        }

        /// <summary>
        /// Runs the base copy first, so a provider's title and image are set before its category is
        /// read. The category comes from the provider, or else from an attached MenuCategory, or
        /// else falls back to the common default.
        /// </summary>
        protected override void GetItemInformation(object item)
        {
            base.GetItemInformation(item);

            IntlText category = Intl.Text("Concept.Utils.Wpf.NavigationControlTree.Common", "Common");
            UIElement uiElement = item as UIElement;

            if (uiElement != null)
            {
                //build categories
                IControlInfoProvider itemToAdd = item as IControlInfoProvider;
                IntlText tempCategory;
                if (itemToAdd != null)
                {
                    category = itemToAdd.MenuCategory;
                    uiElement.SetValue(MenuCategoryProperty, category);
                }
                else
                {
                    tempCategory = uiElement.GetValue(MenuCategoryProperty) as IntlText;
                    if (tempCategory != null)
                        category = tempCategory;
                }

                // Categories match when both DefaultText and ItemCode are equal, not by reference,
                // so two equal IntlText instances share one container. Example: two pages with the
                // same category code and text end up in one container with two controls, and a
                // repeated pass finds each page already listed and adds nothing.
                bool alreadyExists = false;
                foreach (CategoryContainer container in CategoryContainers)
                {
                    if (category.DefaultText == container.Category.DefaultText && category.ItemCode == container.Category.ItemCode)
                    {
                        alreadyExists = true;
                        if (container.Controls.Contains(uiElement))
                            break;

                        container.Controls.Add(uiElement);
                        break;
                    }
                }
                // A new category is appended, so after a rebuild the categories follow the order
                // in which their first item appears.
                if (!alreadyExists)
                {
                    var container = new CategoryContainer();
                    container.Category = category;
                    container.Controls = new List<UIElement>();
                    container.Controls.Add(uiElement);
                    CategoryContainers.Add(container);
                }
            }
            else
            {
                // Categories hold only UIElements, so any other item throws, which also stops the
                // current pass over the items.
                throw new NotSupportedException("The NavigationControlTree does not support Items that are not UIElement!");
            }
        }
    }
}
