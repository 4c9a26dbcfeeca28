/*
 * Static helpers for a model of concept elements. They read custom attributes off types and
 * properties to decide names, categories, visibility, serialization order, subjects and
 * auto-creation. They filter factory collections by base type, visibility and container
 * acceptance. They also load and save elements through data-store nodes and XML files.
 * CreateObjectFromFile loads an XmlDataStore and passes it as the root node to
 * CreateObjectFromNode, which reads "Factory" and then hands over to ReadElementFromNode;
 * SaveObjectToFile mirrors this through SaveObjectToNode. Subject lists act as filters: a null
 * list stands for the default, and an empty-string entry marks the default subject.
 */
using Concept.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml;

namespace Concept.Model
{
  /// <summary>
  /// The tools method aren't strongly ordered, They are in the order we use it most often
  /// </summary>
  public static class ConceptModelUtils
  {
    #region Constructor and Destructor
    /// <summary>
    /// Runs once, before the first use of any member. An exception from the startup check would
    /// make the type initializer fail, and every later access would then throw
    /// TypeInitializationException.
    /// </summary>
    static ConceptModelUtils()
    {
      ConceptLicenseUtils.CheckApplicationStartUp();
      _typeNames = new Dictionary<Type, IntlText>();
    }
    #endregion

    public const string ChildrenPropertyName = "Children";

