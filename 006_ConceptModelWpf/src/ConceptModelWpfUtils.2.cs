  /*
   * Extension and helper methods that build WPF editors, images, list templates and context-menu
   * commands for concept elements. GetView picks an element's view in order: an editor or view
   * provider on the element, then GetDefaultView. GetDefaultView looks for a ConceptViewAttribute
   * that matches the subject, first on the containing property, then on the type or a plugin edit
   * control, and last falls back to built-in editors keyed on the value type. EditProperties shows
   * that view modally and, when the dialog is not confirmed, restores the element from an XML
   * snapshot taken beforehand. The add and insert commands create an element, give it a unique
   * name, place it in the list and optionally open EditProperties, removing the element again if
   * editing is not confirmed.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Data;

  using System.Reflection;
  using System.Xml;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using System.Collections;
  using System.Collections.ObjectModel;

  using Concept.Utils;
  using Concept.Utils.Wpf;
  
  namespace Concept.Model.Wpf
  {
    /// <summary>
    /// All state here lives in static fields (templates, their resource dictionary), created on
    /// first use and never reset.
    /// </summary>
    public static class ConceptModelWpfUtils
    {
      #region ConceptView
      /// <summary>
      /// Subject names compared with plain string equality against the Subject of view attributes;
      /// the default empty subject selects only attributes whose Subject is the empty string.
      /// </summary>
      public const string SubjectOverview = "Overview";
      public const string SubjectPreview = "Preview";
      public const string SubjectManager = "Manager";
      
      public const string DetailsPropertyName = "Details";
      public const string SmallImagePropertyName = "SmallImage";
      public const string LargeImagePropertyName = "LargeImage";

      /// <summary>
      /// Shows the element's view in a modal dialog and returns true when the dialog is confirmed
      /// or when the element has no view at all. The XML and Name are captured first so that a
      /// cancelled edit of an existing element can be rolled back. When creating is true nothing is
      /// restored, because the callers (AddInConceptDynamicList, AddInConceptStaticList) remove the
      /// new element instead.
      /// </summary>
      public static bool EditProperties( this ConceptElement element, bool creating  )
      {
        FrameworkElement view = element.GetView();
        if ( view != null )
        {
          // The default view binds straight to the element, so edits land on it while the dialog
          // is open; this string is the only copy of the state before editing.
          string sourceXml = element.ToString();
          string sourceName = element.Name;
          // Only an explicit true counts as confirmation; both false and null take the cancel
          // branch below.
          Nullable<bool> result = ModalHelper.Show( view, Intl.Text( "Concept.Model.Wpf.ConceptModelWpfUtils.Properties", "Properties" ), false, true );
          if ( result == true )
          {
            return true;
          }
          else
          {
            if ( !creating )
            {
              // revert modifications
              XmlDataStore store = new XmlDataStore();
              store.Xml = sourceXml;
              // Re-reads the snapshot into the same instance, passing the factories returned by
              // AllConceptFactories to ReadFrom.
              element.ReadFrom( store, element.AllConceptFactories(), null );
              // Name is reassigned after ReadFrom, so the captured name wins over whatever
              // ReadFrom set.
              element.Name = sourceName;
            }
            return false;
          }
        }
        // No view means nothing to edit, so callers treat this as success and keep the element.
        return true;       
      }

      /// <summary>
      /// An IConceptEditorProvider's EditControl wins and ignores the subject; next comes an
      /// IConceptViewProvider's GetView(subject), and otherwise the attribute-driven
      /// GetDefaultView. An element that implements both interfaces always uses EditControl.
      /// </summary>
      public static FrameworkElement GetView( this ConceptElement element, string subject = "" )
      {
        // Runs before every view lookup; RetrieveTypeEditor later consults
        // PluginClassManager.GetEditControl during the same resolution.
        PluginClassManager.SynchronizeWithLoadedAssembly();
        if ( element is IConceptEditorProvider )
          return ( element as IConceptEditorProvider ).EditControl;
        else if ( element is IConceptViewProvider )
          return ( element as IConceptViewProvider ).GetView( subject );
        else
          return element.GetDefaultView( subject );        
      }

      /// <summary>
      /// Builds a binding whose source is the element itself, then prefers the editor declared on
      /// the container property that holds this element, so attributes on that property override
      /// those on the element's type. Without a container, or when no such property is found, the
      /// element's type decides.
      /// </summary>
      public static FrameworkElement GetDefaultView( this ConceptElement element, string subject = "" )
      {
        Binding binding = new Binding();
        binding.Source = element;
        // An empty PropertyPath binds to the source object as a whole, so the editor receives the
        // element rather than one of its members.
        binding.Path = new PropertyPath( "" );

        if ( element.Container != null )
        {
          // Finds the container property holding this element so that property-level
          // ConceptViewAttributes apply; null leaves the decision to the type.
          PropertyInfo propertyInfo = ConceptContainer.GetPropertyInfo( element.Container.GetType(), element );
          if ( propertyInfo != null )
            return RetrievePropertyEditor( element, propertyInfo, element.DisplayName, binding, subject );
        }
        return RetrieveTypeEditor( element.GetType(), element.DisplayName, binding, subject );
      }

      /// <summary>
      /// An image supplied by the element wins; otherwise the factory's type attributes or the
      /// packaged default icon are used.
      /// </summary>
      public static ImageSource SmallImage( this ConceptElement element )
      {
        if ( element is IConceptImageProvider )
          return ( (IConceptImageProvider)element ).SmallImage;
        return (element.Factory).SmallImage();          
      }

      /// <summary>
      /// Same rule as SmallImage, at the large size.
      /// </summary>
      public static ImageSource LargeImage( this ConceptElement element )
      {
        if ( element is IConceptImageProvider )
          return ( (IConceptImageProvider)element ).LargeImage;
        return (element.Factory).LargeImage();
      }

      /// <summary>
      /// Returns the image from the factory type's image attributes, or else a new BitmapImage of
      /// the built-in 16x16 ConceptElement icon; the fallback is created on every call, not cached.
      /// </summary>
      public static ImageSource SmallImage( this ConceptFactory factory )
      {
        ImageSource image = GetAttributeImage( factory.Type, false );
        if ( image == null )
          image = new BitmapImage( ConceptUtilsWpfUtils.GetUri( typeof( ConceptElement ), "Images/ConceptElement16x16.png" ) );
        return image;
      }

      public static ImageSource LargeImage( this ConceptFactory factory )
      {
        ImageSource image = GetAttributeImage( factory.Type, true );
        if ( image == null )
          image = new BitmapImage( ConceptUtilsWpfUtils.GetUri( typeof( ConceptElement ), "Images/ConceptElement32x32.png" ) );
        return image;
      }

      public static IntlText Details( this ConceptFactory factory )
      {
        return factory.Details;
      }

      /// <summary>
      /// Goes through the factory, so all elements made by one factory report the same text.
      /// </summary>
      public static IntlText Details(  this ConceptElement element )
      {
        return element.Factory.Details;
      }

      /// <summary>
      /// Same result as GetView with the default empty subject.
      /// </summary>
      public static FrameworkElement EditControl( this ConceptElement element )
      {
        return element.GetView();
      }
      #endregion

      #region Image
      /// <summary>
      /// Walks every ImageAttribute on the type, inherited ones included. The first attribute
      /// always sets the image, and later ones replace it only when they are the size-specific kind
      /// requested; among those, the last one wins. Example with large = true: [small, large] takes
      /// small first, then large replaces it; [large, small] takes large and skips small. Returns
      /// null when the type has no image attribute.
      /// </summary>
      public static BitmapImage GetAttributeImage( Type type, bool large )
      {
        object[] attributes = type.GetCustomAttributes( typeof( ImageAttribute ), true );

        BitmapImage image = null;
        foreach ( ImageAttribute attribute in attributes )
        {
          if ( image == null || ( attribute is ConceptSmallImageAttribute && !large ) || ( attribute is ConceptLargeImageAttribute && large ) )
            image = ConceptUtilsWpfUtils.GetImage( attribute );
        }

        return image;
      }

      /// <summary>
      /// The path is resolved against this assembly through typeof(ConceptModelWpfUtils), so it
      /// names a resource packaged with this library; a new BitmapImage is made on each call.
      /// </summary>
      public static ImageSource GetImage( string path )
      {
        return new BitmapImage( ConceptUtilsWpfUtils.GetUri( typeof( ConceptModelWpfUtils ), path ) );
      }
      #endregion
      #region DataTemplate

      /// <summary>
      /// Creates the shared collection on first read and fills it with the large-icon and then the
      /// small-icon template. Being an ObservableCollection, it raises change notifications when
      /// AddConceptDataTemplates adds to it later.
      /// </summary>
      public static ObservableCollection<ConceptListTemplate> ConceptObjectListDefaultListTemplates
      {
        get
        {
          if ( _conceptObjectListDefaultDataTemplates == null )
          {
            // Assigned before the initializer runs, because that method adds directly to the
            // field.
            _conceptObjectListDefaultDataTemplates = new ObservableCollection<ConceptListTemplate>();
            InitializeConceptObjectListDefaultDataTemplates();
          }
          return _conceptObjectListDefaultDataTemplates;
        }
      }
      /// <summary>
      /// Null until the property above is first read; AddConceptDataTemplates writes to it only
      /// after reading that property.
      /// </summary>
      private static ObservableCollection<ConceptListTemplate> _conceptObjectListDefaultDataTemplates = null;

      /// <summary>
      /// Icon DataTemplate
      /// </summary>
      public static ConceptListTemplate SmallIconDataTemplate
      {
        get
        {
          // Built once and cached. Both templates are looked up by key in the shared
          // ResourceDictionary, and the as casts leave a template null if a key is missing or
          // holds another kind of object.
          if ( _smallIconDataTemplate == null )
          {
            _smallIconDataTemplate = new ConceptListTemplate();
            _smallIconDataTemplate.DisplayName = new IntlText( "", "Small icons" );
            _smallIconDataTemplate.ItemTemplate = ResourceDictionary[ "ConceptListSmallIconItemTemplate" ] as DataTemplate;
            _smallIconDataTemplate.ItemsPanelTemplate = ResourceDictionary[ "ConceptListSmallIconItemsPanelTemplate" ] as ItemsPanelTemplate;

            // The menu Image is created once with the template, so every consumer of this template
            // gets the same Image instance.
            Image image = new Image();
            image.Source = new BitmapImage( ConceptUtilsWpfUtils.GetUri( typeof( ConceptModelWpfUtils ), "Images/MenuListDataTemplate.png" ) );
            _smallIconDataTemplate.Icon = image;
          }
          return _smallIconDataTemplate;
        }
      }

      /// <summary>
      /// Large icon DataTemplate
      /// </summary>
      public static ConceptListTemplate LargeIconDataTemplate
      {
        get
        {
          // Same lazy construction as SmallIconDataTemplate, with the large-icon keys and menu
          // image.
          if ( _largeIconDataTemplate == null )
          {
            _largeIconDataTemplate = new ConceptListTemplate();
            _largeIconDataTemplate.DisplayName = new IntlText( "", "Large Icons" );
            _largeIconDataTemplate.ItemTemplate = ResourceDictionary[ "ConceptListLargeIconItemTemplate" ] as DataTemplate;
            _largeIconDataTemplate.ItemsPanelTemplate = ResourceDictionary[ "ConceptListLargeIconItemsPanelTemplate" ] as ItemsPanelTemplate;

            Image image = new Image();
            image.Source = new BitmapImage( ConceptUtilsWpfUtils.GetUri( typeof( ConceptModelWpfUtils ), "Images/MenuIconDataTemplate.png" ) );
            _largeIconDataTemplate.Icon = image;
          }
          return _largeIconDataTemplate;
        }
      }

      /// <summary>
      /// Appends a template unless the same one (by Equals) is already present. Reading the
      /// property first guarantees that the backing field exists and already holds the two
      /// defaults.
      /// </summary>
      public static void AddConceptDataTemplates( ConceptListTemplate template )
      {
        if ( !ConceptObjectListDefaultListTemplates.Contains( template ) )
          _conceptObjectListDefaultDataTemplates.Add( template );
      }

      /// <summary>
      /// Fixes the order of the collection, large icons first; reading these properties builds the
      /// templates if needed.
      /// </summary>
      private static void InitializeConceptObjectListDefaultDataTemplates()
      {
        _conceptObjectListDefaultDataTemplates.Add( LargeIconDataTemplate );
        _conceptObjectListDefaultDataTemplates.Add( SmallIconDataTemplate );
      }

      /// <summary>
      /// Loaded on first access from the XAML component of the Concept.Model.Wpf assembly, then
      /// kept; both icon templates read their keys from it.
      /// </summary>
      private static ResourceDictionary ResourceDictionary
      {
        get
        {
          if ( _resourceDictionary == null )
            _resourceDictionary = new ResourceDictionary()
            {
              Source = new Uri( "/Concept.Model.Wpf;component/ConceptListDisplayer/ConceptListDefaultDataTemplates.xaml", UriKind.RelativeOrAbsolute )
            };
          return _resourceDictionary;
        }
      }
      private static ResourceDictionary _resourceDictionary = null;

      /// <summary>
      /// Icon DataTemplate
      /// </summary>
      private static ConceptListTemplate _smallIconDataTemplate = null;

      /// <summary>
      /// Large icon DataTemplate
      /// </summary>
      private static ConceptListTemplate _largeIconDataTemplate = null;

      #endregion

      #region AddCommands
      /// <summary>
      /// Picks a factory, creates an element, names it uniquely, places it and optionally opens its
      /// editor. The selection dialog is skipped only when exactly one factory is offered and the
      /// list allows auto-selection. Returns null if either dialog is cancelled; after a cancelled
      /// edit the element is removed again, so the list ends as before.
      /// </summary>
      public static ConceptElement AddInConceptDynamicList( this ConceptDynamicList list, ConceptFactories factories, bool canEdit = true, int index = -1 )
      {
        ConceptFactory factory = null;
        if ( factories.Count == 1 && list.AutoSelectIfUniqueFactory )
          factory = factories.First;
        else
          factory = ShowFactorySelectionView( Intl.Format( "Concept.Model.Wpf.ConceptModelWpfUtils.SelectTypeOf", "Select your {0}", list.DisplayName ), factories, false, list.Factory.Id );

        if ( factory != null )
        {
          ConceptElement obj = factory.CreateObject();

          // The base of the name is the factory display name, made unique within the list before
          // insertion.
          obj.Name = list.GenerateUniqueName( obj, obj.Factory.DisplayName.ToString() );
          // -1 appends, and any other value up to Count goes to Insert, with Count meaning the
          // end. Anything larger throws before the list changes. Example: with 3 items, index 3
          // inserts last and index 4 throws.
          if ( index == -1 )
            list.Add( obj );
          else if ( index <= list.Count )
            list.Insert( index, obj );
          else
            throw new NotSupportedException( "Index out of bound" );

          if ( canEdit )
          {
            // EditProperties(true) restores nothing on cancel, so this removal is what undoes the
            // addition.
            if ( !obj.EditProperties( true ) )
            {
              list.Remove( obj );
              return null;
            }
            else
              return obj;
          }
          else
            return obj;
        }
        return null;
      }

      /// <summary>
      /// Same flow as AddInConceptDynamicList without a choice of type: the list's ElementFactory
      /// always creates the element, so only the editor dialog can appear.
      /// </summary>
      public static ConceptElement AddInConceptStaticList( this ConceptStaticList list, bool canEdit = true, int index = -1 )
      {
        ConceptElement obj = list.ElementFactory.CreateObject();

        obj.Name = list.GenerateUniqueName( obj, obj.Factory.DisplayName.ToString() );
        if ( index == -1 )
          list.Add( obj );
        else if ( index <= list.Count )
          list.Insert( index, obj );
        else
            throw new NotSupportedException("Index out of bound");

        if ( canEdit )
        {
          if ( !obj.EditProperties(true) )
          {
            list.Remove( obj );
            return null;
          }
        }

        return obj;
      }

      /// <summary>
      /// Overload that supplies a default localized title.
      /// </summary>
      public static ConceptFactory ShowFactorySelectionView( ConceptFactories factories, bool isCategorized = false, string userPreferenceName = "ListFactories" )
      {
        return ShowFactorySelectionView( new IntlText( "Concept.Model.Wpf.ConceptModelWpfUtils.SelectType", "Select type" ), factories, isCategorized, userPreferenceName );
      }

      /// <summary>
      /// Shows the factories in a modal ConceptListDisplayer and returns the selected one. Returns
      /// null when the dialog is not confirmed or the selection is not a ConceptFactory. The first
      /// factory is preselected, so confirming at once yields it.
      /// </summary>
      public static ConceptFactory ShowFactorySelectionView( IntlText title, ConceptFactories factories, bool isCategorized = false, string userPreferenceName = "ListFactories" )
      {
        ConceptListDisplayer displayer = new ConceptListDisplayer();
        displayer.ItemsSource = factories;
        displayer.IsCategorizable = true;
        // Categorizing is always offered; isCategorized only sets whether the list starts
        // categorized.
        displayer.IsCategorized = isCategorized;
        displayer.UserPreferenceName = userPreferenceName;

        if ( factories.Count > 0 )
          displayer.SelectedItem = factories.First;
        displayer.MouseDoubleClick += ( s, ea ) =>
        {
          // OriginalSource is the innermost element hit, and its DataContext is inherited from the
          // item it sits in. The check sends only double-clicks on a factory item to
          // WindowEditSingleContent.Validate.
          FrameworkElement element = ea.OriginalSource as FrameworkElement;
          if ( element != null && element.DataContext is ConceptFactory )
            WindowEditSingleContent.Validate( displayer );
        };
        displayer.Margin = new Thickness( 5 );
        Nullable<bool> result = ModalHelper.Show( displayer, title.ToString(), 250, 500 );
        if ( result != null && result == true )
          return displayer.SelectedItem as ConceptFactory;
        return null;
      }

      #endregion
      #region ViewRetrieval
      /// <summary>
      /// Chooses an editor for one property value, trying in order: a ConceptViewAttribute for this
      /// subject on the property itself, then an attribute on the property's type or on its plugin
      /// edit control, then a physical-unit editor, and last the built-in default editor. Only the
      /// property-level path also applies the view-property, localized and binding attributes found
      /// on the property.
      /// </summary>
      public static FrameworkElement RetrievePropertyEditor( object modelObject, PropertyInfo propertyInfo, IntlText name, Binding valueBinding, string subject )
      {
        object[] propertyAttributes = propertyInfo.GetCustomAttributes( typeof( ConceptViewAttribute ), true );
        ConceptViewAttribute viewAttribute = GetConceptViewAttribute(propertyAttributes, subject);

        if ( viewAttribute != null )
        {
          // A type that cannot be constructed yields an error editor instead of null, so the throw
          // below is reached only when the created object is not a Control.
          Control editor = CreatePropertyEditor( viewAttribute.Type );
          if ( editor != null )
          {
            // The value binding targets ViewPropertyName, or DataContext when that name is empty.
            SetViewBinding( editor, viewAttribute.ViewPropertyName, valueBinding );
            // When the attribute names a model property, the display name is pushed into that
            // editor property and converted if its type differs.
            if ( viewAttribute.ModelPropertyName != string.Empty )
              SetViewParameter( editor, viewAttribute.ModelPropertyName, name );

            SetViewParameters( editor, modelObject, propertyInfo, subject );
            return editor;
          }
          else
            throw new NotSupportedException( "The editor must be a control" );
        }

        // false keeps RetrieveTypeEditor from falling back to the default editor, so the
        // physical-unit check below still gets its turn.
        FrameworkElement editorFrameworkElement = RetrieveTypeEditor( propertyInfo.PropertyType, name, valueBinding, subject, false );
        if ( editorFrameworkElement != null )
          return editorFrameworkElement;
        else
        {
          editorFrameworkElement = RetrievePropertyWithAttributeEditor( modelObject, propertyInfo, name, valueBinding, subject );
          if ( editorFrameworkElement != null )
            return editorFrameworkElement;
          else
            return RetrieveDefaultPropertyEditor( propertyInfo.PropertyType, name, valueBinding, subject );
        }
      }

      /// <summary>
      /// Returns a PhysicalUnitEditor when the property declares a physical unit dimension,
      /// otherwise null. The editor's DataContext is the owning object and its value is bound
      /// through the double value property; the dimension is only tested for null here.
      /// </summary>
      private static FrameworkElement RetrievePropertyWithAttributeEditor( object modelObject, PropertyInfo propertyInfo, IntlText name, Binding valueBinding, string subject )
      {
        PhysicalUnitDimension dimensions = propertyInfo.GetAttributePhysicalUnitDimension();
        if ( dimensions != null )
        {
          PhysicalUnitEditor editor = new PhysicalUnitEditor();
          editor.DataContext = modelObject;

          Binding titleBinding = new Binding();
          titleBinding.Source = name;
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, titleBinding );
          editor.SetBinding( GenericValueEditor<double>.ValueProperty, valueBinding );
          return editor;
        }
        return null;
      }


      /// <summary>
      /// Looks for a ConceptViewAttribute matching the subject on the value type. Failing that, it
      /// asks PluginClassManager for an edit control registered for the type and uses it only if
      /// that control type carries a matching attribute itself. In the first case the attribute's
      /// Type is created; in the plugin case the plugin type itself is. Without any attribute,
      /// returnDefaultIfNull chooses between the built-in default editor and null.
      /// </summary>
      public static FrameworkElement RetrieveTypeEditor(System.Type propertyType, IntlText name, Binding valueBinding, string subject, bool returnDefaultIfNull = true)
      {
        ConceptViewAttribute viewAttribute = null;
        System.Type controlType = null;
        System.Type viewPropertyType = null;

        // Type
        object[] customAttributes = propertyType.GetCustomAttributes( typeof( ConceptViewAttribute ), true );
        viewAttribute = GetConceptViewAttribute( customAttributes, subject );
        if ( viewAttribute != null )
        {
          controlType = viewAttribute.Type;
          viewPropertyType = propertyType;
        }
        else
        {
          // Lets a plugin supply an editor for a type that carries no attribute of its own.
          System.Type pluginEditControlType = PluginClassManager.GetEditControl( propertyType );
          if ( pluginEditControlType != null )
          {
            customAttributes = pluginEditControlType.GetCustomAttributes(typeof(ConceptViewAttribute), true);
            viewAttribute = GetConceptViewAttribute(customAttributes, subject);
            if ( viewAttribute != null )
            {
              controlType = pluginEditControlType;
              viewPropertyType = pluginEditControlType;
            }
          }
        }

        if ( viewAttribute != null )
        {
          Control editor = CreatePropertyEditor( controlType );
          if ( editor != null )
          {
            SetViewBinding( editor, viewAttribute.ViewPropertyName, valueBinding );
            if ( viewAttribute.ModelPropertyName != string.Empty )
              SetViewParameter( editor, viewAttribute.ModelPropertyName, name );

            // Parameters come from ConceptViewPropertyAttribute on the value type, or on the
            // plugin type in the plugin case.
            SetViewParameters( editor, viewPropertyType, subject );
            return editor;
          }
          else
            throw new NotSupportedException( "The editor must be a control" );
        }

        if ( returnDefaultIfNull )
          return RetrieveDefaultPropertyEditor( propertyType, name, valueBinding, subject );
        else
          return null;
      }

      /// <summary>
      /// Returns the first ConceptViewAttribute whose Subject equals the requested one exactly, or
      /// null for a null array or no match. Example: subjects ["Preview", ""] with subject ""
      /// return the second; with "Manager" they return null, because nothing falls back to the
      /// empty subject here.
      /// </summary>
      private static ConceptViewAttribute GetConceptViewAttribute(object[] attributes, string subject)
      {
        ConceptViewAttribute viewAttribute = null;
        if (attributes!=null)
          foreach (ConceptViewAttribute viewAttributeTmp in attributes.OfType<ConceptViewAttribute>())
            if (viewAttributeTmp.Subject == subject)
            {
              viewAttribute = viewAttributeTmp;
              break;
            } 
        return viewAttribute;
      }

      /// <summary>
      /// Construction failures, including a type without a parameterless constructor, are caught
      /// and wrapped in a ConceptElementErrorEditor carrying the exception. null comes back only
      /// when the created object is not a Control.
      /// </summary>
      private static Control CreatePropertyEditor( Type editorType )
      {
        Control propertyEditor = null;
        try
        {
          propertyEditor = Activator.CreateInstance( editorType ) as Control;
        }
        catch ( Exception e )
        {
          propertyEditor = new ConceptElementErrorEditor() { Exception = e };
        }
        return propertyEditor;        
      }

      /// <summary>
      /// Merges plain and localized view-property attributes from the property into one list and
      /// applies those whose Subject matches. Each ConceptViewPropertyBindingAttribute then binds a
      /// property of modelObject to the named editor dependency property.
      /// </summary>
      private static void SetViewParameters( Control propertyEditor, object modelObject, PropertyInfo propertyInfo, string subject )
      {
        List<object> attributes = propertyInfo.GetCustomAttributes( typeof( ConceptViewPropertyAttribute ), true ).ToList();

        object[] intlAttributes = propertyInfo.GetCustomAttributes( typeof( ConceptViewPropertyIntlAttribute ), true );
        foreach ( ConceptViewPropertyIntlAttribute intlAttribute in intlAttributes )
          attributes.Add( new ConceptViewPropertyAttribute( intlAttribute.Name, new IntlText( intlAttribute.IntlKey, intlAttribute.DefaultValue ), intlAttribute.Subject ) );

        SetViewParameters( propertyEditor, attributes.ToArray(), subject );

        object[] bindingsAttributes = propertyInfo.GetCustomAttributes( typeof( ConceptViewPropertyBindingAttribute ), true );
        foreach ( ConceptViewPropertyBindingAttribute bindingAttribute in bindingsAttributes )
        {
          Binding binding = new Binding();
          // The source is the owning object rather than the property value, so an attribute can
          // expose any other property of the owner to the editor.
          binding.Source = modelObject;
          binding.Path = new PropertyPath( bindingAttribute.ModelPropertyName );
          SetViewBinding( propertyEditor, bindingAttribute.ViewPropertyName, binding );
        }
      }

      /// <summary>
      /// Counterpart for types: only ConceptViewPropertyAttribute is read here, not the localized
      /// or binding attributes.
      /// </summary>
      private static void SetViewParameters( Control propertyEditor, Type propertyType, string subject )
      {
        object[] attributes = propertyType.GetCustomAttributes( typeof( ConceptViewPropertyAttribute ), true );
        SetViewParameters( propertyEditor, attributes, subject );
      }

      private static void SetViewParameters( Control propertyEditor, object[] attributes, string subject )
      {
        // Applies an attribute only when IsValid is true and its Subject matches exactly; a
        // property name not found on the editor produces a diagnostic rather than an exception.
        foreach ( ConceptViewPropertyAttribute attribute in attributes )
        {
          if ( attribute.IsValid && (attribute.Subject == subject) )
            SetViewParameter( propertyEditor, attribute.Name, attribute.Value );
        }
      }

      /// <summary>
      /// Resolves the dependency property by name on the editor's runtime type; an empty name makes
      /// the binding drive DataContext. If no such dependency property exists, the binding is
      /// dropped and a diagnostic is written instead of throwing.
      /// </summary>
      private static void SetViewBinding( Control propertyEditor, string viewPropertyName, Binding binding )
      {
        if ( viewPropertyName == string.Empty )
          viewPropertyName = FrameworkElement.DataContextProperty.Name;

        DependencyPropertyDescriptor propertyDescriptor = DependencyPropertyDescriptor.FromName( viewPropertyName, propertyEditor.GetType(), propertyEditor.GetType() );
        if ( propertyDescriptor != null )
          propertyEditor.SetBinding( propertyDescriptor.DependencyProperty, binding );
        else
          ConceptUtilsUtils.WriteDiagnostic( string.Format( "Dependency property '{0}' not found on type '{1}'", viewPropertyName, propertyEditor.GetType().ToString() ) );
      }

      /// <summary>
      /// Sets a CLR property on the editor by reflection. An exact type match is assigned directly,
      /// so even a value of a derived type takes the converter path. That path tries the property's
      /// TypeConverter on the value itself, then on its ToString() text. Example: an IntlText for a
      /// string property cannot go through StringConverter directly, so its text is converted and
      /// assigned.
      /// </summary>
      private static void SetViewParameter( Control propertyEditor, string propertyName, object propertyValue )
      {
        PropertyInfo property = propertyEditor.GetType().GetProperty( propertyName );
        if ( property != null )
        {
          if ( property.PropertyType == propertyValue.GetType() )
            property.SetValue( (object)propertyEditor, propertyValue, null );
          else
          {
            PropertyDescriptor propertyDescriptor = TypeDescriptor.GetProperties( propertyEditor )[ propertyName ];
            try
            {
              object propertyValueConverted;
              if ( propertyDescriptor.Converter.CanConvertFrom( propertyValue.GetType() ) )
                propertyValueConverted = propertyDescriptor.Converter.ConvertFrom( propertyValue );
              else
                propertyValueConverted = propertyDescriptor.Converter.ConvertFrom( propertyValue.ToString() );

              // A converter that returns null leaves the property unchanged.
              if ( propertyValueConverted != null )
                property.SetValue( propertyEditor, propertyValueConverted, null );
            }
            catch ( Exception e )
            {
              ConceptUtilsUtils.WriteDiagnostic( string.Format( "Property '{0}' of type '{1}' could not be converted from '{2}' with message '{3}'", propertyName, propertyEditor.GetType().ToString(), propertyValue.ToString(), e.Message ) );
            }
          }
        }
        else
          ConceptUtilsUtils.WriteDiagnostic( string.Format( "Property '{0}' not found on type '{1}'", propertyName, propertyEditor.GetType().ToString() ) );
      }
      #endregion
      #region DefaultProperties

      /// <summary>
      /// Maps a value type to a built-in titled editor: the integer types listed to IntegerEditor,
      /// bool, double and string (plus string[]) to their own editors, enums to EnumEditor and
      /// ConceptComponent types to ConceptElementDefaultEditor. Lists and collections that are not
      /// ConceptContainer types get null. Any other type retries RetrieveTypeEditor once with the
      /// empty subject; that retry throws if it lands here again, because the subject is then
      /// empty.
      /// </summary>
      public static FrameworkElement RetrieveDefaultPropertyEditor( Type propertyType, IntlText pseudoName, Binding binding, string subject = "" )
      {
        Binding titleBinding = new Binding();
        // The title binding has no path, so the editor's title is bound to the IntlText object
        // itself.
        titleBinding.Source = (object)pseudoName;
        FrameworkElement editorFrameworkElement = null;

        if ( propertyType == typeof( uint ) || propertyType == typeof( byte ) || propertyType == typeof( ushort ) || propertyType == typeof( short ) || propertyType == typeof( int ) || propertyType == typeof( short ) )
        {
          IntegerEditor editor = new IntegerEditor();
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, (BindingBase)titleBinding );
          editor.SetBinding( GenericValueEditor<int>.ValueProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)editor;
        }
        else if ( propertyType == typeof( bool ) )
        {
          BoolEditor editor = new BoolEditor();
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, (BindingBase)titleBinding );
          editor.SetBinding( GenericValueEditor<bool>.ValueProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)editor;
        }
        else if ( propertyType == typeof( double ) )
        {
          DoubleEditor editor = new DoubleEditor();
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, (BindingBase)titleBinding );
          editor.SetBinding( GenericValueEditor<double>.ValueProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)editor;
        }
        else if ( propertyType == typeof( string ) || propertyType == typeof( string[] ) )
        {
          StringEditor editor = new StringEditor();
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, (BindingBase)titleBinding );
          editor.SetBinding( GenericValueEditor<string>.ValueProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)editor;
        }
        else if ( propertyType.IsSubclassOf( typeof( Enum ) ) )
        {
          EnumEditor editor = new EnumEditor();
          editor.SetBinding( SharedColumnsTitledEditor.TitleProperty, (BindingBase)titleBinding );
          editor.SetBinding( GenericValueEditor<object>.ValueProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)editor;
        }
        else if ( ( typeof( IList ).IsAssignableFrom( propertyType ) && !propertyType.IsA( typeof( ConceptContainer ) ) ) || IsGenericList(propertyType))
        {
          editorFrameworkElement = null;
        }
        else if ( propertyType.IsA( typeof( ConceptComponent ) ) )
        {
          // The subject reaches the nested editor when the bound source is a ConceptComponent with
          // HasSubject, or is not a ConceptComponent at all; otherwise the nested editor gets the
          // empty subject.
          bool isSubjectContext = true;
          ConceptComponent conceptComponent = binding.Source as ConceptComponent;
          if ( conceptComponent != null )
            isSubjectContext = conceptComponent.HasSubject;

          ConceptElementDefaultEditor elementEditor = new ConceptElementDefaultEditor();
          elementEditor.Subject = isSubjectContext ? subject : "";
          elementEditor.SetBinding( ConceptElementDefaultEditor.ElementProperty, (BindingBase)binding );
          editorFrameworkElement = (FrameworkElement)elementEditor;
        }
        else if ( subject != "" )
          editorFrameworkElement = RetrieveTypeEditor( propertyType, pseudoName, binding, "", true );
        else
          throw new Exception( "Error loading properties - Type unknown : " + propertyType );

        return editorFrameworkElement;
      }
      #endregion
      /// <summary>
      /// True when the type implements some ICollection&lt;T&gt;. List&lt;int&gt; qualifies; a type
      /// implementing only IEnumerable&lt;T&gt; does not.
      /// </summary>
      private static bool IsGenericList( Type propertyType )
      {
        return propertyType.GetInterfaces().Where( i => i.IsGenericType ).Any( i => i.GetGenericTypeDefinition() == typeof( ICollection<> ) );
      }

      /// <summary>
      /// Builds the default menu only when the component's Container is a ConceptList, and returns
      /// null rather than an empty sequence otherwise. Each command captures the component and
      /// reads its Container again when executed.
      /// </summary>
      public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForComponent( ConceptComponent component )
      {
        List<ApplicationFunctionItem> items = null;
        ConceptList list = component.Container as ConceptList;
        if ( list != null )
        {
          items = new List<ApplicationFunctionItem>()
                {
                  new ApplicationFunctionCommand( Intl.Clone, GetImage( "Images/Clone16x16.png" ), CommandClone( component ), Intl.Clone ),
                  new ApplicationFunctionCommand( Intl.InsertBefore, GetImage( "Images/InsertBefore16x16.png" ), CommandInsertBefore( component ), Intl.InsertBefore ),
                  new ApplicationFunctionCommand( Intl.InsertAfter, GetImage( "Images/InsertAfter16x16.png" ), CommandInsertAfter( component ), Intl.InsertAfter ),
                  new ApplicationFunctionSeparator(),
                  new ApplicationFunctionCommand( Intl.Up, GetImage( "Images/Up16x16.png" ), CommandMoveUp( component ), Intl.Up ),
                  new ApplicationFunctionCommand( Intl.Down, GetImage( "Images/Down16x16.png" ), CommandMoveDown( component ), Intl.Down ),
                  new ApplicationFunctionSeparator(),
                  new ApplicationFunctionCommand( Intl.Remove, GetImage( "Images/Delete16x16.png" ), CommandDelete( component ), Intl.Remove ),
                };
        }
        return items;
      }
      /// <summary>
      /// An iterator, so the commands and images are created each time the sequence is enumerated,
      /// not when the method is called.
      /// </summary>
      public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForList( ConceptList list )
      {
        yield return new ApplicationFunctionCommand( Intl.Add, GetImage( "Images/Add16x16.png" ), CommandAdd( list ), Intl.Add );
        yield return new ApplicationFunctionSeparator();
        yield return new ApplicationFunctionCommand( Intl.Clear, GetImage( "Images/Clear16x16.png" ), CommandClear( list ), Intl.Clear );
      }


      /// <summary>
      /// Always null; ContextMenu returns this value for a ConceptDynamicComponent.
      /// </summary>
      public static IEnumerable<ApplicationFunctionItem> DefaultApplicationFunctionsForDynamicComponent
      {
        get
        {
          return null;
        }
      }


      /// <summary>
      /// The clone is appended at the end of the list, not beside the original, after its name is
      /// made unique starting from the original's name.
      /// </summary>
      public static WpfCommand CommandClone( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
          {
            ConceptElement newObject = component.Clone();
            newObject.Name = list.GenerateUniqueName( newObject, newObject.Name );
            list.Add( newObject );
          }
        };
        return command;
      }

      /// <summary>
      /// Passes the component's current index, so the component and the items after it move down
      /// one place. The new item is added with canEdit false, so no property editor opens. Dynamic
      /// lists get factories for the list's item type, and the type dialog may still appear.
      /// </summary>
      public static WpfCommand CommandInsertBefore( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
          {
            int index = list.IndexOf( component );
            if ( list is ConceptStaticList )
              ( list as ConceptStaticList ).AddInConceptStaticList( false, index );
            else if ( list is ConceptDynamicList )
            {
              ConceptFactories factories = list.FactoriesOf( list.AllConceptFactories(), list.ItemType );
              ( list as ConceptDynamicList ).AddInConceptDynamicList( factories, false, index );
            }
          }
        };
        return command;
      }

      /// <summary>
      /// Same as CommandInsertBefore with index + 1. Example: for the last of 3 items at index 2,
      /// the insertion index is 3, which equals Count and appends.
      /// </summary>
      public static WpfCommand CommandInsertAfter( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
          {
            int index = list.IndexOf( component );
            if ( list is ConceptStaticList )
              ( list as ConceptStaticList ).AddInConceptStaticList( false, index + 1 );
            else if ( list is ConceptDynamicList )
            {
              ConceptFactories factories = list.FactoriesOf( list.AllConceptFactories(), list.ItemType );
              ( list as ConceptDynamicList ).AddInConceptDynamicList( factories, false, index + 1 );
            }
          }
        };
        return command;
      }

      /// <summary>
      /// Executed moves the component one place towards the front. CanExecuteChecking disables the
      /// command outside a list or when the component is already first, which keeps Move from
      /// receiving index -1.
      /// </summary>
      public static WpfCommand CommandMoveUp( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
          {
            int index = list.IndexOf( component );
            list.Move( index, index - 1 );
          }
        };
        command.CanExecuteChecking += ( s, e ) =>
          {
            ConceptList list = component.Container as ConceptList;
            e.CanExecute = list != null && !( list.Items[ 0 ] == component );
          };
        return command;
      }

      /// <summary>
      /// Mirror of CommandMoveUp; disabled when the component is already the last item.
      /// </summary>
      public static WpfCommand CommandMoveDown( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
          {
            int index = list.IndexOf( component );
            list.Move( index, index + 1 );
          }
        };
        command.CanExecuteChecking += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          e.CanExecute = list != null && !( list.Items[ list.Count - 1 ] == component );
        };
        return command;
      }

      /// <summary>
      /// Removes at once without asking; CommandClear asks first.
      /// </summary>
      public static WpfCommand CommandDelete( ConceptComponent component )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          ConceptList list = component.Container as ConceptList;
          if ( list != null )
            list.Remove( component );
        };
        return command;
      }

      /// <summary>
      /// Appends without opening the editor; dynamic lists take their factories from
      /// AllConceptFactories(list.ItemType).
      /// </summary>
      public static WpfCommand CommandAdd( ConceptList list )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          if ( list is ConceptStaticList )
            ( list as ConceptStaticList ).AddInConceptStaticList( false );
          else if ( list is ConceptDynamicList )
          {
            ConceptFactories factories = list.AllConceptFactories( list.ItemType );
            ( list as ConceptDynamicList ).AddInConceptDynamicList( factories, false );
          }
        };
        return command;
      }

      /// <summary>
      /// Clears only when the warning is answered with Yes; any other answer leaves the list
      /// unchanged.
      /// </summary>
      public static WpfCommand CommandClear( ConceptList list )
      {
        WpfCommand command = new WpfCommand();
        command.Executed += ( s, e ) =>
        {
          MessageBoxResult result = ConceptMessage.ShowWarning( Intl.Format("Concept.Model.Wpf.ConceptModelWpfUtils.ClearQuestion", "Are you sure you want to clear the list : {0} ?", list.DisplayName),MessageBoxButton.YesNo);
          if ( result == MessageBoxResult.Yes )
          {
            list.Clear();
          }
        };
        return command;
      }


      /// <summary>
      /// Picks the menu source in priority order: the element's own IContextMenuProvider, then the
      /// component, list and dynamic-component defaults. Returns null when none applies. The first
      /// matching check wins, so a provider overrides every default.
      /// </summary>
      public static IEnumerable<ApplicationFunction> ContextMenu( ConceptElement element )
      {
        if ( element is IContextMenuProvider )
          return ( element as IContextMenuProvider ).ContextMenu;

        if ( element is ConceptComponent )
          return DefaultApplicationFunctionsForComponent( element as ConceptComponent );

        if ( element is ConceptList )
          return DefaultApplicationFunctionsForList( element as ConceptList );

        if ( element is ConceptDynamicComponent )
          return DefaultApplicationFunctionsForDynamicComponent;

        return null;
      }
    }
  }
