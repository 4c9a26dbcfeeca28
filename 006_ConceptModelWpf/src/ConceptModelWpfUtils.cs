/*
 * Chooses and builds WPF views and editors for concept model elements and their properties,
 * supplies their icons and default list display templates, and drives adding, inserting, moving,
 * cloning and deleting elements in concept lists. GetView asks an element for its own control
 * first; otherwise GetDefaultView builds a binding to the element and goes through
 * RetrievePropertyEditor or RetrieveTypeEditor. If no view attribute or plugin matches the
 * subject, RetrieveDefaultPropertyEditor picks an editor from the value's type. Editor parameters
 * and bindings are then set by reflection from the view-property attributes. Creating an element
 * in a list may open a factory selection dialog, then opens the property editor, and removes the
 * element again if editing is cancelled. Templates, the resource dictionary and vector images are
 * static caches that fill on first use and are shared by every caller.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Concept.Utils;
using Concept.Utils.Wpf; 
using System.Windows.Data;
using System.Reflection;
using System.IO;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using Microsoft.Win32;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Static extension class. Its private static fields are caches that are filled once and then
    /// reused for the rest of the process.
    /// </summary>
    public static class ConceptModelWpfUtils
    {
        #region Subject

        /// <summary>
        /// Constant for the Overview subject.
        /// </summary>
        public const string SubjectOverview = "Overview";

        /// <summary>
        /// Constant for the Preview subject.
        /// </summary>
        public const string SubjectPreview = "Preview";

        /// <summary>
        /// Constant for the Manager subject.
        /// </summary>
        public const string SubjectManager = "Manager"; 

        #endregion

        #region ConceptListDefaultDataTemplates

        /// <summary>
        /// Backing list for ConceptObjectListDefaultListTemplates. It stays null until that
        /// property is first read, which fills it with the large-icon template and then the
        /// small-icon template.
        /// </summary>
        private static ObservableCollection<ConceptListTemplate> _conceptObjectListDefaultDataTemplates;
        /// <summary>
        /// Loaded once from the XAML resource on first access through
        /// ConceptListDefaultDataTemplatesResourceDictionary. Both icon templates read their item
        /// template and panel template from it.
        /// </summary>
        private static ResourceDictionary _resourceDictionary;
         
        /// <summary>
        /// Built on the first read of SmallIconDataTemplate or LargeIconDataTemplate. The same
        /// instances are returned on every later read, and they are the ones placed in the default
        /// template list.
        /// </summary>
        private static ConceptListTemplate _smallIconDataTemplate;
        private static ConceptListTemplate _largeIconDataTemplate;
        #endregion

        #region PropertyGrid properties names (SmallImagePropertyName, LargeImagePropertyName, DetailsPropertyName) 
        /// <summary>
        /// Property name of Details property used for grid presentation of concept list
        /// </summary>
        public const string DetailsPropertyName = "Details";

        /// <summary>
        /// Property name of SmallImage property used for grid presentation of concept list
        /// </summary>
        public const string SmallImagePropertyName = "SmallImage";

        /// <summary>
        /// Property name of LargeImage property used for grid presentation of concept list
        /// </summary>
        public const string LargeImagePropertyName = "LargeImage";
        #endregion

        #region ComceptElement Utils
        
        /// <summary>
        /// Edit properties of a ConceptElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="creating"></param>
        /// <returns>true if the properties have been edited</returns>
        public static bool EditProperties(this ConceptElement element, bool creating = false)
        {
            FrameworkElement editor = element.GetView();
            if (editor != null)
            {
                // The element is serialized and its name saved separately before the modal dialog
                // opens, because the editor may change the live element while it is open. The name
                // is reassigned after ReadFrom when rolling back.
                string xml = element.ToString();
                string name = element.Name;
                // Only an explicit true counts as accepted. Both false and null take the cancel
                // path.
                bool? returnResult = ModalHelper.Show(editor, Intl.Text("Concept.Model.Wpf.ConceptModelWpfUtils.Properties", "Properties"), false, true);

                if (returnResult == true)
                {
                    return true;
                }
                else
                {
                    // If we are not creating, we want to reset the items if the operation is cancelled
                    if (!creating)
                    {
                        // Rolls the element back by reading the captured text into it through an
                        // XmlDataStore. All factories reachable from the element are supplied, so
                        // nested children can be recreated.
                        XmlDataStore dataStore = new XmlDataStore();
                        dataStore.Xml = xml;
                        element.ReadFrom(dataStore, ConceptModelUtils.AllConceptFactories(element), null);
                        element.Name = name;
                    }

                    // When creating, no rollback is done here. The calling add method removes the
                    // new element from its list instead.
                    return false;
                }
            }
            // No editor was found, so no dialog was shown and the element is untouched. True is
            // still returned, so creation callers keep the new element.
            return true;
        }

        /// <summary>
        /// Get View of an element for a particular Subject.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="subject"></param>
        /// <returns></returns>
        public static FrameworkElement GetView(this ConceptElement element, string subject="")
        {
            try
            {
                // Runs on every call before any resolution. RetrieveTypeEditor later queries the
                // same PluginClassManager for plugin editors.
                PluginClassManager.SynchronizeWithLoadedAssembly();

                // Resolution order is fixed. An element that supplies its own edit control wins
                // over one that supplies subject views, which wins over the attribute- and
                // type-based default view. The subject is used only by the last two.
                if (element is IConceptEditorProvider)
                {
                    // Ignore subject
                    return (element as IConceptEditorProvider).EditControl;
                }
                if (element is IConceptViewProvider)
                {
                    return (element as IConceptViewProvider).GetView(subject);
                }
                return element.GetDefaultView(subject);
            }
            catch (Exception ex)
            {
                // Any exception thrown while building a view is caught here and turned into an
                // error editor that shows it. This includes the NotSupportedException and the
                // unknown-type Exception from the Retrieve methods, so callers receive a control
                // rather than the exception.
                return new ConceptElementErrorEditor() { Exception = ex };
            }
        }

        /// <summary>
        /// Get Default View of an element for a particular Subject.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="subject"></param>
        /// <returns></returns>
        public static FrameworkElement GetDefaultView(this ConceptElement element, string subject="")
        {
            // A binding with an empty path and the element as its source targets the element
            // object itself, not one of its members.
            Binding valueBinding = new Binding();
            valueBinding.Source = element;
            valueBinding.Path = new PropertyPath("");

            // When the element sits in a container, the container property that holds it is looked
            // up. That way, view, view-property and physical-unit attributes declared on that
            // property take part. Without a container or a matching property, only the element's
            // type is consulted.
            if (element.Container != null)
            {
                PropertyInfo propertyInfo = ConceptContainer.GetPropertyInfo(element.Container.GetType(), element);
                if (propertyInfo != null)
                {
                    return RetrievePropertyEditor(element, propertyInfo, element.DisplayName, valueBinding, subject);
                }
            }
            // returnDefaultIfNull keeps its default of true here. A type with no matching view
            // attribute or plugin therefore falls through to RetrieveDefaultPropertyEditor.
            return RetrieveTypeEditor(element.GetType(), element.DisplayName, valueBinding, subject);
        }
        #endregion

        #region Image

        /// <summary>
        /// Cache of vector images keyed by resource name. Only successful lookups are stored, so a
        /// name missing from the application resources is searched again on every request. Entries
        /// are never removed.
        /// </summary>
        private static Dictionary<string, ImageSource> _vectorImages = new Dictionary<string, ImageSource>();

        /// <summary>
        /// Get Image source representing an element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ImageSource SmallImage(this ConceptElement element)
        {
            // An element that supplies its own images is asked directly. Otherwise the image comes
            // from its factory, which reads the image attributes of the factory's Type.
            if (element is IConceptImageProvider)
                // Ignore subject
                return ((IConceptImageProvider)element).SmallImage;
            return element.Factory.SmallImage();
        }

        /// <summary>
        /// Get Image source representing an element.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ImageSource LargeImage(this ConceptElement element)
        {
            if (element is IConceptImageProvider)
                // Ignore subject
                return ((IConceptImageProvider)element).LargeImage;
            return element.Factory.LargeImage();
        }

        /// <summary>
        /// Get Image source representing a factory.
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        public static ImageSource SmallImage(this ConceptFactory factory)
        {
            // Falls back to the generic ConceptElement 16x16 picture when neither a vector image
            // nor a small-image attribute yields one. LargeImage does the same with the 32x32
            // picture.
            var image = GetImage(factory.Type, false);
            if (image == null)
            {
                image = new BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(ConceptElement), "Images/ConceptElement16x16.png"));
            }
            return image;
        }

        /// <summary>
        /// Get Image source representing a factory.
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        public static ImageSource LargeImage(this ConceptFactory factory)
        {
            var image = GetImage(factory.Type, true);
            if (image == null)
            {
                image = new BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(ConceptElement), "Images/ConceptElement32x32.png"));
            }
            return image;
        }

        private static ImageSource GetImage(Type type, bool large)
        {
            // Both lookups run with inherited attributes included, so attributes on parent classes
            // count as well, as the exception message says.
            ImageSource vectorImage = GetAttributeVectorImage(type);
            ImageSource image = GetAttributeImage(type, large);

            // Vector only returns the vector image. Bitmap only, or neither, returns the bitmap
            // result, which may be null and is then replaced by the callers' default. Both present
            // throws. Only the bitmap of the requested size is checked: a class with a vector
            // attribute and only a large bitmap attribute gets its vector image from SmallImage
            // but an exception from LargeImage.
            if (vectorImage != null)
            {
                if (image == null)
                {
                    return vectorImage;
                }
                else
                {
                    throw new NotSupportedException("Attributes ConceptSmallImage or ConceptLargeImage cannot be used at the same time as ConceptVectorImage."
                    + "Please check the attributes on your class " + type.ToString() + "or its parent classes.");
                }
            }
            return image;
        }
        #endregion

        #region Details

        /// <summary>
        /// Get details of the element factory.
        /// </summary>
        /// <param name="factory"></param>
        /// <returns></returns>
        public static IntlText Details(this ConceptFactory factory)
        {
            return factory.Details;
        }

        /// <summary>
        /// Get details of the element factory.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static IntlText Details(this ConceptElement element)
        {
            // Elements report their factory's details; nothing is read from the element itself.
            return element.Factory.Details;
        }
        #endregion

        #region GetImage
        /// <summary>
        /// Get Edit Control of the element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static FrameworkElement EditControl(this ConceptElement element)
        {
            // Same as GetView with the default empty subject.
            return element.GetView();
        }

        /// <summary>
        /// Get Image of an element
        /// </summary>
        /// <param name="type"></param>
        /// <param name="large"></param>
        /// <returns></returns>
        public static BitmapImage GetAttributeImage(Type type, bool large)
        {
            // The attribute filter means every enumerated item is an ImageAttribute. The first one
            // whose size kind matches the large flag wins, and null means no attribute of that
            // size exists.
            foreach (ImageAttribute attr in type.GetCustomAttributes(typeof(ImageAttribute), true))
            {
                if ((attr is ConceptSmallImageAttribute && large == false)
                    || (attr is ConceptLargeImageAttribute && large == true))
                    return attr.GetImage();
            }
            return null;
        }

        /// <summary>
        /// Get Image of an element
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static ImageSource GetAttributeVectorImage(Type type)
        {
            // Only the first vector-image attribute in the returned array is used; any others are
            // ignored.
            object[] attributes = type.GetCustomAttributes(typeof(ConceptVectorImageAttribute), true);
            if (attributes.Count() > 0)
            {
                return (attributes[0] as ConceptVectorImageAttribute).GetImage();
            }
            return null;
        }

        /// <summary>
        /// Get Image from path 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ImageSource GetImage(string path)
        {
            // The path is resolved by ConceptUtilsWpfUtils.GetUri against the ConceptModelWpfUtils
            // type. A new BitmapImage is created on every call. The command icons below are loaded
            // through this overload.
            return new BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(ConceptModelWpfUtils), path));
        }

        /// <summary>
        /// Get Image from ConceptVectorImageAttribute
        /// </summary>
        /// <param name="imageAttr"></param>
        /// <returns></returns>
        public static ImageSource GetImage(this ConceptVectorImageAttribute imageAttr)
        {
            ImageSource image = null;

            if (_vectorImages.ContainsKey(imageAttr.ResourceName))
            {
                image = _vectorImages[imageAttr.ResourceName];
            }

            else
            {
                // Looked up in the current application's resources through
                // ResourceHelpers.FindResource. A result that is not an ImageSource becomes null
                // through the as-cast and is not cached.
                image = ResourceHelpers.FindResource(Application.Current.Resources, imageAttr.ResourceName) as ImageSource;
                if (image != null)
                {
                    _vectorImages[imageAttr.ResourceName] = image;
                }
            }

            return image;
        }
        #endregion

        #region ConceptListTemplates
        public static ObservableCollection<ConceptListTemplate> ConceptObjectListDefaultListTemplates
        {
            get
            {
                // The field is assigned before initialization because
                // InitializeConceptObjectListDefaultDataTemplates adds to the field directly.
                // Swapping these two lines would make it dereference null.
                if (_conceptObjectListDefaultDataTemplates == null)
                {
                    _conceptObjectListDefaultDataTemplates = new ObservableCollection<ConceptListTemplate>();
                    InitializeConceptObjectListDefaultDataTemplates();
                }
                return _conceptObjectListDefaultDataTemplates;
            }
        }
        public static ConceptListTemplate SmallIconDataTemplate
        {
            get
            {
                // The first read builds the template from keys in the shared resource dictionary.
                // The as-casts give null item or panel templates if a key is missing or holds
                // another type; nothing here checks for that.
                if (_smallIconDataTemplate == null)
                {
                    _smallIconDataTemplate = new ConceptListTemplate();
                    _smallIconDataTemplate.DisplayName = new IntlText("", "Small icons");
                    _smallIconDataTemplate.ItemTemplate = ConceptListDefaultDataTemplatesResourceDictionary["ConceptListSmallIconItemTemplate"] as DataTemplate;
                    _smallIconDataTemplate.ItemsPanelTemplate = ConceptListDefaultDataTemplatesResourceDictionary["ConceptListSmallIconItemsPanelTemplate"] as ItemsPanelTemplate;
                    Image image = new Image();
                    image.Source = new BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(ConceptModelWpfUtils), "Images/MenuListDataTemplate.png"));
                    _smallIconDataTemplate.Icon = image;
                }
                return _smallIconDataTemplate;
            }
        }

        public static ConceptListTemplate LargeIconDataTemplate
        {
            get
            {
                if (_largeIconDataTemplate == null)
                {
                    _largeIconDataTemplate = new ConceptListTemplate();
                    _largeIconDataTemplate.DisplayName = new IntlText("", "Large Icons");
                    _largeIconDataTemplate.ItemTemplate = ConceptListDefaultDataTemplatesResourceDictionary["ConceptListLargeIconItemTemplate"] as DataTemplate;
                    _largeIconDataTemplate.ItemsPanelTemplate = ConceptListDefaultDataTemplatesResourceDictionary["ConceptListLargeIconItemsPanelTemplate"] as ItemsPanelTemplate;
                    Image image = new Image();
                    image.Source = new BitmapImage(ConceptUtilsWpfUtils.GetUri(typeof(ConceptModelWpfUtils), "Images/MenuIconDataTemplate.png"));
                    _largeIconDataTemplate.Icon = image;
                }
                return _largeIconDataTemplate;
            }
        }

        public static void AddConceptDataTemplates(ConceptListTemplate template)
        {
            // Prevents duplicates, so adding the same template twice leaves one entry. Reading the
            // property also creates the default templates first, so added templates always come
            // after the large-icon and small-icon ones.
            if (!ConceptObjectListDefaultListTemplates.Contains(template))
            {
                ConceptObjectListDefaultListTemplates.Add(template);
            }
        }

        private static void InitializeConceptObjectListDefaultDataTemplates()
        {
            // This order sets the display order: large icons first, then small icons.
            _conceptObjectListDefaultDataTemplates.Add(LargeIconDataTemplate);
            _conceptObjectListDefaultDataTemplates.Add(SmallIconDataTemplate);
        }

        private static ResourceDictionary ConceptListDefaultDataTemplatesResourceDictionary
        {
            get
            {
                // Setting Source makes the dictionary load the XAML from the component pack URI of
                // the Concept.Model.Wpf assembly. This happens once, and both icon templates reuse
                // the result.
                if (_resourceDictionary == null)
                {
                    _resourceDictionary = new ResourceDictionary();
                    _resourceDictionary.Source = new Uri("/Concept.Model.Wpf;component/ConceptListDisplayer/ConceptListDefaultDataTemplates.xaml", UriKind.RelativeOrAbsolute);
                }
                return _resourceDictionary;
            }
        }
        #endregion

        #region ConceptDynamicList and ConceptStaticList

        /// <summary>
        /// Add to the list. This method display a dialog if we need to select an element.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="factories"></param>
        /// <param name="canEdit"></param>
        /// <param name="index">-1 if not a special position inthe list</param>
        /// <returns></returns>
        public static ConceptElement AddInConceptDynamicList(this ConceptDynamicList list, ConceptFactories factories, bool canEdit = true, int index = -1)
        {
            return list.AddInConceptDynamicList(false, factories, canEdit, index);
        }

        /// <summary>
        /// Add to the list. This method display a dialog if we need to select an element.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="factories"></param>
        /// <param name="width">width of the window to add</param>
        /// <param name="height">height of the window to add</param>
        /// <param name="canEdit"></param>
        /// <param name="index">-1 if not a special position inthe list</param>
        /// <returns></returns>
        public static ConceptElement AddInConceptDynamicList(this ConceptDynamicList list, ConceptFactories factories, double width, double height, bool canEdit = true, int index = -1)
        {
            return list.AddInConceptDynamicList(false, factories, width, height, canEdit, index);
        }

        /// <summary>
        /// Add to the list. This method display a dialog if we need to select an element.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="isCategorized"></param>
        /// <param name="factories"></param>
        /// <param name="canEdit"></param>
        /// <param name="index">-1 if not a special position inthe list</param>
        /// <returns></returns>
        public static ConceptElement AddInConceptDynamicList(this ConceptDynamicList list, bool isCategorized, ConceptFactories factories, bool canEdit = true, int index = -1)
        {
            // Every overload ends in the full one. 500 and 250 are the default width and height
            // passed to the selection dialog.
            return list.AddInConceptDynamicList(isCategorized, factories, 500, 250, canEdit, index);
        }

        /// <summary>
        /// Add to the list. This method display a dialog if we need to select an element.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="isCategorized"></param>
        /// <param name="factories"></param>
        /// <param name="width">width of the window to add</param>
        /// <param name="height">height of the window to add</param>
        /// <param name="canEdit"></param>
        /// <param name="index">-1 if not a special position inthe list</param>
        /// <returns></returns>
        public static ConceptElement AddInConceptDynamicList(this ConceptDynamicList list, bool isCategorized, ConceptFactories factories, double width, double height, bool canEdit = true, int index = -1)
        {
            ConceptFactory factory;

            // The dialog is skipped only when exactly one factory is offered and the list allows
            // auto-selection. With zero factories, the dialog still opens, with nothing
            // preselected.
            if (factories.Count == 1 && list.AutoSelectIfUniqueFactory)
            {
                factory = factories.First;
            }
            else
            {
                // The list factory's Id is passed as the selector's UserPreferenceName. Lists
                // built by the same factory share that preference key, and other lists use
                // different keys.
                factory = ConceptModelWpfUtils.ShowFactorySelectionView(
                    Intl.Format("Concept.Model.Wpf.ConceptModelWpfUtils.SelectTypeOf", "Select your {0}", list.DisplayName), factories, width, height, isCategorized,
                    // We have to use the type of factory because of subclasses
                    list.Factory.Id);
            }
            // A null factory comes from a cancelled or empty selection. Nothing is created and
            // null is returned.
            if (factory != null)
            {
                ConceptElement newElement = factory.CreateObject();

                // The name is derived from the factory's display name and made unique within the
                // list by GenerateUniqueName before insertion.
                newElement.Name = list.GenerateUniqueName(newElement, newElement.Factory.DisplayName.ToString());
                // -1 appends. Values from 0 to Count insert at that position, so Count itself
                // lands at the end. Anything larger throws. For a list of 3 items, index 3 inserts
                // as the fourth item and index 4 throws NotSupportedException.
                if (index == -1)
                {
                    list.Add(newElement);
                }
                else if (index <= list.Count)
                {
                    list.Insert(index, newElement);
                }
                else
                {
                    throw new NotSupportedException("Index out of bounds!");
                }

                // The element is already in the list while its editor is open. If editing is
                // cancelled, it is removed again and null is returned. The caller ends up with
                // either the added element or the list as it was.
                if (canEdit)
                {
                    if (EditProperties(newElement, true))
                    {
                        return newElement;
                    }
                    else
                    {
                        list.Remove(newElement);
                        return null;
                    }
                }
                else
                {
                    return newElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Add to the list. This method display a dialog if we need to select an element.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="canEdit"></param>
        /// <param name="index">is -1 if this is not a special position.</param>
        /// <returns></returns>
        public static ConceptElement AddInConceptStaticList(this ConceptStaticList list, bool canEdit=true, int index=-1)
        {
            // A static list has a single ElementFactory, so no selection dialog is shown. The same
            // naming, index and edit-or-remove rules as AddInConceptDynamicList apply.
            ConceptElement element = list.ElementFactory.CreateObject();

            element.Name = list.GenerateUniqueName(element, element.Factory.DisplayName.ToString());
            if (index == -1)
            {
                list.Add(element);
            }
            else if (index <= list.Count)
            {
                list.Insert(index, element);
            }
            else
            {
                throw new NotSupportedException("Index out of bound");
            }
            if (canEdit && !EditProperties(element, true))
            {
                list.Remove(element);
                return null;
            }
            return element;
        }

        /// <summary>
        /// Show factory selection view.
        /// </summary>
        /// <param name="factories"></param>
        /// <param name="isCategorized"></param>
        /// <param name="userPreferenceName"></param>
        /// <returns></returns>
        public static ConceptFactory ShowFactorySelectionView(ConceptFactories factories, bool isCategorized = false, string userPreferenceName = "ListFactories")
        {
            return ShowFactorySelectionView(new IntlText("Concept.Model.Wpf.ConceptModelWpfUtils.SelectType", "Select type"), factories, isCategorized, userPreferenceName);
        }

        /// <summary>
        /// Show factory selection view.
        /// </summary>
        /// <param name="factories"></param>
        /// <param name="width">width of the window to add</param>
        /// <param name="height">height of the window to add</param>
        /// <param name="isCategorized"></param>
        /// <param name="userPreferenceName"></param>
        /// <returns></returns>
        public static ConceptFactory ShowFactorySelectionView(ConceptFactories factories, double width, double height, bool isCategorized = false, string userPreferenceName = "ListFactories")
        {
            return ShowFactorySelectionView(new IntlText("Concept.Model.Wpf.ConceptModelWpfUtils.SelectType", "Select type"), factories, width, height, isCategorized, userPreferenceName);
        }

        /// <summary>
        /// Show factory selection view.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="factories"></param>
        /// <param name="isCategorized"></param>
        /// <param name="userPreferenceName"></param>
        /// <returns></returns>
        public static ConceptFactory ShowFactorySelectionView(IntlText title, ConceptFactories factories, bool isCategorized = false, string userPreferenceName = "ListFactories")
        {
            return ShowFactorySelectionView(title, factories, 500, 250, isCategorized, userPreferenceName);
        }

        /// <summary>
        /// Show factory selection view.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="factories"></param>
        /// <param name="width">width of the window to add</param>
        /// <param name="height">height of the window to add</param>
        /// <param name="isCategorized"></param>
        /// <param name="userPreferenceName"></param>
        /// <returns></returns>
        public static ConceptFactory ShowFactorySelectionView(IntlText title, ConceptFactories factories, double width, double height, bool isCategorized = false, string userPreferenceName = "ListFactories")
        {
            // The passed factories collection is the items source, so the dialog lists exactly
            // those factories.
            ConceptListDisplayer displayer = new ConceptListDisplayer()
            {
                ItemsSource = factories,
                IsCategorizable = true,
                IsCategorized = isCategorized,
                UserPreferenceName = userPreferenceName
            };
            if (factories.Count > 0)
            {
                // Preselecting the first factory means that confirming the dialog without touching
                // the list returns that factory.
                displayer.SelectedItem = factories.First;
            }
            // A double-click is acted on only when the clicked element's DataContext is a factory,
            // so clicks on headers or empty space do nothing. A double-click on a factory passes
            // the displayer to WindowEditSingleContent.Validate.
            displayer.MouseDoubleClick += delegate(Object s, MouseButtonEventArgs ea)
            {
                if ((ea.OriginalSource as FrameworkElement)?.DataContext is ConceptFactory)
                    WindowEditSingleContent.Validate(displayer);
            };
            displayer.Margin = new Thickness(5);
            // ModalHelper.Show receives height before width here.
            bool? returnResult = ModalHelper.Show(displayer, title.ToString(), height, width);
            if (returnResult == true)
            {
                // The selection is returned only on a true dialog result. The as-cast yields null
                // if the selected item is not a ConceptFactory.
                return displayer.SelectedItem as ConceptFactory;
            }
            return null;
        }

        #endregion

        #region Commands

        public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForComponent(ConceptComponent component)
        {
            // Stays null unless the component's container is a ConceptList, so components held
            // elsewhere get no default menu.
            List<ApplicationFunctionItem> items = null;

            if (component.Container is ConceptList)
            {
                // Each command captures the component and reads its container again when run, so
                // it acts on whichever list holds the component at that moment.
                items = new List<ApplicationFunctionItem>() {
                        // Clone
                        new ApplicationFunctionCommand(Intl.Clone, GetImage("Images/Clone16x16.png"), CommandClone(component), Intl.Clone),
                        // Insert
                        new ApplicationFunctionCommand(Intl.InsertBefore, GetImage("Images/InsertBefore16x16.png"), CommandInsertBefore(component), Intl.InsertBefore),
                        new ApplicationFunctionCommand(Intl.InsertAfter, GetImage("Images/InsertAfter16x16.png"), CommandInsertAfter(component), Intl.InsertAfter),
                        new ApplicationFunctionSeparator(),
                        // Up/Down
                        new ApplicationFunctionCommand(Intl.Up, GetImage("Images/Up16x16.png"), CommandMoveUp(component), Intl.Up),
                        new ApplicationFunctionCommand(Intl.Down, GetImage("Images/Down16x16.png"), CommandMoveDown(component), Intl.Down),
                        new ApplicationFunctionSeparator(),
                        // Delete
                        new ApplicationFunctionCommand(Intl.Remove, GetImage("Images/Delete16x16.png"), CommandDelete(component), Intl.Remove)
                    };
                }
            return items;
        }
        
        public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForList(ConceptList list)
        {
            // Iterator method: the commands and their icons are created only when the caller
            // enumerates, and created again on every enumeration.
            yield return new ApplicationFunctionCommand(Intl.Add, GetImage("Images/Add16x16.png"), CommandAdd(list), Intl.Add);
            yield return new ApplicationFunctionSeparator();
            yield return new ApplicationFunctionCommand(Intl.Clear, GetImage("Images/Clear16x16.png"), CommandClear(list), Intl.Clear);
        }

        /// <summary>
        /// Always null, so dynamic components get no default menu.
        /// </summary>
        public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForDynamicComponent { get { return null; } }

        public static WpfCommand CommandClone(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = component.Container as ConceptList;
                if (list != null)
                {
                    // The clone's own name is the base for a unique name. The clone is appended at
                    // the end of the list, not placed next to the original.
                    ConceptElement clone = component.Clone();
                    clone.Name = list.GenerateUniqueName(clone, clone.Name);
                    list.Add(clone);
                }
            };
            return command;
        }
        public static WpfCommand CommandInsertBefore(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = component.Container as ConceptList;
                if (list != null)
                {
                    // Inserting at the component's own index puts the new element before it and
                    // shifts the component down one place. canEdit is false, so no property editor
                    // opens.
                    int index = list.IndexOf(component);
                    if (list is ConceptStaticList)
                    {
                        ((ConceptStaticList)list).AddInConceptStaticList(false, index);
                    }
                    else if (list is ConceptDynamicList)
                    {
                        // Dynamic lists get their candidate factories from
                        // ConceptModelUtils.FactoriesOf, given all factories and the list's
                        // ItemType. A selection dialog still opens unless exactly one factory
                        // results and the list auto-selects.
                        ConceptFactories factories = ConceptModelUtils.FactoriesOf(list, ConceptModelUtils.AllConceptFactories(list), list.ItemType);
                        ((ConceptDynamicList)list).AddInConceptDynamicList(factories, false, index);
                    }
                }
            };
            return command;
        }
        public static WpfCommand CommandInsertAfter(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = component.Container as ConceptList;
                if (list != null)
                {
                    // index + 1 places the new element right after the component. For the last
                    // component this equals Count, which the add methods accept as an append. A
                    // component at index 2 of 3 gives an insert at 3, which becomes the new last
                    // item.
                    int index = list.IndexOf(component);
                    if (list is ConceptStaticList)
                    {
                        ((ConceptStaticList)list).AddInConceptStaticList(false, index +1 );
                    }
                    else if (list is ConceptDynamicList)
                    {
                        ConceptFactories factories = ConceptModelUtils.FactoriesOf(list, ConceptModelUtils.AllConceptFactories(list), list.ItemType);
                        ((ConceptDynamicList)list).AddInConceptDynamicList(factories, false, index + 1);
                    }
                }
            };
            return command;
        }
        public static WpfCommand CommandMoveUp(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = (component.Container as ConceptList);
                if (list != null)
                {
                    // Move shifts the component one place towards the front. The
                    // CanExecuteChecking handler below keeps the command disabled for the first
                    // item.
                    int index = list.IndexOf(component);
                    list.Move(index, index - 1);
                }
            };
            command.CanExecuteChecking += delegate(object s, CancelEventArgs<object> e)
            {
                    ConceptList list = (component.Container as ConceptList);
                    // Enabled only while the component is in a ConceptList and is not the first
                    // entry of Items. The comparison is by reference.
                    e.CanExecute = list != null && list.Items[0] != component;
                };
            return command;
        }
        public static WpfCommand CommandMoveDown(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = (component.Container as ConceptList);
                if (list != null)
                {
                    int index = list.IndexOf(component);
                    list.Move(index, index + 1);
                }
            };
            command.CanExecuteChecking += delegate(object s, CancelEventArgs<object> e)
            {
                ConceptList list = (component.Container as ConceptList);
                // Mirror of MoveUp: disabled when the component is the last item, found at Count -
                // 1.
                e.CanExecute = list != null && list.Items[list.Count-1] != component;
            };
            return command;
        }

        public static WpfCommand CommandDelete(ConceptComponent component)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                ConceptList list = component.Container as ConceptList;
                if (list != null)
                {
                    // Does nothing if the component is no longer held by a ConceptList when the
                    // command runs.
                    list.Remove(component);
                }
            };
            return command;
        }

        public static WpfCommand CommandAdd(ConceptList list)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                // Appends at the end without opening the property editor, because canEdit is
                // false.
                if (list is ConceptStaticList)
                {
                    ((ConceptStaticList)list).AddInConceptStaticList(false);
                }
                else if (list is ConceptDynamicList)
                {
                    // Unlike the insert commands, Add takes its factories from
                    // AllAcceptedConceptFactories for the list's ItemType.
                    ConceptFactories factories = ConceptModelUtils.AllAcceptedConceptFactories(list, list.ItemType);
                    ((ConceptDynamicList)list).AddInConceptDynamicList(factories, false);
                }
            };
            return command;
        }

        public static WpfCommand CommandClear(ConceptList list)
        {
            WpfCommand command = new WpfCommand();

            command.Executed += delegate(object s, EventArgs<object> e)
            {
                // The list is cleared only after the user answers Yes to the warning; any other
                // answer leaves it unchanged.
                if (ConceptMessage.ShowWarning(Intl.Format("Concept.Model.Wpf.ConceptModelWpfUtils.ClearQuestion", "Are you sure you want to clear the list : {0} ?", list.DisplayName), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    list.Clear();
                }
            };
            return command;
        }

        public static IEnumerable<ApplicationFunction> ContextMenu(ConceptElement element)
        {
            // Checks run in order and the first match wins: an element providing its own menu,
            // then a component, a list, and a dynamic component. Other elements, and several of
            // these branches, yield null, so callers must allow for no menu.
            if (element is IContextMenuProvider)
            {
                return (element as IContextMenuProvider).ContextMenu;
            }

            if (element is ConceptComponent)
            {
                return DefaultApplicationFunctionsForComponent(element as ConceptComponent);
            }

            if (element is ConceptList)
            {
                return DefaultApplicationFunctionsForList(element as ConceptList);
            }

            if (element is ConceptDynamicComponent)
            {
                return DefaultApplicationFunctionsForDynamicComponent;
            }

            return null;
        }
        #endregion
        
        #region Retrive Editors

        /// <summary>
        /// Retrive the FrameworkElement used in order to edit the data.
        /// </summary>
        /// <param name="modelObject"></param>
        /// <param name="propertyInfo"></param>
        /// <param name="name"></param>
        /// <param name="valueBinding"></param>
        /// <param name="subject"></param>
        /// <returns></returns>
        public static FrameworkElement RetrievePropertyEditor(object modelObject, PropertyInfo propertyInfo, IntlText name, Binding valueBinding, string subject)
        {
            // The binding keeps its mode only if the property is writable and has a public setter,
            // because GetSetMethod without arguments returns only public setters. Otherwise it is
            // forced to OneWay, which later marks simple editors read-only.
            valueBinding.Mode = propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null ?
                valueBinding.Mode : BindingMode.OneWay;

            FrameworkElement propertyEditor;

            // View attributes on the property itself are considered first, matched exactly on
            // subject.
            ConceptViewAttribute viewAttribute = GetConceptViewAttribute(propertyInfo.GetCustomAttributes(typeof(ConceptViewAttribute), true), subject);

            if (viewAttribute != null)
            {
                // The attribute names the editor type. The value is bound to ViewPropertyName, or
                // to DataContext when that is empty. When ModelPropertyName is not empty, the
                // display name is written into that editor property.
                propertyEditor = CreatePropertyEditor(viewAttribute.Type);
                if (propertyEditor != null)
                {
                    SetViewBinding(propertyEditor, viewAttribute.ViewPropertyName, valueBinding);
                    if (viewAttribute.ModelPropertyName != string.Empty)
                    {
                        SetViewParameter(propertyEditor, viewAttribute.ModelPropertyName, name);
                    }
                }
                else
                {
                    // Reached when the attribute's type is instantiated but is not a Control. A
                    // constructor that throws already yields an error editor from
                    // CreatePropertyEditor.
                    throw new NotSupportedException("The editor must be a control");
                }
            }
            else
            {
                // Without a property-level attribute, the chain is: an editor declared on the
                // property type or registered as a plugin, then a physical-unit editor, then the
                // type-based defaults. returnDefaultIfNull is false so the physical-unit check can
                // run before the defaults.
                propertyEditor = RetrieveTypeEditor(propertyInfo.PropertyType, name, valueBinding, subject, false);

                if (propertyEditor == null)
                {
                    propertyEditor = RetrievePropertyWithAttributeEditor(modelObject, propertyInfo, name, valueBinding, subject);

                    if (propertyEditor == null)
                    {
                        propertyEditor = RetrieveDefaultPropertyEditor(propertyInfo.PropertyType, name, valueBinding, subject);
                    }
                }
            }
            if (propertyEditor != null)
            {
                // Parameters from the property's attributes are applied after any type-level ones
                // set inside RetrieveTypeEditor. Property-level values therefore overwrite
                // type-level values for the same editor property.
                SetViewParameters(propertyEditor, modelObject, propertyInfo, subject);

                if (valueBinding.Mode == BindingMode.OneWay)
                {
                    // Only value types and strings are flagged read-only; reference-typed values
                    // are not flagged even when the property cannot be reassigned. Example: a
                    // get-only int property gives a OneWay IntegerEditor marked read-only.
                    if (propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType == typeof(string))
                    {
                        Editors.SetIsReadOnly(propertyEditor, true);
                    }                  
                }
            }
            return propertyEditor;
        }

        private static FrameworkElement RetrievePropertyWithAttributeEditor(object modelObject, PropertyInfo propertyInfo, IntlText name, Binding valueBinding, string subject)
        {
            // Any physical-unit dimension attribute on the property selects a physical-unit
            // editor. Its DataContext is the owning object, not the value.
            if (propertyInfo.GetAttributePhysicalUnitDimension() != null)
            {
                Type propertyType;
                // A Nullable<T> property gets the nullable variant with the value bound as
                // double?; otherwise the value is bound as double. The underlying type is not
                // checked here.
                bool isNullable = propertyInfo.PropertyType.GetUnderlyingTypeFromNullableOrSelf(out propertyType);
                SharedColumnsTitledEditor editor;
                if (isNullable)
                {
                    editor = new PhysicalUnitNullableEditor() { DataContext = modelObject };
                }
                else
                {
                    editor = new PhysicalUnitEditor() { DataContext = modelObject };
                }
                var titleBinding = new Binding { Source = name };
                editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, titleBinding);
                if (isNullable)
                {
                    editor.SetBinding(GenericValueEditor<double?>.ValueProperty, valueBinding);
                }
                else
                {
                    editor.SetBinding(GenericValueEditor<double>.ValueProperty, valueBinding);
                }

                return editor;
            }
            return null;
        }

        /// <summary>
        /// Retrive the FrameworkElement used in order to edit the data.
        /// </summary>
        /// <param name="propertyType"></param>
        /// <param name="name"></param>
        /// <param name="valueBinding"></param>
        /// <param name="subject"></param>
        /// <param name="returnDefaultIfNull"></param>
        /// <returns></returns>
        public static FrameworkElement RetrieveTypeEditor(Type propertyType, IntlText name, Binding valueBinding, string subject, bool returnDefaultIfNull = true)
        {
            ConceptViewAttribute viewAttribute = null;
            Type editControlType = null;
            Type viewParameterType = null;
            // An attribute on the type itself has priority, then the plugin registry. A plugin
            // editor type counts only if it carries its own ConceptViewAttribute for the same
            // subject.
            viewAttribute = GetConceptViewAttribute(propertyType.GetCustomAttributes(typeof(ConceptViewAttribute), true), subject);
            if (viewAttribute != null)
            {
                editControlType = viewAttribute.Type;
                // viewParameterType decides whose view-property attributes are applied later. It
                // is the edited type when the attribute sits on that type, and the editor type
                // when the editor came from a plugin.
                viewParameterType = propertyType;
            }
            else
            {
                // Check within plugin
                Type type = PluginClassManager.GetEditControl(propertyType, subject);
                if (type != null)
                {
                    viewAttribute = GetConceptViewAttribute(type.GetCustomAttributes(typeof(ConceptViewAttribute), true), subject);
                    if (viewAttribute != null)
                    {
                        editControlType = type;
                        viewParameterType = type;
                    }
                }
            }

            if (viewAttribute != null)
            {
                Control propertyEditor = CreatePropertyEditor(editControlType);
                if (propertyEditor != null)
                {
                    SetViewBinding(propertyEditor, viewAttribute.ViewPropertyName, valueBinding);
                    if (viewAttribute.ModelPropertyName != string.Empty)
                    {
                        SetViewParameter(propertyEditor, viewAttribute.ModelPropertyName, name);
                    }

                    SetViewParameters(propertyEditor, viewParameterType, subject);

                    return propertyEditor;
                }
                else
                {
                    throw new NotSupportedException("The editor must be a control");
                }
            }
            else
            {
                // Passing false lets RetrievePropertyEditor continue its own fallback chain when
                // null comes back.
                if (returnDefaultIfNull)
                    return RetrieveDefaultPropertyEditor(propertyType, name, valueBinding, subject);
            }
            return null;
        }

        private static ConceptViewAttribute GetConceptViewAttribute(object[] attributes, string subject)
        {
            ConceptViewAttribute result = null;
            if (attributes != null)
            {
                // Subjects are compared with ordinary string equality, so the default subject ""
                // matches only attributes declared with an empty subject. The first match in array
                // order wins, and null means none.
                foreach (ConceptViewAttribute attribute in attributes.OfType<ConceptViewAttribute>())
                {
                    if (attribute.Subject == subject)
                    {
                        result = attribute;
                        break;
                    }
                }
            }
            return result;
        }

        private static Control CreatePropertyEditor(Type editorType)
        {
            Control propertyEditor = null;

            try
            {
                // Needs a constructor Activator can call without arguments. A non-Control result
                // becomes null through the as-cast, which callers turn into NotSupportedException;
                // a thrown exception becomes an error editor instead.
                propertyEditor = Activator.CreateInstance(editorType) as Control;
            }
            catch (Exception exception)
            {
                propertyEditor = new ConceptElementErrorEditor() { Exception = exception };
            }

            return propertyEditor;
        }

        private static object[] GetConceptViewPropertyAttributes(PropertyInfo propertyInfo)
        {
            // The Intl variants are converted and appended after the plain attributes. When both
            // target the same editor property, the Intl value is applied later and wins.
            List<object> result = propertyInfo.GetCustomAttributes(typeof(ConceptViewPropertyAttribute), true).ToList();
            MergeConceptViewPropertyAttributes(propertyInfo.GetCustomAttributes(typeof(ConceptViewPropertyIntlAttribute), true), result);
            return result.ToArray();
        }

        private static object[] GetConceptViewPropertyAttributes(Type propertyType)
        {
            List<object> result = propertyType.GetCustomAttributes(typeof(ConceptViewPropertyAttribute), true).ToList();
            MergeConceptViewPropertyAttributes(propertyType.GetCustomAttributes(typeof(ConceptViewPropertyIntlAttribute), true), result);
            return result.ToArray();
        }

        private static void MergeConceptViewPropertyAttributes(object[] source, List<object> destination)
        {
            foreach (ConceptViewPropertyIntlAttribute item in source)
            {
                // Each Intl attribute becomes a plain ConceptViewPropertyAttribute whose value is
                // an IntlText built from the key and default text. Later code then handles only
                // one attribute kind.
                IntlText value = new IntlText(item.IntlKey, item.DefaultValue);
                destination.Add(new ConceptViewPropertyAttribute(item.ViewPropertyName, value, item.Subject));
            }
        }


        private static void SetViewParameters(FrameworkElement propertyEditor, object modelObject, PropertyInfo propertyInfo, string subject)
        {
            object[] attributes = GetConceptViewPropertyAttributes(propertyInfo);
            SetViewParameters(propertyEditor, attributes, subject);

            object[] parameterAttributes = propertyInfo.GetCustomAttributes(typeof(ConceptViewPropertyBindingAttribute), true);
            // Binding attributes bind an editor dependency property to a named property of the
            // owning model object. Unlike the static parameters above, they are applied whatever
            // the subject.
            foreach (ConceptViewPropertyBindingAttribute parameterAttribute in parameterAttributes)
            {
                Binding b = new Binding();
                b.Source = modelObject;
                b.Path = new PropertyPath(parameterAttribute.ModelPropertyName.ToString());
                SetViewBinding(propertyEditor, parameterAttribute.ViewPropertyName, b);
            }
        }

        private static void SetViewParameters(FrameworkElement propertyEditor, Type propertyType, string subject)
        {
            object[] attributes = GetConceptViewPropertyAttributes(propertyType);
            SetViewParameters(propertyEditor, attributes, subject);
        }

        private static void SetViewParameters(FrameworkElement propertyEditor, object[] attributes, string subject)
        {
            foreach (ConceptViewPropertyAttribute attribute in attributes)
            {
                // Only valid attributes for the current subject are applied, in array order.
                if (attribute.IsValid && attribute.Subject == subject)
                    SetViewParameter(propertyEditor, attribute.ViewPropertyName, attribute.Value);
            }
        }

        /// <summary>
        /// Sets a plain property on the editor by reflection, so unlike SetViewBinding it does not
        /// need a dependency property.
        /// </summary>
        private static void SetViewParameter(FrameworkElement propertyEditor, string propertyName, object propertyValue)
        {
            PropertyInfo editorProperty = propertyEditor.GetType().GetProperty(propertyName);

            if (editorProperty != null)
            {
                // A value already of the property's type is assigned directly; any other value
                // goes through the property's TypeConverter.
                if (editorProperty.PropertyType.IsInstanceOfType(propertyValue))
                {
                    editorProperty.SetValue(propertyEditor, propertyValue, null);
                }
                else
                {
                    // Check if the value has a TypeConverter, use it to set it in that format
                    PropertyDescriptor descriptor = TypeDescriptor.GetProperties(propertyEditor)[propertyName];
                    try
                    {
                        object result = null;
                        // If the converter cannot take the value's own type, the value's ToString
                        // text is converted instead. For example, an IntlText aimed at a string
                        // property is not accepted by StringConverter, so the text from ToString
                        // is assigned.
                        if (descriptor.Converter.CanConvertFrom(propertyValue.GetType()))
                        {
                            result = descriptor.Converter.ConvertFrom(propertyValue);
                        }
                        else
                        {
                            result = descriptor.Converter.ConvertFrom(propertyValue.ToString());
                        }
                        // A null conversion result leaves the property untouched. Conversion
                        // failures go to the diagnostics output instead of being thrown.
                        if (result != null)
                        {
                            editorProperty.SetValue(propertyEditor, result, null);
                        }
                    }
                    catch (Exception exception)
                    {
                        ConceptUtilsUtils.WriteDiagnostic(string.Format("Property '{0}' of type '{1}' could not be converted from '{2}' with message '{3}'",
                            propertyName, propertyEditor.GetType().ToString(), propertyValue.ToString(), exception.Message));
                    }
                }
            }
            else
            {
                // A missing editor property is only reported, so a misnamed attribute has no
                // effect.
                ConceptUtilsUtils.WriteDiagnostic(string.Format("Property '{0}' not found on type '{1}'", propertyName, propertyEditor.GetType().ToString()));
            }
        }


        private static void SetViewBinding(FrameworkElement propertyEditor, string viewPropertyName, Binding binding)
        {
            // An empty view property name binds the whole value to DataContext. For example, a
            // view attribute with ViewPropertyName "" gives the editor the value as its
            // DataContext.
            if (viewPropertyName == string.Empty)
            {
                viewPropertyName = FrameworkElement.DataContextProperty.Name;
            }

            // Only registered dependency properties can be bound. Plain properties are not found
            // and are reported to diagnostics.
            DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromName(viewPropertyName,
                propertyEditor.GetType(), propertyEditor.GetType());

            if (descriptor != null)
            {
                propertyEditor.SetBinding(descriptor.DependencyProperty, binding);
            }
            else
            {
                ConceptUtilsUtils.WriteDiagnostic(string.Format("Dependency property '{0}' not found on type '{1}'", viewPropertyName, propertyEditor.GetType().ToString()));
            }
        }

        public static FrameworkElement RetrieveDefaultPropertyEditor(Type propertyType, IntlText pseudoName, Binding binding, string subject="")
        {
            Binding pseudoBinding = new Binding();
            // The title binding has no path, so the editor title shows the display-name object
            // itself.
            pseudoBinding.Source = pseudoName;

            Type elementType;
            // Nullable types are unwrapped first. The checks below test the underlying type, and
            // isNullable picks the nullable editor variants.
            bool isNullable = propertyType.GetUnderlyingTypeFromNullableOrSelf(out elementType);
            // All five integer types share the int-based editors. Nullable ones show
            // CurrentNullableValue for null. Non-nullable ones set TargetNullValue to UnsetValue,
            // the binding default, meaning no substitute for null. The binding object belongs to
            // the caller, so these assignments change it too.
            if (elementType == typeof(uint) || elementType == typeof(byte) || elementType == typeof(ushort) || elementType == typeof(short) || elementType == typeof(int))
            {
                if (isNullable)
                {
                    FrameworkElement editor = new IntegerNullableEditor();
                    editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                    binding.TargetNullValue = ConceptUtilsUtils.CurrentNullableValue;
                    editor.SetBinding(GenericValueEditor<int?>.ValueProperty, binding);
                    return editor;
                }
                else
                {
                    FrameworkElement editor = new IntegerEditor();
                    editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                    binding.TargetNullValue = DependencyProperty.UnsetValue;
                    editor.SetBinding(GenericValueEditor<int>.ValueProperty, binding);
                    return editor;
                }
            }
            // Both bool and bool? reach this branch, since the nullable wrapper was removed, and
            // both bind through the non-nullable BoolEditor.
            if (elementType == typeof(bool))
            {
                FrameworkElement editor = new BoolEditor();
                editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                editor.SetBinding(GenericValueEditor<bool>.ValueProperty, binding);
                return editor;
            }
            // float shares the double editors, with the same null handling as the integer case.
            if (elementType == typeof(double) || elementType == typeof(float))
            {
                if (isNullable)
                {
                    FrameworkElement editor = new DoubleNullableEditor();
                    editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                    binding.TargetNullValue = ConceptUtilsUtils.CurrentNullableValue;
                    editor.SetBinding(GenericValueEditor<double?>.ValueProperty, binding);
                    return editor;
                }
                else
                {
                    FrameworkElement editor = new DoubleEditor();
                    editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                    binding.TargetNullValue = DependencyProperty.UnsetValue;
                    editor.SetBinding(GenericValueEditor<double>.ValueProperty, binding);
                    return editor;
                }
            }
            // string[] is handled here, before the list check below. string[] implements IList, so
            // moving that check above this one would make string[] return null.
            if (elementType == typeof(string) 
             || elementType == typeof(string[]))
            {
                FrameworkElement editor = new StringEditor();
                editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                editor.SetBinding(GenericValueEditor<string>.ValueProperty, binding);
                return editor;
            }
            if (elementType == typeof(TimeSpan))
            {
                FrameworkElement editor = new TimeSpanEditor();
                editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                editor.SetBinding(GenericValueEditor<TimeSpan>.ValueProperty, binding);
                return editor;
            }
            // Covers any enum type. The value is bound as object, so one editor serves all enums.
            if (elementType.IsSubclassOf(typeof(Enum)))
            {
                FrameworkElement editor = new EnumEditor();
                editor.SetBinding(SharedColumnsTitledEditor.TitleProperty, pseudoBinding);
                editor.SetBinding(GenericValueEditor<object>.ValueProperty, binding);
                return editor;
            } 

            // Collections get no editor and null is returned. This applies to a non-generic IList
            // that is not a ConceptContainer, and to any type implementing ICollection<T>.
            if ((typeof(System.Collections.IList).IsAssignableFrom(elementType) && !elementType.IsA(typeof(ConceptContainer)))
             || IsGenericList(elementType))
            {
                return null;
            }

            if (elementType.IsA(typeof(ConceptComponent)))
            {

                // The subject is passed on unless the binding source is a ConceptComponent whose
                // HasSubject is false; in that case the nested editor uses the empty subject.
                bool withSubject = true;

                ConceptComponent conceptComponent = binding.Source as ConceptComponent;
                if(conceptComponent != null)
                {
                    withSubject = conceptComponent.HasSubject;
                }

                ConceptElementDefaultEditor editor = new ConceptElementDefaultEditor() { Subject = withSubject ? subject : string.Empty };

                editor.SetBinding(ConceptElementDefaultEditor.ElementProperty, binding);
    
                return editor;
            }
            // A second try with the empty subject. A type asked for under "Preview" is retried for
            // attributes or plugins registered with "" and, failing those, for these defaults. The
            // retry passes "", so it cannot recurse again, and a type still unresolved throws
            // below.
            if (subject != "") // we want to "recall" the retrieving of the type
            {
                return RetrieveTypeEditor(elementType, pseudoName, binding, "", true); 
            }
 
            throw new Exception("Error loading properties - Type unknown : " + elementType);
        }

        private static bool IsGenericList(Type propertyType)
        {
            // True when the type implements ICollection<T> for any T, as List<T>, arrays and
            // dictionaries do. Other generic interfaces are ignored.
            return (from i in propertyType.GetInterfaces()
                    where i.IsGenericType
                    select i).Any(i => i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.ICollection<>));
        }

        #endregion
    }
}