    #region retrieval methods
    /// <summary>
    /// A factory is kept only when both tests pass: the container accepts it, and IsTypeValid
    /// passes its Type against the base type. That second test means the Type is assignable to the
    /// base type, visible and not abstract.
    /// </summary>
    public static ConceptFactories FactoriesOf(ConceptContainer container, ConceptFactories source, Type type)
    {
      ConceptFactories result = new ConceptFactories();

      foreach (ConceptFactory factory in source)
      {
        if (container.CanAccept(factory))
        {
          if (IsTypeValid(factory.Type, type))
          {
            result.RegisterFactory(factory);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Applies the same IsTypeValid filter as the container overload, without asking any container.
    /// </summary>
    public static ConceptFactories FactoriesOf(ConceptFactories source, Type type)
    {
      ConceptFactories result = new ConceptFactories();

      foreach (ConceptFactory factory in source)
      {
        if (IsTypeValid(factory.Type, type))
        {
          result.RegisterFactory(factory);
        }
      }
      return result;
    }

    /// <summary>
    /// Builds a new factory for each matching type. Unlike IsTypeValid, this test uses IsSubclassOf
    /// or equality, so an interface passed as the base type matches nothing. Visibility and
    /// abstractness are not checked here.
    /// </summary>
    public static ConceptFactories FactoriesOf(IEnumerable<Type> source, Type type)
    {
      ConceptFactories result = new ConceptFactories();
      foreach (Type entry in source)
      {
        if (entry.IsSubclassOf(type) || entry == type)
        {
          result.RegisterFactory(new ConceptFactory(entry));
        }
      }
      return result;
    }
    #endregion

    #region Attributes
    /// <summary>
    /// Attributes are looked up with inherit set to true, so an id declared on a base class also
    /// applies. Without any such attribute the result is the empty string.
    /// </summary>
    public static string GetAttributeFactoryId(Type type)
    {     
      object[] attributes = type.GetCustomAttributes(typeof(ConceptFactoryIdAttribute), true);
      
      if (attributes.Length > 0)
      {
        return ((ConceptFactoryIdAttribute)attributes[0]).FactoryId;
      }
      return string.Empty;
    }

    /// <summary>
    /// Extension form; an undecorated type counts as not visible.
    /// </summary>
    public static bool GetAttributeVisible(this Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(ConceptVisibleAttribute), true);
      
      return attributes.Length > 0 && ((ConceptVisibleAttribute)attributes[0]).IsVisible;
    }

    /// <summary>
    /// An attribute on the property wins over one on the property's type. A null property gives
    /// false.
    /// </summary>
    public static bool GetAttributeVisible(PropertyInfo propertyInfo)
    {
      if (propertyInfo != null)
      {
        object[] attributes = propertyInfo.GetCustomAttributes(typeof(ConceptVisibleAttribute), true);
        
        if (attributes.Length > 0)
        {
          return ((ConceptVisibleAttribute)attributes[0]).IsVisible;
        }
        return GetAttributeVisible(propertyInfo.PropertyType);
      }
      return false;
    }

    /// <summary>
    /// Tri-state result: null means the type carries no attribute, which lets callers fall back to
    /// another rule.
    /// </summary>
    public static bool? GetAttributeViewVisible(Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(ConceptViewVisibleAttribute), true);

      if (attributes.Length > 0)
      {
        return ((ConceptViewVisibleAttribute)attributes[0]).IsVisible;
      }
      return null;
    }

    /// <summary>
    /// Resolution order: the attribute on the property, then the attribute on the property type. If
    /// the type is undecorated, the property counts as view-visible exactly when it is serialized.
    /// Example: an undecorated int property marked ConceptSerialized returns true.
    /// </summary>
    public static bool GetAttributeViewVisible(PropertyInfo property)
    {
      object[] attributes = property.GetCustomAttributes(typeof(ConceptViewVisibleAttribute), true);
      
      if (attributes.Length > 0)
      {
        return ((ConceptViewVisibleAttribute)attributes[0]).IsVisible;
      }
      bool? isVisibleByType = GetAttributeViewVisible(property.PropertyType);
      // not decorated
      if (isVisibleByType == null)
      {
        int order;
        return GetAttributeIsSerialized(property, out order);
      }
      if (isVisibleByType == false)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Cache of computed type names, shared by all threads through the lock in GetAttributeName;
    /// entries are never removed.
    /// </summary>
    private static Dictionary<Type, IntlText>        _typeNames;

    /// <summary>
    /// The lookup and the computation both run under the lock, so each type's name is computed
    /// once. The attribute name wins. Otherwise a generic type that IsA reports as a ConceptList
    /// gets its first type argument's name plus "s", so a list of Foo gives "Foos". Other generic
    /// types drop the arity suffix, so "Dictionary`2" gives "Dictionary".
    /// </summary>
    public static IntlText GetAttributeName(Type type)
    {
      IntlText name;
      
      lock (_typeNames)
      {
        if (_typeNames.TryGetValue(type, out name))
        {
          return name;
        }
        
        object[] attributes1 = type.GetCustomAttributes(typeof(BaseConceptNameAttribute), true);
        if (attributes1.Length > 0)
        {
          name = (IntlText)(((BaseConceptNameAttribute)attributes1[0]).Name);
        }
        else
        {
          if (type.IsGenericType)
          {
            if (ConceptUtilsUtils.IsA(type, typeof(ConceptList)))
            {
              name = new IntlText(string.Format("{0}s", type.GetGenericArguments()[0].Name));
            }
            else
            {
              name = new IntlText(type.Name.Split(new char[] { '`' })[0]);
            }
          }
          else
          {
            name = new IntlText(type.Name);
          }
        }
        
        _typeNames[type] = name;
      }

      return name;
    }

    /// <summary>
    /// Not cached. The result is the attribute name if present, else defaultName, else the
    /// property's own name.
    /// </summary>
    public static IntlText GetAttributeName(PropertyInfo info, string defaultName = null)
    {
      object[] attributes1 = info.GetCustomAttributes(typeof(BaseConceptNameAttribute), true);
      if (attributes1.Length > 0)
      {
        return ((BaseConceptNameAttribute)attributes1[0]).Name;
      }
      if (defaultName != null) 
      {
        return new IntlText(defaultName);
      }
      
      return new IntlText(info.Name);
    }

    private const char GenericSeparator = '`';

    /// <summary>
    /// This gets us the category name when instantiated from a <see cref="ConceptElement"/> static
    /// method (the result depends on the factory). Default for unknown is "Common".
    /// </summary>
    public static IntlText GetAttributeCategory(object element)
    {
      // For a factory, the category comes from the type it creates rather than from the
      // ConceptFactory class itself.
      if (element is ConceptFactory)
      {
        return GetAttributeCategory(((ConceptFactory)element).Type);
      }
    	return GetAttributeCategory(element.GetType());
    }

    /// <summary>
    /// This gets us the category name when instantiated from a <see cref="ConceptElement"/> static
    /// method (the result depends on the factory).
    /// </summary>
    public static IntlText GetAttributeCategory(Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(BaseConceptCategoryAttribute), true);
      
      if (attributes.Length > 0)
      {
        return ((BaseConceptCategoryAttribute)attributes[0]).Category;
      }
      // Undecorated types share the localizable "Common" category.
      return new IntlText("Concept.Model.ConceptModelUtils.DefaultCategory", "Common");
    }

    /// <summary>
    /// This gets us the details when instantiated from a <see cref="ConceptElement"/> static
    /// method (the result depends on the factory).
    /// </summary>
    public static IntlText GetAttributeDetails(Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(BaseConceptDetailsAttribute), true);
      
      if (attributes.Length > 0)
      {
        return ((BaseConceptDetailsAttribute)attributes[0]).Details;
      }
      // Returns null rather than empty text when the type has no details attribute.
      return null;
    }

    /// <summary>
    /// This gets us the view type when instantiated from a <see cref="ConceptElement"/> static
    /// method (the result depends on the factory).
    /// </summary>
    public static IEnumerable<Type> GetAttributeView(Type type)
    {
      // The attribute array is fetched at once and only the projection is deferred. The sequence
      // holds one view type for each ConceptViewAttribute and is empty when there are none.
      return from attribute in type.GetCustomAttributes(typeof(ConceptViewAttribute), true)
             select ((ConceptViewAttribute)attribute).Type;
    }

    public static bool GetAttributeRoot(Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(ConceptRootAttribute), true);
      
      return attributes.Length > 0 && ((ConceptRootAttribute)attributes[0]).IsRoot;
    }

