/*
 * A TabControl subclass whose items are the controls to navigate between, each labelled with a
 * menu title, image and category held in attached properties. Construction and later changes
 * reported by the item container generator all rerun ManageNewItems, which hands every item to the
 * virtual GetItemInformation; the base version copies the title and image from items that
 * implement IControlInfoProvider. NavigationBarDock is mirrored into TabStripPlacement, while the
 * transition and touch properties are only stored here. NavigationControlTree extends the per-item
 * pass by sorting each UIElement item into its own collection of CategoryContainer objects grouped
 * by category.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// This is a TabControl-like control providing navigation between multiples controls (UserControl).
    /// </summary>
    public class NavigationControl : TabControl
    {
        public const string TabItemsStyleName = "TabNavigationControlStyle";
        public const string TreeViewItemsStyleName = "TreeViewNavigationControlStyle";

        /// <summary>
        /// Created once and shared by every instance through CategoryGeneral; the first argument is
        /// the lookup code and the second the fallback text.
        /// </summary>
        private static readonly IntlText _categoryGeneral = new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General", "General");
        public static IntlText CategoryGeneral { get { return _categoryGeneral; } }
       
        /// <summary>
        /// Registered under the name NavigationBarDock so it matches its CLR wrapper. The change
        /// callback copies each new value into TabStripPlacement; the default Dock.Left equals the
        /// TabStripPlacement default set in the static constructor, so both agree before any value
        /// is set.
        /// </summary>
        public static readonly DependencyProperty NavBarPlacementProperty =
            DependencyProperty.Register("NavigationBarDock", typeof(Dock),
            typeof(NavigationControl), new UIPropertyMetadata(Dock.Left, NavigationBarDockPropertyChanged));

        public static readonly DependencyProperty NavigationBarBackgroundProperty =
            DependencyProperty.Register("NavigationBarBackground", typeof(Brush), typeof(NavigationControl),
            new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty NavigationBarVisibilityProperty =
            DependencyProperty.Register("NavigationBarVisibility", typeof(Visibility), typeof(NavigationControl),
            new PropertyMetadata(Visibility.Visible));

        // Items informations  
        public static readonly DependencyProperty MenuTitleProperty =
            DependencyProperty.RegisterAttached("MenuTitle", typeof(string), typeof(NavigationControl));

        public static readonly DependencyProperty MenuImageSourceProperty =
            DependencyProperty.RegisterAttached("MenuImageSource", typeof(ImageSource), typeof(NavigationControl));

        /// <summary>
        /// Holds an IntlText rather than a string; NavigationControlTree compares its DefaultText
        /// and ItemCode to group items.
        /// </summary>
        public static readonly DependencyProperty MenuCategoryProperty =
            DependencyProperty.RegisterAttached("MenuCategory", typeof(IntlText), typeof(NavigationControl));

        // Controls transition
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(ClassicTransitionTypes),
            typeof(NavigationControl), new PropertyMetadata(ClassicTransitionTypes.SlideLeftRight));

        public static readonly DependencyProperty CustomTransitionProperty =
            DependencyProperty.Register("CustomTransition", typeof(BaseTransition), typeof(NavigationControl));

        /// <summary>
        /// Only stored by this class; the unit of the 0.3 default is set by whatever code reads it.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty =
        DependencyProperty.Register("TransitionDuration", typeof(double),
        typeof(NavigationControl), new PropertyMetadata(0.3));

        // Touch transition
        public static readonly DependencyProperty IsTouchTransitionEnabledProperty =
            DependencyProperty.Register("IsTouchTransitionEnabled", typeof(bool), typeof(NavigationControl));

        /// <summary>
        /// The default is cast to uint because WPF rejects a default value whose type differs from
        /// the registered property type, which an int literal would be.
        /// </summary>
        public static readonly DependencyProperty TouchDeltaToStartTransitionProperty =
            DependencyProperty.Register("TouchDeltaToStartTransition", typeof(uint),
            typeof(NavigationControl), new PropertyMetadata((uint)20));

        public static readonly DependencyProperty TouchTransitionPointsNumberProperty =
            DependencyProperty.Register("TouchTransitionPointsNumber", typeof(uint),
            typeof(NavigationControl), new PropertyMetadata((uint)2));

        /// <summary>
        /// Initializes the NavigationControl type metadata.
        /// </summary>
        static NavigationControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControl),
                new FrameworkPropertyMetadata(typeof(NavigationControl)));

            // Changes only the default for this type, so the tab strip starts on the left unless
            // NavigationBarDock or TabStripPlacement is set.
            TabStripPlacementProperty.OverrideMetadata(typeof(NavigationControl), new FrameworkPropertyMetadata(Dock.Left));
        } 

        /// <summary>       
        /// Construct a NavigationControl.
        /// </summary>
        public NavigationControl()
        {
            // Runs before the handlers below are attached, so items already present at
            // construction are processed once here.
            this.ManageNewItems();
            // Both generator events rerun the full pass over Items, so GetItemInformation sees the
            // same item many times and must tolerate repeats.
            this.ItemContainerGenerator.ItemsChanged += new ItemsChangedEventHandler(ItemContainerGenerator_ItemsChanged);
            this.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);  
        }

        private void ItemContainerGenerator_ItemsChanged(object sender, ItemsChangedEventArgs e)
        {
            ManageNewItems();
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Other status values, such as while containers are still being generated, are
            // ignored.
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                ManageNewItems();
        }  

        /// <summary>
        /// Reads the menu information of every item of the control.
        /// </summary>
        protected void ManageNewItems()
        {
            foreach (object item in Items)
                GetItemInformation(item);
        }

        /// <summary>
        /// Items that do not implement IControlInfoProvider are left untouched here, so titles and
        /// images set directly as attached properties in markup are kept.
        /// </summary>
        protected virtual void GetItemInformation(object item)
        {
            IControlInfoProvider iControlInfoProvider = item as IControlInfoProvider;
            // An item that implements IControlInfoProvider must also be a UIElement, since the
            // cast below throws otherwise.
            if (iControlInfoProvider != null)
            {
                ((UIElement)item).SetValue(MenuTitleProperty, iControlInfoProvider.MenuTitle);
                ((UIElement)item).SetValue(MenuImageSourceProperty, iControlInfoProvider.MenuImageSource);
            }
        }

        public Dock NavigationBarDock
        {
            get { return (Dock)GetValue(NavBarPlacementProperty); }
            set { SetValue(NavBarPlacementProperty, value); }
        }

        /// <summary>
        /// One-way mirror: setting TabStripPlacement directly does not update NavigationBarDock.
        /// The callback fires only when the value actually changes.
        /// </summary>
        public static void NavigationBarDockPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var navigationControl = (NavigationControl)sender;
            navigationControl.TabStripPlacement = (Dock)e.NewValue;
        }

        public Brush NavigationBarBackground
        {
            get { return (Brush)GetValue(NavigationBarBackgroundProperty); }
            set { SetValue(NavigationBarBackgroundProperty, value); }
        }

        public Visibility NavigationBarVisibility
        {
            get { return (Visibility)GetValue(NavigationBarVisibilityProperty); }
            set { SetValue(NavigationBarVisibilityProperty, value); }
        }

        /// <summary>
        /// Get and Set pairs follow the WPF attached-property pattern so MenuTitle, MenuImageSource
        /// and MenuCategory can be set in XAML on any DependencyObject.
        /// </summary>
        public static string GetMenuTitle(DependencyObject obj)
        {
            return (string)obj.GetValue(MenuTitleProperty);
        }

        public static void SetMenuTitle(DependencyObject obj, string value)
        {
            obj.SetValue(MenuTitleProperty, value);
        }

        public static ImageSource GetMenuImageSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(MenuImageSourceProperty);
        }

        public static void SetMenuImageSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(MenuImageSourceProperty, value);
        }

        public static IntlText GetMenuCategory(DependencyObject obj)
        {
            return (IntlText)obj.GetValue(MenuCategoryProperty);
        }

        public static void SetMenuCategory(DependencyObject obj, IntlText value)
        {
            obj.SetValue(MenuCategoryProperty, value);
        }

        public ClassicTransitionTypes Transition
        {
            get { return (ClassicTransitionTypes)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public BaseTransition CustomTransition
        {
            get { return (BaseTransition)GetValue(CustomTransitionProperty); }
            set { SetValue(CustomTransitionProperty, value); }
        }

        public double TransitionDuration
        {
            get { return (double)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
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

        public uint TouchTransitionPointsNumber
        {
            get { return (uint)GetValue(TouchTransitionPointsNumberProperty); }
            set { SetValue(TouchTransitionPointsNumberProperty, value); }
        }
    }

    public class NavigationControlTree : NavigationControl
    {
        /// <summary>
        /// The default collection is created once in the metadata; each instance assigns its own
        /// collection in its constructor, so categories stay with their tree.
        /// </summary>
        public static readonly DependencyProperty CategoryContainersProperty =
            DependencyProperty.Register("CategoryContainers", typeof(ObservableCollection<CategoryContainer>), typeof(NavigationControlTree), 
            new UIPropertyMetadata(new ObservableCollection<CategoryContainer>()));

        static NavigationControlTree()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationControlTree),
                new FrameworkPropertyMetadata(typeof(NavigationControlTree)));
        }

        public NavigationControlTree()
        {
            // The base constructor has already run ManageNewItems by this point, but a newly built
            // control has no items, so nothing has been written into the shared default
            // collection.
            SetValue(CategoryContainersProperty, new ObservableCollection<CategoryContainer>());
        }

        public ObservableCollection<CategoryContainer> CategoryContainers
        {
            get { return (ObservableCollection<CategoryContainer>)GetValue(CategoryContainersProperty); }
            set { SetValue(CategoryContainersProperty, value); }
        }

        /// <summary>
        /// Runs the base pass first, so an IControlInfoProvider item that is not a UIElement fails
        /// in the base cast before the NotSupportedException below is reached.
        /// </summary>
        protected override void GetItemInformation(object item)
        {
            base.GetItemInformation(item);

            // Fallback category used when an item neither provides one nor carries a MenuCategory
            // attached value.
            IntlText mainCategory = (IntlText)Intl.Text("Concept.Utils.Wpf.NavigationControlTree.Common", "Common");
            
            UIElement element = item as UIElement;
            if (element != null)
            {
                IControlInfoProvider iControlInfoProvider = item as IControlInfoProvider;

                if (iControlInfoProvider != null)
                {
                    // A provider's category always wins and is also written to the attached
                    // property, overwriting any value set in markup.
                    mainCategory = (IntlText)iControlInfoProvider.MenuCategory;
                    element.SetValue(NavigationControl.MenuCategoryProperty, mainCategory);
                }
                else
                {
                    // The as cast yields null for an unset property or a non-IntlText value, in
                    // which case the Common fallback stays.
                    var mainCat = element.GetValue(NavigationControl.MenuCategoryProperty) as IntlText;
                    if (mainCat != null)
                        mainCategory = mainCat;
                }

                bool categoryFound = false;
                foreach (CategoryContainer categoryContainer in CategoryContainers)
                {
                    // Categories match by value, not by reference: two IntlText objects with the
                    // same DefaultText and ItemCode share one container, even if created
                    // separately.
                    if (mainCategory.DefaultText == categoryContainer.Category.DefaultText && mainCategory.ItemCode == categoryContainer.Category.ItemCode)
                    {
                        categoryFound = true;
                        // Because the pass reruns on every generator event, this check keeps an
                        // element from being listed twice in its container.
                        if (!categoryContainer.Controls.Contains(element))
                            categoryContainer.Controls.Add(element);
                        break;
                    }
                }

                // The first item of an unseen category creates its container, so containers appear
                // in the order their first items are processed.
                if (!categoryFound)
                {
                    CategoryContainer newCategoryContainer = new CategoryContainer();
                    newCategoryContainer.Category = mainCategory;
                    newCategoryContainer.Controls = new List<UIElement>();
                    newCategoryContainer.Controls.Add(element);
                    CategoryContainers.Add(newCategoryContainer);
                }
            }
            else
                throw new NotSupportedException("The NavigationControlTree does not support Items that are not UIElement!");
        }
    }
}
