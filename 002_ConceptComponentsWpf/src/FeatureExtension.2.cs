/*
 * Ties WPF elements to the licensed features held by LicenseRepository in two ways. As a markup
 * extension, it turns a feature name into a bool, a Visibility or a converted value for the target
 * property, and sets that value again on the UI dispatcher whenever the allowed-feature collection
 * changes. As the FeaturedCommand attached property, it tracks Buttons, MenuItems and Grids in a
 * static list. On Loaded and on each AllowedFeaturesChanged event, it swaps their content between
 * the plain element and a marked grid that lays a lock icon over it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Collections.Specialized;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Concept.Utils;
using Concept.Utils.Wpf;
namespace Concept.Components.Wpf
{
    /// <summary>
    /// Permet d'afficher la valeur booléenne de la présence d'une fonctionnalité de contrat comme valeur d'une 
    /// propriété WPF.
    /// </summary>
    public class FeatureExtension : MarkupExtension
    {
        #region Properties

        /// <summary>
        /// Nom de la fonctionnalité.
        /// </summary>
        public string FeatureName { get; set; }
        /// <summary>
        /// Visibilité a utiliser si la fonctionnalité est absente.
        /// </summary>
        public Visibility VisibilityWhenNotValid { get; set; }
        /// <summary>
        /// Converteur de la valeur à utiliser lors de l'évaluation de la fonctionnalité.
        /// </summary>
        public IValueConverter Converter { get; set; }
        /// <summary>
        /// Culture avec le converteur à utiliser.
        /// </summary>
        public System.Globalization.CultureInfo ConverterCulture { get; set; }
        /// <summary>
        /// Paramètre a transmettre au convertisseur.
        /// </summary>
        public object ConverterParameter { get; set; }
        #endregion Properties

        /// <summary>
        /// Con structeur général.
        /// </summary>
        /// <param name="feature">Soit la Feature, soit son nom</param>
        public FeatureExtension(object feature)
        {
            // An Enum argument is stored by its ToString name, so a value named Printing becomes
            // "Printing"; that name is what IsAllowed is later queried with.
            if (feature is Enum)
                FeatureName = feature.ToString();
            else if (feature is string)
                FeatureName = (string)feature;
            else
                throw new Exception("The parameter 'feature' must be an Enum or a String");
            // Collapsed is the default for a missing feature; the two-argument constructor
            // overrides it after this one has run.
            VisibilityWhenNotValid = System.Windows.Visibility.Collapsed;
        }
            
        /// <summary>
        /// Constructeur avec visibilité.
        /// </summary>
        /// <param name="feature">Soit la Feature, soit son nom</param>
        public FeatureExtension(object feature, Visibility visibility) : this(feature)
            {
                VisibilityWhenNotValid = visibility;
            }

        /// <summary>
        /// Renvoie la valeur booléenne de la présence de la fonctionnalité.
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Mode design
            if (ConceptUtilsWpfUtils.IsDesignTime) return true;

            // Recherche de la cible
            IProvideValueTarget targetProvider = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // Inside a template the target is not yet a DependencyObject; returning the extension
            // itself lets WPF evaluate it again for each element built from the template.
            if (!(targetProvider.TargetObject is DependencyObject)) return this;
            FrameworkElement targetControl = (FrameworkElement)targetProvider.TargetObject;
            DependencyProperty targetProperty = (DependencyProperty)targetProvider.TargetProperty;

            // Suscribe to events
            LicenseRepository.Instance.AllowedFeatures.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
            {
                // With no running Application or dispatcher the change is dropped. Otherwise the
                // update is queued on the dispatcher, since a DependencyObject may only be changed
                // from the thread that owns it.
                if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                    {
                        // GetPropertyValue runs again when the queued call executes, so the value
                        // reflects the repository state at that moment.
                        targetControl.SetValue(targetProperty, GetPropertyValue(targetProperty));
                    }));
                }
            };

            // Return computed value
            return GetPropertyValue(targetProperty);
        }

        /// <summary>
        /// A converter takes priority and receives the bool from IsAllowed. Without one, only bool
        /// and Visibility targets get a value and any other property type gets null. Example: with
        /// default settings, a Visibility target gives Collapsed for a disallowed feature and
        /// Visible for an allowed one.
        /// </summary>
        private object GetPropertyValue(DependencyProperty targetProperty)
        {
            LicenseRepository repo = LicenseRepository.Instance;
            object result = null;
            if (Converter != null)
                result = Converter.Convert(repo.IsAllowed(FeatureName), targetProperty.PropertyType, ConverterParameter, ConverterCulture);
            else if (targetProperty.PropertyType == typeof(bool))
                result = repo.IsAllowed(FeatureName);
            else if (targetProperty.PropertyType == typeof(Visibility))
                result = repo.IsAllowed(FeatureName) ? Visibility.Visible : VisibilityWhenNotValid;

            return result;
        }

        #region FeaturedCommand attached property

        /// <summary>
        /// Utilisée pour gérer les boutons avec fonctionalités.
        /// </summary>
        public static readonly DependencyProperty FeaturedCommandProperty =
            DependencyProperty.RegisterAttached("FeaturedCommand", typeof(Enum), typeof(FeatureExtension), new UIPropertyMetadata(null, FeaturedCommandChanged));

        /// <summary>
        /// Elements that carry FeaturedCommand and are refreshed on feature changes; being static,
        /// the list is shared by every element and holds each one until its property is cleared or
        /// it unloads.
        /// </summary>
        private static readonly List<FrameworkElement> _elements = new List<FrameworkElement>();

        public static Enum GetFeaturedCommand(FrameworkElement target)
        {
            return (Enum)target.GetValue(FeaturedCommandProperty);
        }

        public static void SetFeaturedCommand(FrameworkElement target, Enum value)
        {
            target.SetValue(FeaturedCommandProperty, value);
        }
        /// <summary>
        /// Set once the static AllowedFeaturesChanged handler is attached, so that handler is added
        /// a single time however many elements set the property.
        /// </summary>
        static bool _isListingEvent = false;


        /// <summary>
        /// Marks a grid built by ManageContentNoFeature; the GetContent overloads look for this
        /// name to tell a lock wrapper from the element's own content.
        /// </summary>
        private const string GridElementName = "FeaturedGrid";

        private static void FeaturedCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (!_isListingEvent)
            {
                LicenseRepository.Instance.AllowedFeaturesChanged.Event += AllowedFeaturesChangedEvent;
                _isListingEvent = true;
            }
            FrameworkElement element = target as FrameworkElement;
            // Clearing the property removes the element from the list and detaches both lifecycle
            // handlers.
            if (e.OldValue != null && e.NewValue == null)
            {
                if (element != null && _elements.Contains(element))
                {
                    _elements.Remove(element);
                    element.Loaded -= Element_Loaded;
                    element.Unloaded -= Element_Unloaded;
                }
            }
            // Setting a value only registers the element; its content changes once Loaded fires or
            // the allowed features change. The Contains check stops an element from being added or
            // hooked twice.
            if (e.NewValue != null)
            {
                if (element != null && !_elements.Contains(element))
                {
                    _elements.Add(element);
                    element.Loaded += Element_Loaded;
                    element.Unloaded += Element_Unloaded;
                }
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load applies the current feature state again, so the content matches the
            // licence when the element appears.
            UpdateFeatureState((FrameworkElement)sender);
        }

        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading drops the element from the list so feature changes no longer reach it; its
            // Loaded and Unloaded handlers stay attached, so the next Loaded still updates its
            // content.
            _elements.Remove((FrameworkElement)sender);
        }

        private static void AllowedFeaturesChangedEvent(object sender, EventArgs e)
        {
            // The refresh is queued through ConceptUtilsWpfUtils.BeginInvoke and walks every
            // element listed when it runs.
            ConceptUtilsWpfUtils.BeginInvoke(() => { foreach (FrameworkElement element in _elements) { UpdateFeatureState(element); } });
        }

        private static void UpdateFeatureState(FrameworkElement element)
        {
            Enum feature = GetFeaturedCommand(element);

            // At most one of these tests matches, since none of the three types derives from
            // another; any other element type is left unchanged.
            if (element is Button) ManageButton((Button)element, feature);
            if (element is MenuItem) ManageMenuItem((MenuItem)element, feature);
            if (element is Grid) ManageGrid((Grid)element, feature);
        }

        private static Grid ManageContentNoFeature(UIElement content)
        {
            // The wrapper holds the original content at index 0 and the lock image at index 1; the
            // GetContent overloads rely on index 0 to unwrap it.
            Grid element = new Grid();
            element.Name = GridElementName;
            // The content arrives already detached from its former parent, which the GetContent
            // overloads take care of before this call.
            element.Children.Add((UIElement)content);

            Image image = new Image();
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/Concept.Components.Wpf;component/Images/Lock.ico");
            bitmap.EndInit();
            // The image is fixed at 16 by 16 and pinned to the bottom-right, so it lies over the
            // content in the same grid cell.
            image.Width = 16;
            image.Height = 16;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            image.Source = bitmap;
            // The new grid is not in any tree yet, so this style can only come from
            // application-level resources, and FindResource throws if the key is missing.
            image.Style = (Style)element.FindResource("BaseColoredImageStyle");
            element.Children.Add(image);

            return element;

        }

        private static void ManageButton(Button button, Enum feature)
        {
            FrameworkElement parent = button.Parent as FrameworkElement;

            // When allowed, any lock wrapper is removed and the plain content put back. When not
            // allowed, the tooltip goes on the button's parent if that parent is a
            // FrameworkElement, and the content is wrapped with the lock image.
            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                button.Content = GetContent(button);
            }
            else
            {
                // IntlText takes a resource key and a default format whose {0} receives the
                // feature value.
                if (parent != null) parent.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip", "This functionality require the feature \"{0}\"", feature);
                // GetContent unwraps an existing marker grid first, so repeated updates never nest
                // one lock wrapper inside another.
                button.Content = ManageContentNoFeature(GetContent(button));
            }
        }

        private static UIElement GetContent(Button button)
        {
            UIElement content;
            // Si le bouton est déjà marqué
            Grid bgrid = button.Content as Grid;
            if (bgrid != null && bgrid.Name == GridElementName)
            {
                // The original content is taken from index 0 and the grid emptied, which frees it
                // from its logical parent; WPF refuses to place an element that still has a
                // parent.
                content = bgrid.Children[0];
                bgrid.Children.Clear();
            }
            else
                content = button.Content as UIElement;

            // Content is cleared for the same reason, detaching the returned element from the
            // button before the caller places it again.
            button.Content = null;
            return content;
        }

        private static void ManageMenuItem(MenuItem item, Enum feature)
        {
            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                Grid mgrid = item.Icon as Grid;
                if (mgrid != null)
                {
                    // The first child becomes the icon again; the grid is emptied first so that
                    // child has no parent left.
                    UIElement content = mgrid.Children[0];
                    mgrid.Children.Clear();
                    item.Icon = content;
                }
                item.ToolTip = null;
            }
            else
            {
                item.Icon = ManageContentNoFeature(GetContent(item));
                // Unlike ManageButton, the tooltip here sits on the menu item itself, and it is
                // reset to null once the feature is allowed.
                item.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip", "This functionality require the feature \"{0}\"", feature);
            }
        }

        private static UIElement GetContent(MenuItem item)
        {
            UIElement content;
            // Si l'élément est déjà marqué
            Grid bgrid = item.Icon as Grid;
            if (bgrid != null && bgrid.Name == GridElementName)
            {
                content = bgrid.Children[0];
                bgrid.Children.Clear();
            }
            else
                content = item.Icon as UIElement;

            item.Icon = null;
            return content;
        }

        private static void ManageGrid(Grid grid, Enum feature)
        {
            // The grid must hold one element: its own content or, after a locked update, the
            // marker grid wrapping it. Example: content C when locked becomes the single child
            // W(C, lock); a later allowed update unwraps W and adds C back, again one child.
            if (grid.Children.Count > 1) throw new Exception("Only single content grid is allowed.");

            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                grid.ToolTip = null;
                grid.Children.Add(GetContent(grid));
            }
            else
            {
                grid.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip", "This functionality require the feature \"{0}\"", feature);
                grid.Children.Add(ManageContentNoFeature(GetContent(grid)));
            }
        }

        private static UIElement GetContent(Grid grid)
        {
            UIElement content;
            // Si l'élément est déjà marqué
            Grid bgrid = grid.Children[0] as Grid;
            if (bgrid != null && bgrid.Name == GridElementName)
            {
                content = bgrid.Children[0];
                bgrid.Children.Clear();
            }
            else
                content = grid.Children[0];

            // All children are removed so the caller can add the single returned element back.
            grid.Children.Clear();
            return content;
        }

        #endregion FeaturedCommand attached property
    }
}