    /// <summary>
    /// An unserialized property gets index int.MaxValue, so ordering by index would place it after
    /// every serialized property.
    /// </summary>
    public static bool GetAttributeIsSerialized(PropertyInfo property, out int index)
    {
      object[] attributes = property.GetCustomAttributes(typeof(ConceptSerializedAttribute), true);
      
      if (attributes.Length > 0)
      {
        index = ((ConceptSerializedAttribute)attributes[0]).Index;
        return true;
      }
      index = int.MaxValue;
      return false;
    }

    public static IEnumerable<string> GetAttributeSubjects(PropertyInfo property)
    {
      // Every ConceptSerializedAttribute on the property contributes its Subject, so one property
      // can belong to several subjects.
      object[] attributes = property.GetCustomAttributes(typeof(ConceptSerializedAttribute), true);
      List<string> result = new List<string>();

      if (attributes.Length > 0)
      {
        foreach (ConceptSerializedAttribute conceptSerialized in attributes)
          result.Add(conceptSerialized.Subject);
      }
      else if (GetAttributeViewVisible(property.PropertyType) == true)
      {
        // A property with no serialized attribute but a view-visible type belongs only to the
        // default subject, which is the empty string.
        result.Add(string.Empty);
      }
      else
      {
        // Null, as opposed to an empty list, tells callers that the property belongs to no subject
        // at all.
        result = null;
      }
      return result;
    }

    /// <summary>
    /// This gets us the auto create flag "inherited" from the type (where it's only defaulting) if it exists.
    /// </summary>
    public static bool GetAttributeIsAutoCreateByDefault(Type type)
    {
      object[] attributes = type.GetCustomAttributes(typeof(ConceptAutoCreateDefault), true);
      
      return attributes.Length > 0 && ((ConceptAutoCreateDefault)attributes[0]).MustAutoCreate;
    }

    /// <summary>
    /// This gets us the auto create flag from the property as a nullable bool and also passes the name
    /// </summary>
    public static bool? GetAttributeIsAutoCreate(PropertyInfo property, out string name)
    {
      // Null together with an empty name means the property is undecorated. Callers can then
      // consult the type-level default from GetAttributeIsAutoCreateByDefault.
      object[] attributes = property.GetCustomAttributes(typeof(ConceptAutoCreateAttribute), true);

      if (attributes.Length > 0)
      {
        ConceptAutoCreateAttribute attribute = (ConceptAutoCreateAttribute)attributes[0];
        name = attribute.Name;
        return attribute.MustCreate;
      }
      name = string.Empty;

      return null;
    }

