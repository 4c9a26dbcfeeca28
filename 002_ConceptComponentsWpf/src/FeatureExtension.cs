using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Concept.Utils.Wpf;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Provides a property value depending on whether a licensed feature is allowed
    /// </summary>

    public class FeatureExtension : MarkupExtension
    {

        /// <summary>
        /// Name that marks the wrapper grid built around locked content, so later updates can find
        /// and unwrap it instead of nesting wrappers.
        /// </summary>
        private const string GridElementName = "FeaturedGrid";

        #region Fields

        /// <summary>
        /// Featured Command DependencyProperty
        /// </summary>
        public static readonly DependencyProperty FeaturedCommandProperty =
            DependencyProperty.RegisterAttached("FeaturedCommand", typeof(Enum), typeof(FeatureExtension),
                new UIPropertyMetadata(null, FeaturedCommandChanged));

        /// <summary>
        /// List of all elements that have Featured Command as designated prop
        /// </summary>
        private static readonly List<FrameworkElement> _elements = new List<FrameworkElement>();

        /// <summary>
        /// Flag indicating if we are already listening to the commands events
        /// </summary>
        private static bool _isListingEvent;

        #endregion


        #region Constructors

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="feature">The feature, as an Enum or a String</param>
        public FeatureExtension(object feature)
        {
            // An enum is kept by its ToString name, so both forms end up as the same string key.
            if (feature is Enum)
            {
                FeatureName = feature.ToString();
            }
            else if (feature is string)
            {
                FeatureName = (string)feature;
            }
            else
            {
                throw new Exception("The parameter 'feature' must be an Enum or a String");
            }

            // By default the target is hidden entirely when the feature is not allowed.
            VisibilityWhenNotValid = Visibility.Collapsed;
        }

        /// <summary>
        /// Additional Ctor
        /// </summary>
        /// <param name="feature">The feature</param>
        /// <param name="visibility">The visibility if the feature is not allowed</param>
        public FeatureExtension(object feature, Visibility visibility)
            : this(feature)
        {
            VisibilityWhenNotValid = visibility;
        }

        #endregion

        #region Properties

        public string FeatureName { get; set; }

        public Visibility VisibilityWhenNotValid { get; set; }

        /// <summary>
        /// Gets or sets the binding converter to use
        /// </summary>
        /// <value>The binding converter to use</value>
        public IValueConverter Converter { get; set; }

        /// <summary>
        /// Gets or sets the culture to use when resolving the 
        /// binding converter
        /// </summary>
        /// <value>The Ciulture to use</value>
        public CultureInfo ConverterCulture { get; set; }

        /// <summary>
        /// Gets or sets the optional parameter to pass to the 
        /// binding converter
        /// </summary>
        /// <value>The converter's optional parameter</value>
        public object ConverterParameter { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Provides the value depending on whether the feature is allowed
        /// </summary>
        /// <param name="serviceProvider">The service provider</param>
        /// <returns>
        /// The provided value
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // In the designer the value is always true, whatever the target property type.
            if (ConceptUtilsWpfUtils.IsDesignTime)
                return true; // force design time true
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // When the target is not a dependency object, as inside a template, the extension
            // itself is returned so WPF applies it later.
            if (!(service.TargetObject is DependencyObject))
                return this;

            // The target must be a FrameworkElement. Any other DependencyObject throws on this
            // cast.
            FrameworkElement targetControl = (FrameworkElement)service.TargetObject;
            DependencyProperty targetProperty = (DependencyProperty)service.TargetProperty;
            // Each provided value adds its own handler. Every change to the allowed set
            // re-evaluates the property and writes it through the dispatcher.
            LicenseRepository.Instance.AllowedFeatures.CollectionChanged += (sender, e) =>
            {
                // No update is scheduled when there is no running application or dispatcher.
                if(System.Windows.Application.Current!=null && Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                    {
                        targetControl.SetValue(targetProperty, GetPropertyValue(targetProperty));
                    });
                }
                
            };

            return GetPropertyValue(targetProperty);
        }

        /// <summary>
        /// Gets the value of the feature
        /// </summary>
        /// <param name="targetProperty">The target property</param>
        /// <returns>value of the feature</returns>
        private object GetPropertyValue(DependencyProperty targetProperty)
        {
            LicenseRepository crypto = LicenseRepository.Instance;
            object propertyValue = null;

            // A converter takes precedence. It receives the bool result and decides the value for
            // any property type. Without one, only bool and Visibility targets get a value, and
            // others get null.
            if (Converter != null)
            {
                propertyValue = Converter.Convert(crypto.IsAllowed(FeatureName),
                    targetProperty.PropertyType, ConverterParameter, ConverterCulture);
            }
            else if (targetProperty.PropertyType == typeof(bool))
            {
                propertyValue = crypto.IsAllowed(FeatureName);
            }
            else if (targetProperty.PropertyType == typeof(Visibility))
            {
                // Example: when the feature is not allowed, the default gives Collapsed, while
                // passing Visibility.Hidden to the second constructor keeps the layout space.
                propertyValue = crypto.IsAllowed(FeatureName) ? Visibility.Visible : VisibilityWhenNotValid;
            }

            return propertyValue;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the command
        /// </summary>
        /// <param name="target">The target</param>
        /// <returns></returns>
        public static Enum GetFeaturedCommand(FrameworkElement target)
        {
            return (Enum)target.GetValue(FeaturedCommandProperty);
        }

        public static void SetFeaturedCommand(FrameworkElement target, Enum value)
        {
            target.SetValue(FeaturedCommandProperty, value);
        }

        /// <summary>
        /// Setting a feature registers the element so its state is applied on Loaded and on feature
        /// changes. Clearing the feature deregisters it.
        /// </summary>
        private static void FeaturedCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The static handler is added only once, however many elements use the property.
            if (!_isListingEvent)
            {
                // We have to listen to this event only one time
                LicenseRepository.Instance.AllowedFeaturesChanged.Event += AllowedFeaturesChangedEvent;
                _isListingEvent = true;
            }

            FrameworkElement element = target as FrameworkElement;

            // On old value unsubscribe event
            if ((e.OldValue != null) && (e.NewValue == null))
            {
                if ((element != null) && _elements.Contains(element))
                {
                    _elements.Remove(element);

                    element.Loaded -= Element_Loaded;
                    element.Unloaded -= Element_Unloaded;
                }
            }

            // The Contains check keeps out duplicate entries and doubled handlers when the value
            // changes again.
            if ((e.NewValue != null) && (element != null) && (!_elements.Contains(element)))
            {
                _elements.Add(element);

                element.Loaded += Element_Loaded;
                element.Unloaded += Element_Unloaded;
            }

        }

        /// <summary>
        /// The Loaded event of the element
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            // State is applied on Loaded rather than when the property is set, so the element's
            // content and parent are in place.
            UpdateFeatureState((FrameworkElement)sender);
        }

        /// <summary>
        /// The Unloaded event of the element
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private static void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops updating this element on feature changes. Its Loaded and Unloaded handlers
            // stay attached.
            _elements.Remove((FrameworkElement)sender);
        }

        /// <summary>
        /// Allowed features changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private static void AllowedFeaturesChangedEvent(object sender, EventArgs e)
        {
            // Updates are queued through BeginInvoke because the elements are UI objects. The list
            // is read when the queued call runs, not when the event fires.
            ConceptUtilsWpfUtils.BeginInvoke(() =>
            {
                // Iterate on all elements
                foreach (FrameworkElement element in _elements)
                {
                    UpdateFeatureState(element);
                }
            });
        }

        /// <summary>
        /// Update the featured element state
        /// </summary>
        /// <param name="element">The element</param>
        private static void UpdateFeatureState(FrameworkElement element)
        {
            // ask the license repository for each element if the command is allowed
            Enum command = GetFeaturedCommand(element);

            // Only Button, MenuItem and Grid are handled. Other registered elements are left
            // unchanged.
            Button button = element as Button;
            if (button != null)
                ManageButton(button, command);

            MenuItem item = element as MenuItem;
            if (item != null)
                ManageMenuItem(item, command);

            Grid grid = element as Grid;
            if (grid != null)
                ManageGrid(grid, command);

        }


        /// <summary>
        /// Wraps the content in a named grid with a 16x16 lock icon at the bottom right. The
        /// content stays the first child, which the GetContent methods rely on.
        /// </summary>
        private static Grid ManageContentNoFeature(UIElement content)
        {
            Grid grid = new Grid();
            grid.Name = GridElementName;
            grid.Children.Add(content);
            Image newContent = new Image();
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.UriSource = new System.Uri("pack://application:,,,/Concept.Components.Wpf;component/Images/Lock.ico");
            imageSource.EndInit();
            newContent.Width = 16;
            newContent.Height = 16;
            newContent.HorizontalAlignment = HorizontalAlignment.Right;
            newContent.VerticalAlignment = VerticalAlignment.Bottom;
            newContent.Source = imageSource;
            // The new grid has no parent, so the lookup falls back to application resources. A
            // missing style makes FindResource throw.
            newContent.Style = (Style)grid.FindResource("BaseColoredImageStyle");
            grid.Children.Add(newContent);
            return grid;
        }

        private static void ManageButton(Button button, Enum feature)
        {
            var parentUIElement = button.Parent as FrameworkElement;
            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                // Setting the unwrapped content back removes any lock wrapper left from an earlier
                // denied state.
                button.Content = GetContent(button);
            }
            else
            {
                // The tooltip is set on the parent, not on the button. Without a FrameworkElement
                // parent no tooltip is shown.
                if (parentUIElement != null)
                {
                    parentUIElement.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip",
                    "This functionality require the feature \"{0}\"",
                    feature);
                }

                // GetContent unwraps first, so repeated denials never nest lock grids.
                button.Content = ManageContentNoFeature(GetContent(button));
            }
        }

        /// <summary>
        /// Returns the original content, unwrapped from a lock grid if present, and detaches it
        /// from the button. A WPF element can have only one parent, so it must be detached before
        /// it is re-placed.
        /// </summary>
        private static UIElement GetContent(Button button)
        {
            UIElement intialContent;
            Grid content = button.Content as Grid;
            if (content != null && content.Name == GridElementName)
            {
                intialContent = content.Children[0];
                content.Children.Clear();
            }
            else
            {
                // Content that is not a UIElement, such as plain text, is shown by a ContentPresenter.
                intialContent = button.Content as UIElement ?? new ContentPresenter { Content = button.Content };
            }
            button.Content = null;
            return intialContent;
        }

        private static void ManageMenuItem(MenuItem item, Enum feature)
        {

            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                // When the icon is a grid, it is replaced by the grid's first child.
                Grid content = item.Icon as Grid;
                if (content != null)
                {
                    UIElement intialContent = content.Children[0];
                    content.Children.Clear();
                    item.Icon = intialContent;

                }
                item.ToolTip = null;
            }
            else
            {
                item.Icon = ManageContentNoFeature(GetContent(item));
                // The feature is passed as the format argument of the tooltip text.
                item.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip",
                    "This functionality require the feature \"{0}\"", feature);
            }
        }

        private static UIElement GetContent(MenuItem item)
        {
            UIElement iconContent;
            Grid content = item.Icon as Grid;
            if (content != null && content.Name == GridElementName)
            {
                iconContent = content.Children[0];
                content.Children.Clear();
            }
            else
            {
                // A missing icon becomes an empty ContentPresenter, so the lock grid keeps a first child.
                iconContent = item.Icon as UIElement ?? new ContentPresenter { Content = item.Icon };
            }
            item.Icon = null;
            return iconContent;
        }

        /// <summary>
        /// The grid must hold a single child, either its content or the lock wrapper. More than one
        /// throws here.
        /// </summary>
        private static void ManageGrid(Grid grid, Enum feature)
        {
            if (grid.Children.Count > 1)
            {
                throw new Exception("Only single content grid is allowed.");
            }

            if (LicenseRepository.Instance.IsAllowed(feature))
            {
                grid.ToolTip = null;
                // The content is always detached and added back, so the child count stays at one
                // after each update.
                grid.Children.Add(GetContent(grid));
            }
            else
            {
                grid.ToolTip = new IntlText("Concept.Components.Wpf.ApplicationFunctionCommandLicensed.Tooltip",
                    "This functionality require the feature \"{0}\"", feature);
                grid.Children.Add(ManageContentNoFeature(GetContent(grid)));
            }

        }

        /// <summary>
        /// Same unwrapping as for buttons, applied to the grid's first child. All children are
        /// removed before returning.
        /// </summary>
        private static UIElement GetContent(Grid grid)
        {
            UIElement iconContent;
            Grid content = grid.Children[0] as Grid;
            if (content != null && content.Name == GridElementName)
            {
                iconContent = content.Children[0];
                content.Children.Clear();
            }
            else
            {
                iconContent = grid.Children[0];
            }
            grid.Children.Clear();
            return iconContent;
        }
        #endregion
    }
}