    public static IEnumerable<Type> GetAttributeEditor(Type type)
    {
      // Flattens the Types of every editor attribute on the type into one sequence.
      return from attribute in type.GetCustomAttributes(typeof( ConceptEditorAttribute ),true) 
              from e in ((ConceptEditorAttribute)attribute).Types
              select e;
    }
    #endregion

    #region Flags
    /// <summary>
    /// True only when every bit of flags is set in options. With options A|B, flags A gives true
    /// and flags A|C gives false; flags of zero always gives true.
    /// </summary>
    public static bool HasFlagSet(this ConceptOptions options, ConceptOptions flags)
    {
      return (options & flags) == flags;
    }
    #endregion

    #region Generic default value helper

    public static object GetDefaultValueOf(PropertyInfo property)
    {
      // Unlike the other lookups, this one does not inherit attributes.
      object[] attributes = property.GetCustomAttributes(typeof(ConceptDefaultValueAttribute), false);

      if (attributes.Length > 0)
      {
        object defaultValue = ((ConceptDefaultValueAttribute)attributes[0]).DefaultValue;
        Type type;
        // A Nullable property type is replaced by its underlying type, so a value for an int?
        // property is checked against int.
        ConceptUtilsUtils.GetUnderlyingTypeFromNullableOrSelf(property.PropertyType, out type);
        // A null value, or a value already of the target type or a subclass of it, is returned as
        // it is.
        if (defaultValue == null || defaultValue.GetType() == type || defaultValue.GetType().IsSubclassOf(type))
        {
          return defaultValue;
        }
        // A generic target whose first type argument equals the value's type also accepts the
        // value unchanged.
        if (type.IsGenericType && type.GetGenericArguments().First() == defaultValue.GetType())
        {
          return defaultValue;
        }
        else if (TypeDescriptor.GetConverter(defaultValue.GetType()).CanConvertTo(type))
        {
          // Otherwise the TypeDescriptor converter of the value's type is tried, for example to
          // turn a string into the property type.
          return TypeDescriptor.GetConverter(defaultValue.GetType()).ConvertTo(defaultValue, type);
        }
        else
        {
          // When no conversion applies, a diagnostic is written and the method falls through to
          // return null.
          ConceptUtilsUtils.WriteDiagnostic(Intl.Format("Concept.Model.ConceptModelUtils.GetDefaultValueException", "[{0}] - The default value could not be assigned. The type \"{1}\" cannot be converted to \"{2}\"", property.Name, defaultValue.GetType(), type));
        }
      }
      return null;
    }

    #endregion

    #region object name validation
    /// <summary>
    /// Null or empty names are always rejected. An element without a container is accepted with any
    /// other name. Otherwise the container decides uniqueness, and on success causes is the empty
    /// string.
    /// </summary>
    public static bool IsNameValid(string name, ConceptElement element, out string causes)
    {
      if (string.IsNullOrEmpty(name))
      {
        causes = "The name can not be null or empty!";
        return false;
      }
      
      if (element.Container != null)
      {
        if (element.Container.IsNameUnique(element, name))
        {
          causes = string.Empty;
          return true;
        }
        causes = string.Format("The name is not unique. An item with the name \"{0}\" already exists in the same container", name);
        return false;
      }
      causes = string.Empty;
      return true;
    }
    #endregion

    #region  Container Utility
    public static bool IsAncestorOf(ConceptContainer ancestorContainer, ConceptElement conceptElement)
    {
      return conceptElement.HasParent(ancestorContainer);
    }

    /// <summary>
    /// The walk starts at the element's container, so the element itself never matches. The level
    /// value skips matches: level 0 returns the nearest T and level 1 the second nearest. For level
    /// 1 the first T makes 1 &gt; 0 true and drops level to 0; the next T fails 0 &gt; 0 and stops
    /// the walk. The result is null when the chain runs out first.
    /// </summary>
    public static T FindContainerOfType<T>(this ConceptElement element, int level = 0) where T : ConceptElement
    {
      ConceptContainer container = element.Container;
      
      while (container != null && (!(container is T) || level-- > 0))
      {
        container = container.Container;
      }
      return container as T;
    }

    /// <summary>
    /// Same walk as FindContainerOfType, but T may be any class, such as an interface that
    /// containers implement.
    /// </summary>
    public static T FindContainerOfSpecialType<T>(this ConceptElement element, int level = 0) where T : class 
    {
      ConceptContainer container = element.Container;

      while (container != null && (!(container is T) || level-- > 0))
      {
        container = container.Container;
      }
      return container as T;
    }

    public static bool IsTypeValid(Type type, Type baseType, bool checkIsVisible = true)
    {
      // Abstract types are always rejected; the visibility attribute counts only while
      // checkIsVisible is true.
      return baseType.IsAssignableFrom(type) && (GetAttributeVisible(type) || !checkIsVisible) && !type.IsAbstract;
    }
    #endregion

    #region Xml methods
    /// <summary>
    /// True only when some subject is non-empty; a null list or a list of empty strings gives
    /// false.
    /// </summary>
    public static bool HasSubject(IEnumerable<string> subjects)
    {
      if (subjects == null)
      {
        return false;
      }
      foreach (var  s in subjects)
      {
        if (s != string.Empty)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A null list counts as the default subject.
    /// </summary>
    public static bool HasDefaultSubject(IEnumerable<string> subjects)
    {
      if (subjects == null)
      {
        return true;
      }
      foreach (var s in subjects)
      {
        if (s == string.Empty)
        {
          return true;
        }
      }
      return false;
    }

    public static bool HasSubject(IEnumerable<string> subjects, string subject)
    {
      if (subjects == null)
      {
        // With no subject list, only the default subject, which is the empty string, is matched.
        return subject == string.Empty;
      }
      foreach (var s in subjects)
      {
        if (subject == s)
        {
          return true;
        }
      }
      return false;
    }

    public static bool HasDefaultSubject(ConceptElement item)
    {
      if( item != null )
      {
        // An element that declares no subjects at all counts as holding the default subject.
        int count = 0;
        foreach( string subject in item.AllSubjects)
        {
          count++;
          if( subject == string.Empty)
            return true;
        }
        if( count == 0 )
          return true;
      }
      return false;
    }

    public static bool HasOneOfSubjects(ConceptElement item, IEnumerable<string> subjects)
    {
      if (subjects == null)
      {
        // A null subject list falls back to the default-subject test on the element.
        return HasDefaultSubject(item);
      }
      foreach (var subject in subjects)
      {
        if (item.HasSpecificSubject(subject))
        {
          return true;
        }
      }
      return false;
    }

    public static ConceptElement CreateObjectFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container = null, IEnumerable<string> subjects = null)
    {
      ConceptElement result = null;
      // A missing "Factory" entry reads as "", which means the object cannot be created.
      string factoryName = node.ReadString("Factory", "", messageCollector);
      
      if (factoryName != "")
      {
        result = ReadElementFromNode(node, factories, messageCollector, container, subjects, result, factoryName);
      }
      else if (messageCollector != null)
      {
        messageCollector.Add(Intl.Format("Concept.Model.ConceptElement.FactoryNodeNotFound", "Could not find factory for object"));
      }
      return result;
    }

    /// <summary>
    /// The factory creates the element and its name is applied. The element is then added to the
    /// container before its data is read. If reading throws, the element is removed from the
    /// container, or disposed when there is none, and null is returned. A missing "Data" node still
    /// returns the named element, with a message.
    /// </summary>
    public static ConceptElement ReadElementFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container, IEnumerable<string> subjects, ConceptElement item, string factoryName)
    {
      try
      {
        item = factories.CreateObject(factoryName);
      }
      catch (Exception e)
      {
        if (messageCollector != null)
          messageCollector.Add("An exception occured when creating an object with the factory : " + factoryName + ". Message : " + e.Message);
      }
      if (item != null)
      {
        string name = node.ReadString("Name", "", messageCollector);
        if (!string.IsNullOrEmpty(name))
        {
          item.Name = name;
        }
        IDataStoreNode dataNode = node.GetNode("Data", false);
        if (container != null)
        {
          container.Add(item);
        }
        if (dataNode != null)
        {
          try
          {
            // The subject-aware ReadFrom is used only when at least one non-empty subject is
            // given.
            if (HasSubject(subjects))
            {
              item.ReadFrom(dataNode, factories, messageCollector, subjects);
            }
            else
            {
              item.ReadFrom(dataNode, factories, messageCollector);
            }
          }
          catch (Exception exception)
          {
            if (messageCollector != null)
              messageCollector.Add(exception.Message);
            if (container != null)
            {
              container.Remove(item);
            }
            else
            {
              item.Dispose(true);
            }
            item = null;
          }
        }
        else if (messageCollector != null)
        {
          messageCollector.Add(Intl.Format("Concept.Model.ConceptModelUtils.DataNotFound", "Could not find data for object {0}", item.DisplayName));
        }
      }
      else if (messageCollector != null)
      {
        messageCollector.Add(Intl.Format("Concept.Model.ConceptModelUtils.FactoryError", "Could not create object with factory {0}", factoryName));
      }
      return item;
    }

    public static void SaveObjectToNode(ConceptElement element, IDataStoreNode node, IEnumerable<string> subjects = null)
    {
      // Factory id and name are written only for a full save or when the default subject is
      // included. With subjects {"Layout"} only the Data node is written; with {"", "Layout"}
      // everything is.
      if (subjects == null || subjects.Contains(string.Empty))
      {
        node.WriteString("Factory", element.Factory.Id);
        node.WriteString("Name", element.Name);
      }
      // The Data node is requested with true here, while the read path asks for it with false.
      IDataStoreNode dataNode = node.GetNode("Data", true);
      if (HasSubject(subjects))
      {
        element.WriteTo(dataNode, subjects);
        return;
      }
      element.WriteTo(dataNode);
    }

    /// <summary>
    /// The three failure kinds become distinct localized messages and a false result instead of
    /// exceptions.
    /// </summary>
    public static bool LoadStoreFromFile(XmlDataStore store, string fileName, IMessageCollector messageCollector)
    {
      try
      {
        store.LoadFromFile(fileName);
      }
      catch (FileNotFoundException)
      {
        messageCollector.Add(Intl.Format("Concept.Model.ConceptModelUtils.FileNotExist", "Could not read the xml file {0}. \nFile not found.", fileName));
        return false;
      }
      catch (XmlException ex)
      {
        messageCollector.Add(Intl.Format("Concept.Model.ConceptModelUtils.FileFormatError", "Could not read the xml file {0}. \nFile format is not xml-compatible - {1}", fileName, ex.Message));
        return false;
      }
      catch (Exception ex)
      {
        messageCollector.Add(Intl.Format("Concept.Model.ConceptModelUtils.FileError", "Could not read the xml file {0}. \nUnexpected error {1} - {2}.", fileName, ex.GetType().Name, ex.Message));
        return false;
      }
      return true;
    }

    public static ConceptElement CreateObjectFromFile(string filename, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects = null)
    {
      ConceptElement item = null;
      // A missing file gives null and a message. A store that fails to load also gives null, and
      // its message comes from LoadStoreFromFile.
      if (File.Exists(filename))
      {
        XmlDataStore store = new XmlDataStore();
        if (LoadStoreFromFile(store, filename, messageCollector))
        {
          item = CreateObjectFromNode(store, factories, messageCollector, null, subjects);
        }
        else
        {
          item = null;
        }
      }
      else if (messageCollector != null)
      {
        messageCollector.Add(string.Format("{0} - Could not find object. Last known values will be used. ", filename));
      }
      return item;
    }

    public static void SaveObjectToFile(ConceptElement element, string filename, IEnumerable<string> subjects = null)
    {
      string directoryName = Path.GetDirectoryName(filename);
      // A bare file name has an empty directory part, so no directory is created for it.
      if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
      // The store's root is named "Component", and the element is written directly into that root
      // node.
      XmlDataStore store = new XmlDataStore("Component");
      SaveObjectToNode(element, store, subjects);
      store.SaveToFile(filename);
    }
    #endregion

    #region Subjects and item
    public static IEnumerable<string> SubjectsForChildren(this IEnumerable<string> subjects, ConceptElement item)
    {
      // When the default subject is already requested, the list is passed on unchanged.
      if (subjects.Contains(string.Empty))
      {
        return subjects;
      }

      // When the item declares one of the requested subjects, the default subject is prepended for
      // its children. For example, {"Layout"} on an item that declares "Layout" becomes {"",
      // "Layout"}.
      if (HasDesiredSubjectInMetadata(item, subjects))
      {
        List<string> subjectList = new List<string> { string.Empty };
        subjectList.AddRange(subjects);
        return subjectList;
      }
      return subjects;
    }

    public static bool HasDesiredSubjectInMetadata(ConceptElement item, IEnumerable<string> subjects)
    {
      if (subjects == null)
      {
        return false;
      }
      foreach (string subject in subjects)
      {
        // True as soon as any requested subject appears among the item's DeclaredSubjects; a null
        // list gives false.
        if (item.DeclaredSubjects.Contains(subject))
        {
          return true;
        }
      }
      return false;
    }
    #endregion

    #region I18N
    public static void LoadDictionary(Assembly assembly = null)
    {
      if (assembly == null)
      {
        Intl.Dictionnary.GetLastSelectedLanguageCode();
        // Without an explicit assembly, the entry assembly's dictionary is loaded.
        assembly = Assembly.GetEntryAssembly();
      }
      // Dynamic assemblies and assemblies without a file location have no file beside them and are
      // skipped.
      if (!assembly.IsDynamic && assembly.Location != string.Empty)
      {
        // The dictionary file is first looked for beside the assembly, with its extension
        // replaced. If that file is absent, the same name is tried in the "Intl" subfolder, so
        // dir/Tool.exe is looked up under dir and then dir/Intl.
        string intlFileName = Path.ChangeExtension(assembly.Location, Intl.IntlFileExtension);
        if (!File.Exists(intlFileName))
        {
          string root = Path.GetDirectoryName(intlFileName);
          string fileName = Path.GetFileName(intlFileName);
          if (root != null && fileName != null)
          {
            intlFileName = Path.Combine(root, IntlFolder, fileName);
          }
        }
        if (File.Exists(intlFileName))
        {
          MessageCollection messageCollection = new MessageCollection();
          Intl.Dictionnary.AppendFromFile(intlFileName, messageCollection);
          // Load problems are collected and written as a diagnostic rather than thrown.
          if (messageCollection.Count > 0)
          {
            ConceptUtilsUtils.WriteDiagnostic("Error loading intl : " + messageCollection.Text);
          }
        }
      }
    }
    public const string IntlFolder = "Intl";
    #endregion

    #region Factories
    public static ConceptFactories AllConceptFactories(ConceptElement element)
    {
      ConceptFactories factories = new ConceptFactories();
      // The element fills the collection itself.
      element.RetrieveAllFactories(factories);
      return factories;
    }

    public static ConceptFactories AllConceptFactories(ConceptElement element, Type type )
    {
      ConceptFactories factories = new ConceptFactories();
      element.RetrieveAllFactories(factories, type);
      return factories;
    }

    public static ConceptFactories AllAcceptedConceptFactories(ConceptContainer container, Type type)
    {
      // Gathers factories through the container for the type and keeps those the container
      // accepts.
      ConceptFactories factories = AllConceptFactories(container, type);
      ConceptFactories result = new ConceptFactories();
      result.RegisterFactoriesEnumerable(
        from factory in factories
        where container.CanAccept(factory)
        select factory);
      return result;
    }
    #endregion

    #region auto property Helper
    /// <summary>
    /// An auto-property is recognised by a compiler-generated getter. Non-public getters count too,
    /// and write-only properties give false.
    /// </summary>
    public static bool IsAutoProperty(PropertyInfo info)
    {
      if (info.CanRead)
      {
        MethodInfo getter = info.GetGetMethod(true);
        return getter != null && getter.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0;
      }
      return false;
    }
    #endregion
  }
}
