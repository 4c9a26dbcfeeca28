/*
 * Abstract base for the nodes of a tree of containers. Each element keeps a name that must be
 * unique in its container, and it works out its path and root by walking up the Container links.
 * Renaming or moving an element raises PropertyChanged for Name, DisplayName and Path and fires
 * IdentityChanged. Renaming also sends a Changed event up every ancestor through DoChange.
 * Copying, cloning, ToString and file load and save all round-trip through the virtual ReadFrom
 * and WriteTo overloads on an XmlDataStore. Factories are found lazily in a static pool, and
 * provided factories are read from attributes up the type hierarchy. Subject-enabled elements also
 * keep per-subject counts of what their descendants carry and pass changes in those counts up the
 * container chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using Concept.Utils;
using System.Collections;

namespace Concept.Model
{
    /// <summary>The basic model element of a scene graph</summary>
    public abstract class ConceptElement : INotifyPropertyChanged, IDisposable
    {
        #region Commun

        /// <summary>
        /// Path joins names with this separator. For example, root "R" holding "A" holding "B"
        /// gives B the path "R\A\B".
        /// </summary>
        public const string PathSeparator = @"\";
        public const string PathThis = ".";
        public const string PathParent = "..";
        private const string PathPropertyName = "Path";

        /// <summary>
        /// Only the Container setter assigns this field, and it keeps the container's own
        /// registration in step through InternalAdd and InternalRemove.
        /// </summary>
        private ConceptContainer _container;
        private string _name;
        private ConceptOptions _options;

        /// <summary>
        /// One static event shared by all instances; the sender is the disposed element.
        /// </summary>
        public static event EventHandler Disposed;

        ///<summary>Raise the Disposed event</summary>
        private static void OnDisposed(ConceptElement element)
        {
            if (Disposed != null)
            {
                Disposed(element, EventArgs.Empty);
            }
        }

        /// <summary>
        /// DefaultDisplayName is virtual, so an override runs here before the derived constructor
        /// body has run. The default name is stored without a uniqueness check because no container
        /// is set yet.
        /// </summary>
        public ConceptElement()
        {
            IdentityChanged = new ConceptWeakEventSource { Sender = this };
            _displayName = DefaultDisplayName;
            _name = _displayName.DefaultText;
        }

        /// <summary>
        /// Always returns the type's default text, not the current Name.
        /// </summary>
        public virtual string DefaultName
        {
            get
            {
                return DefaultDisplayName.DefaultText;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Assigning the current name again does nothing and raises no events. Null or
                // empty is rejected only when it differs from the current name.
                if (value != _name)
                {
                    // if it has no longer name set exception
                    if (string.IsNullOrEmpty(value))
                    {
                        throw (new NotSupportedException("Name cannot be null nor empty"));
                    }

                    // check uniqueness in the parent container
                    if (_container != null)
                    {
                        // The check runs before assignment, so if it throws, the old name and
                        // display name stay as they were.
                        _container.CheckNameUniqueness(this, value);
                    }

                    // change the name
                    _name = value;

                    // init the display name
                    _displayName = new IntlText(_name);

                    // The display name has just been replaced with the plain name, so any custom
                    // DisplayName is lost. OnNameChanged then raises Name, DisplayName and Path
                    // changes, fires IdentityChanged and sends Changed up the container chain.
                    OnNameChanged();
                }
            }
        }

        /// <summary>Give the path composer to this component</summary>
        public string Path
        {
            // Prepends each ancestor's name until it reaches the root, so the element's own name
            // comes last. An element with no container returns just its name.
            get
            {
                ConceptContainer root = RootContainer;
                string path = Name;
                ConceptElement parent = Container;
                while (parent != null)
                {
                    path = parent.Name + PathSeparator + path;
                    if (parent == root)
                        break;
                    parent = parent.Container;
                }
                return path;
            }
        }

        public ConceptContainer Container
        {
            get
            {
                return _container;
            }
            set
            {
                // Assigning the same container again does nothing and raises no events.
                if (_container != value)
                {
                    // remove from old container if any
                    if (_container != null)
                    {
                        if (IsSubjectEnabled)
                        {
                            // This runs while _container still points to the old container, so
                            // subject removals travel up the old chain.
                            NotifySubject(this, AllSubjects, false);
                        }
                        // The element is detached before the new container is checked. If
                        // CheckNameUniqueness then throws, the element is left with no container
                        // at all.
                        _container.InternalRemove(this);
                        _container = null;
                    }
                    // check uniqueness in the new container and register itself in the new container
                    if (value != null)
                    {
                        // check uniqueness in the new container 
                        value.CheckNameUniqueness(this, _name);
                        // register itself in the new container
                        value.InternalAdd(this);
                        // The link is set only after InternalAdd succeeds. The subject
                        // notification below needs it to propagate up the new chain.
                        _container = value;

                        if (IsSubjectEnabled)
                        {
                            NotifySubject(this, AllSubjects, true);
                        }
                    }

                    // A container change raises only the Path change and IdentityChanged; no
                    // Changed event is sent.
                    OnContainerChanged();
                }
            }
        }

        /// <summary>Give the parent root container of this component,
        /// if there is only one ascendant it may be itself</summary>
        public ConceptContainer RootContainer
        {
            // Returns the topmost ancestor, or null when the element has no container. For an
            // element inside A, which sits inside R, this gives R.
            get
            {
                // start with parent
                ConceptContainer parentContainer = Container;
                if (parentContainer != null)
                {
                    // go through all levels parents of parent
                    while (parentContainer.Container != null)
                    {
                        parentContainer = parentContainer.Container;
                    }
                }
                // this it the root parent
                return parentContainer;
            }
        }

        /// <summary>Check if this element has a parent container</summary>
        public bool HasParent(ConceptContainer container)
        {
            // Checks every ancestor, not only the direct container. Passing null always returns
            // false.
            for (ConceptContainer parent = _container; parent != null; parent = parent.Container)
            {
                if (parent == container)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Plain storage; setting it raises no notification.
        /// </summary>
        public ConceptOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
            }
        }

        /// <summary>
        /// Raises Changed here first, then on each ancestor in turn, always passing the element
        /// that started the change.
        /// </summary>
        public virtual void DoChange(ConceptElement element)
        {
            if (Changed != null)
            {
                Changed(this, new EventArgs<ConceptElement>(element));
            }
            if (Container != null)
                Container.DoChange(element);
        }

        /// <summary>
        /// Weak event source whose Sender is this element; it fires on every path change.
        /// </summary>
        public ConceptWeakEventSource IdentityChanged;
        public event EventHandler<EventArgs<ConceptElement>> Changed;

        #region events

        protected internal virtual void OnPathChanged()
        {
            // Reached from both name and container changes, so listeners bound to the Path
            // property refresh in both cases.
            DoPropertyChanged(PathPropertyName);
            NotifyIdentityChanged();
        }

        protected internal virtual void OnNameChanged()
        {
            DoPropertyChanged(NamePropertyName);
            DoPropertyChanged(DisplayNamePropertyName);
            //  update path
            OnPathChanged();
            // do change
            DoChange(this);
        }

        protected internal virtual void OnContainerChanged()
        {
            // update path
            OnPathChanged();
        }

        #endregion

        private void NotifyIdentityChanged()
        {
            IdentityChanged.RaiseEvent();
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnUnload()
        {
        }

        public virtual void SetDefaultValues()
        {
        }

        public virtual void Clear()
        {
        }

        /// <summary>
        /// Builds a new instance through this element's factory and copies into it with CopyFrom.
        /// It returns null when the factory creates nothing. The clone's container is not set here.
        /// </summary>
        public virtual ConceptElement Clone()
        {
            ConceptElement element = Factory.CreateObject();
            if (element != null)
            {
                // copy self
                element.CopyFrom(this);
            }
            return element;
        }

        public virtual void CopyFrom(ConceptElement source)
        {
            if (source != null)
            {
                // The runtime types must match exactly; a subclass or base-class instance throws a
                // ConceptException.
                if (GetType() == source.GetType())
                {
                    ConceptFactories factories = new ConceptFactories();
                    // The source's factories are gathered so that ReadFrom can recreate the
                    // objects described in the store.
                    source.RetrieveFactories(factories);

                    XmlDataStore node = new XmlDataStore();
                    if (!IsSubjectEnabled)
                    {
                        source.WriteTo(node);
                        ReadFrom(node, factories, null);
                    }
                    else
                    {
                        // Writing and reading use this element's AllSubjects, not the source's.
                        source.WriteTo(node, AllSubjects);
                        ReadFrom(node, factories, null, AllSubjects);
                    }

                    // Repositories are read through the property on both sides, so inherited ones
                    // count. A repository this element already reaches through its own container
                    // is not added again.
                    if (source.Repositories != null)
                    {
                        foreach (ConceptContainer container in source.Repositories)
                        {
                            if (Repositories == null || !Repositories.Contains(container))
                            {
                                AddRepository(container);
                            }
                        }
                    }
                }
                else
                {
                    throw new ConceptException(string.Format("Cannot copy object of class {0} from class {1}", GetType().Name, source.GetType().Name));
                }
            }
            else
            {
                throw new ConceptException(string.Format("Cannot copy object of class {0} from null", GetType().Name));
            }
        }

        /// <summary>
        /// A string overload that is separate from object.GetHashCode. The base version ignores
        /// both parameters and returns markup such as "&lt;Name Box/&gt;" for an element named Box.
        /// </summary>
        public virtual string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
        {
            return string.Format("<Name {0}/>", Name);
        }

        public override string ToString()
        {
            // Serializes the whole element through WriteTo into a store named after the element
            // and returns the XML, so each call does a full write.
            XmlDataStore node = new XmlDataStore(Name);
            WriteTo(node);
            return node.Xml;
        }

        public virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
        }

        public void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, string subject)
        {
            // A null or empty subject falls back to the subject-less overload; any other subject
            // becomes a one-item list.
            if (subject == null || subject == string.Empty)
            {
                ReadFrom(node, factories, messageCollector);
            }
            else
            {
                ReadFrom(node, factories, messageCollector, new List<string> { subject });
            }
        }

        public virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
        {
        }

        public virtual void WriteTo(IDataStoreNode node)
        {
        }

        public void WriteTo(IDataStoreNode node, string subject)
        {
            // Same rule as the string ReadFrom: no subject means a plain write, otherwise a
            // one-item list.
            if (subject == null || subject == string.Empty)
            {
                WriteTo(node);
            }
            else
            {
                WriteTo(node, new List<string> { subject });
            }
        }

        public virtual void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
        {
        }

        #endregion

        #region Dispose pattern

        void IDisposable.Dispose()
        {
            // Cleanup runs only once here, so the finalizer is suppressed afterwards.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only the first time and only when disposeManagedResources is true. _IsDisposing is
        /// set first, so detaching from the container raises no PropertyChanged, although
        /// IdentityChanged still fires. The static Disposed event is raised last.
        /// </summary>
        public virtual void Dispose(bool disposeManagedResources)
        {
            // process only if mananged and unmanaged resources have
            // not been disposed of.
            if (!_isDisposed & disposeManagedResources)
            {
                _IsDisposing = true;
                Container = null;
                _isDisposed = true;
                // raise event
                OnDisposed(this);
            }
        }
        #endregion

        #region File methods

        public void LoadFromFile(string fileName, IMessageCollector messageCollector)
        {
            // Uses the plugin manager's full factory set and no subject.
            LoadFromFile(fileName, PluginClassManager.AllFactories, messageCollector, false);
        }

        public virtual void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector)
        {
            LoadFromFile(fileName, factories, messageCollector, false);
        }

        public virtual void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, string subject)
        {
            LoadFromFile(fileName, factories, messageCollector, true, subject);
        }

        private void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, string subject = "")
        {
            XmlDataStore node = new XmlDataStore();
            // The store is read only when LoadStoreFromFile reports success. On failure this
            // method leaves the element untouched.
            if (ConceptModelUtils.LoadStoreFromFile(node, fileName, messageCollector))
            {
                if (useSubject)
                    ReadFrom(node, factories, messageCollector, subject);
                else
                    ReadFrom(node, factories, messageCollector);
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            SaveToFile(fileName, false, "");
        }

        public virtual void SaveToFile(string fileName, string subject)
        {
            SaveToFile(fileName, true, subject);
        }

        private void SaveToFile(string fileName, bool useSubjet, string subject = "")
        {
            // The root node is named after the element, as in ToString.
            XmlDataStore node = new XmlDataStore(Name);
            if (useSubjet)
                WriteTo(node, subject);
            else
                WriteTo(node);
            node.SaveToFile(fileName);
        }

        #endregion

        #region INotifyPropertyChanged Members

        public const string NamePropertyName = "Name";
        public const string DisplayNamePropertyName = "DisplayName";

        private IntlText _displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void DoPropertyChanged(string name)
        {
            // Suppressed for good once Dispose has started, because _IsDisposing is never reset.
            if (!_IsDisposing && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Internal entry point so other classes in the assembly can raise PropertyChanged on this
        /// element.
        /// </summary>
        internal void RiseDoPropertyChanged(string name)
        {
            DoPropertyChanged(name);
        }
        //Can be customized in sub-classes
        public virtual IntlText DefaultDisplayName
        {
            get
            {
                // Reads the name attribute of the runtime type through ConceptModelUtils. The
                // constructor calls this, so the result becomes the initial Name.
                return ConceptModelUtils.GetAttributeName(this.GetType());
            }
        }

        /// <summary>
        /// True only when the direct container is a ConceptList or a ConceptDynamicComponent. The
        /// Name setter does not consult this.
        /// </summary>
        public virtual bool IsNameEditable
        {
            get
            {
                // Is a item of a list or a dynamic component.
                return Container is ConceptList || Container is ConceptDynamicComponent;
            }
        }

        public virtual IntlText DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // Always raises the change, even for an equal value, and leaves Name untouched. A
                // later Name assignment overwrites it.
                _displayName = value;
                DoPropertyChanged(DisplayNamePropertyName);
            }
        }

        #endregion

        #region fields

        public const string EntryName = "Name";
        public const string EntryFactory = "Factory";
        public const string EntryCount = "Count";
        public const string EntryRoot = "Component";
        public const string EntryData = "Data";

        /// <summary>
        /// Protected so subclasses can test it; set at the start of Dispose and never cleared.
        /// </summary>
        protected bool _IsDisposing;
        private bool _isDisposed;

        //Diagnostics --> It mainly inlcudes states like Error, Warning Ignore, Corrected
        public const string DiagnosticPropertyName = "Diagnostic";
        private ConceptElementDiagnostic _diagnostic;

        public const string DiagnosticMessagePropertyName = "DiagnosticMessage";
        private string _diagnosticMessage;

        #endregion

        /// <summary>
        /// An object used to attach information like appearance properties for the view
        /// </summary>
        public object Tag { get; set; }
        #region static methods

        public static ConceptElement CreateObjectFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container = null, IEnumerable<string> subjects = null)
        {
            // These static helpers only forward to ConceptModelUtils with the same arguments.
            return ConceptModelUtils.CreateObjectFromNode(node, factories, messageCollector, container, subjects);
        }

        public static void SaveObjectToNode(ConceptElement element, IDataStoreNode node, IEnumerable<string> subjects = null)
        {
            ConceptModelUtils.SaveObjectToNode(element, node, subjects);
        }

        public static ConceptElement CreateObjectFromFile(string filename, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects = null)
        {
            return ConceptModelUtils.CreateObjectFromFile(filename, factories, messageCollector, subjects);
        }

        public static void SaveObjectToFile(ConceptElement element, string filename, IEnumerable<string> subjects = null)
        {
            ConceptModelUtils.SaveObjectToFile(element, filename, subjects);
        }

        #endregion

        #region Destructor

        ~ConceptElement()
        {
            if (!_isDisposed)
                ((IDisposable)this).Dispose();
        }

        #endregion

        #region Diagnostics

        public ConceptElementDiagnostic Diagnostic
        {
            get { return _diagnostic; }
            // Only subclasses may set it, and the change event fires only when the value actually
            // differs.
            protected set
            {
                if (_diagnostic != value)
                {
                    _diagnostic = value;
                    DoPropertyChanged(DiagnosticPropertyName);
                }
            }
        }

        public string DiagnosticMessage
        {
            get { return _diagnosticMessage; }
            set
            {
                if (_diagnosticMessage != value)
                {
                    _diagnosticMessage = value;
                    DoPropertyChanged(DiagnosticMessagePropertyName);
                }
            }
        }

        #endregion

        #region Repositories

        /// <summary>
        /// Created lazily by AddRepository and stays null until the first add.
        /// </summary>
        private List<ConceptContainer> _repositories;
        public IEnumerable<ConceptContainer> Repositories
        {
            get
            {
                // An own list that is empty counts as none. The element then inherits its
                // container's repositories, recursively. For example, an element with none inside
                // a container holding R1 yields R1. The internal list itself is returned.
                if (_repositories != null && _repositories.Count > 0)
                {
                    return _repositories;
                }
                else if (Container != null)
                {
                    return Container.Repositories;
                }
                return null;
            }
        }

        public bool HasRepository
        {
            get
            {
                // Looks only at the element's own list, never at inherited repositories.
                return _repositories != null && _repositories.Count > 0;
            }
        }

        public void AddRepository(ConceptContainer container)
        {
            if (_repositories == null)
            {
                _repositories =
                    new List<ConceptContainer>();
            }
            // Duplicates are checked only in the own list, so a repository already inherited from
            // a container can still be added here.
            if (!_repositories.Contains(container))
            {
                _repositories.Add(container);
                return;
            }
            throw new NotSupportedException(string.Format("Repository '{0}' already in the repositories of '{1}'", container.Name, Name));
        }

        public void RemoveRepository(ConceptContainer container)
        {
            if (_repositories != null && _repositories.Contains(container))
            {
                _repositories.Remove(container);
                // The global registry is asked to release references after each single removal.
                ConceptRegistry.Registry.ReleaseReferences(null);
                return;
            }
            // Removing a repository that is only inherited, or not present at all, throws.
            throw new NotSupportedException(string.Format("Repository '{0}' does not exist in the repositories of '{1}'", container.Name, Name));
        }

        public void ClearRepositories()
        {
            if (_repositories != null)
            {
                // Removal goes one at a time, so the registry release runs once per repository.
                // The list ends empty, not null, and Repositories falls back to the container
                // again.
                while (_repositories.Count > 0)
                {
                    RemoveRepository(_repositories[0]);
                }
            }
        }

        #endregion

        #region factory

        /// <summary>
        /// One pool shared by every element type, holding the default factories created on demand
        /// below.
        /// </summary>
        private static ConceptFactories _factories = new ConceptFactories();

        // Default factories to manage all the factories attached within the actives plug-in (activated or deactivated)

        public ConceptFactory Factory
        {
            get
            {
                // should not be null but...
                if (_factory == null)
                {
                    // find and assign factory from pool factories
                    _factory = ConceptElement._factories.Find(ConceptFactory.FactoryId(this.GetType()));
                    if (_factory == null)
                    {
                        // create default factory -> no serializer, no app catalog, ...
                        _factory = new ConceptFactory(GetType());
                        // register
                        ConceptElement._factories.RegisterFactory(_factory);
                    }
                }
                return _factory;
            }
            internal set
            {
                // Assigning here does not call AfterFactorySet.
                _factory = value;
            }
        }

        private ConceptFactory _factory;

        protected internal virtual void AfterFactorySet()
        {
        }

        #endregion

        #region Provider

        public ConceptElement Provider
        {
            get
            {
                // Only a ConceptProvidedFactory carries a provider; any other factory makes this
                // property throw.
                if (Factory is ConceptProvidedFactory)
                {
                    return ((ConceptProvidedFactory)Factory).Provider;
                }
                throw new ConceptException(string.Format("ConceptElement \"{0}\" of type \"{1}\" is not provided and has no provider", Name, GetType().Name));
            }
        }

        public T GetProvider<T>() where T : ConceptElement
        {
            var provider = Provider;
            if (provider is T)
            {
                return (T)provider;
            }
            // A provider of the wrong type throws rather than returning null.
            throw new ConceptException(string.Format("Provider \"{0}\" is not of type \"{1}\"", provider.Name, typeof(T).Name));
        }

        public bool HasProvider
        {
            // A non-throwing check: true when the factory is provided and its provider is an
            // element.
            get { return GetHasProvider<ConceptElement>(); }
        }

        public bool GetHasProvider<T>() where T : ConceptElement
        {
            return Factory is ConceptProvidedFactory
                    && ((ConceptProvidedFactory)Factory).Provider is T;
        }

        public virtual void RetrieveFactories(ConceptFactories factories)
        {
            // Registers only this element's own factory.
            factories.RegisterFactory(Factory);
        }

        public virtual void RetrieveProvidedFactories(ConceptFactories factories, Predicate<ConceptFactory> filter)
        {
            RetrieveProvidedFactories(GetType(), factories, filter, true);
        }

        private void RetrieveProvidedFactories(Type type, ConceptFactories factories, Predicate<ConceptFactory> filter, bool isConcreteType)
        {
            // The false argument reads attributes declared on this exact type only. The hierarchy
            // is walked by the recursion below instead.
            object[] attributes = type.GetCustomAttributes(typeof(BaseConceptProvidedComponentAttribute), false);
            if (attributes != null)
            {
                foreach (BaseConceptProvidedComponentAttribute attribute in attributes)
                {
                    // On the runtime type every provided-component attribute applies; on base
                    // types only those marked Inherited apply.
                    if (isConcreteType || attribute.Inherited)
                    {
                        bool testFilter = true;
                        foreach (ConceptFactory factory in attribute.Factories(this))
                        {
                            // With a null filter, testFilter stays true and every factory is
                            // registered.
                            if (filter != null)
                            {
                                testFilter = filter(factory);
                            }
                            if (testFilter)
                            {
                                factories.RegisterFactory(factory);
                            }
                        }
                    }
                }
            }
            // if not the Component or ConceptComponent -> IComponent base class has no attributes
            Type baseType = type.BaseType;
            // The walk stops before ConceptComponent or when there is no base type, so
            // ConceptComponent's own attributes are never read.
            if (baseType != null && baseType != typeof(ConceptComponent))
            {
                RetrieveProvidedFactories(baseType, factories, filter, false);
            }
        }

        public void RetrieveProvidedFactories(ConceptFactories factories, Type baseType)
        {
            // Passes false as IsTypeValid's third argument, while IsFactoryValid passes true.
            RetrieveProvidedFactories(factories, factory => ConceptModelUtils.IsTypeValid(factory.Type, baseType, false));
        }

        public void RetrieveProvidedFactories(ConceptFactories factories)
        {
            RetrieveProvidedFactories(factories, factory => true);
        }

        public ConceptFactories RetrieveProvidedFactories()
        {
            ConceptFactories factories = new ConceptFactories();
            RetrieveProvidedFactories(factories, factory => true);
            return factories;
        }

        public virtual void RetrieveAllFactories(ConceptFactories factories, Type baseType)
        {
            // Gathers from three sources in order: every plugin factory that passes
            // IsFactoryValid, this element's provided factories, then the provided factories of
            // each repository, own or inherited.
            foreach (ConceptFactory factory in PluginClassManager.AllFactories)
            {
                if (IsFactoryValid(factory, baseType))
                {
                    factories.RegisterFactory(factory);
                }
            }
            RetrieveProvidedFactories(factories, baseType);
            if (Repositories != null)
            {
                foreach (ConceptContainer container in Repositories)
                {
                    container.RetrieveProvidedFactories(factories, baseType);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can narrow which plugin factories RetrieveAllFactories accepts.
        /// </summary>
        public virtual bool IsFactoryValid(ConceptFactory factory, Type baseType)
        {
            return ConceptModelUtils.IsTypeValid(factory.Type, baseType, true);
        }

        public void RetrieveAllFactories<T>(ConceptFactories factories)
        {
            RetrieveAllFactories(factories, typeof(T));
        }

        public void RetrieveAllFactories(ConceptFactories factories)
        {
            // Using ConceptElement as the base type asks for factories of every element type.
            RetrieveAllFactories<ConceptElement>(factories);
        }

        #endregion

        #region Subjects

        public virtual bool IsSubjectEnabled
        {
            get
            {
                // False in the base class, so all subject bookkeeping in Container, CopyFrom and
                // NotifySubject is skipped unless a subclass overrides this.
                return false;
            }
        }

        public bool HasSpecificSubject(string subject)
        {
            // Searches AllSubjects, so subjects counted from descendants match as well as declared
            // ones.
            return AllSubjects.Contains(subject);
        }

        public virtual IEnumerable<string> DeclaredSubjects
        {
            get
            {
                if (!_isSubjectInitilized)
                {
                    // InitializeSubject marks itself done only when a container exists. An element
                    // without a container therefore reinitializes and notifies on every access.
                    InitializeSubject(true);
                }
                return _declaredSubjects;
            }
        }

        public virtual IEnumerable<string> Subjects
        {
            get
            {
                return DeclaredSubjects;
            }
        }

        public virtual IEnumerable<string> AllSubjects
        {
            get
            {
                // Declared subjects come first, then the keys of the descendant counts. The
                // sequence is built lazily on each enumeration.
                foreach (string subject in Subjects)
                {
                    yield return subject;
                }
                foreach (string subject in _childSubjects.Keys)
                {
                    yield return subject;
                }
            }
        }

        public virtual void NotifySubject(ConceptElement element, IEnumerable<string> subjects, bool add)
        {
            if (IsSubjectEnabled)
            {
                if (!_isSubjectInitilized)
                {
                    InitializeSubject(false);
                }
                var newSubjects = new List<string>();
                // For its own subjects, an element with a default subject forwards them unchanged.
                // Otherwise it forwards only its first declared subject, which relies on
                // _declaredSubjects holding at least one entry.
                if (element == this)
                {
                    if (element.HasDefaultSubject)
                    {
                        foreach (string subject in subjects)
                        {
                            newSubjects.Add(subject);
                        }
                    }
                    else
                    {
                        // child subject
                        newSubjects.Add(_declaredSubjects[0]);
                    }
                }
                else
                {
                    if (add)
                    {
                        // For a descendant's subjects, only those whose count rises from 0 to 1
                        // (or, on removal, falls to 0) are forwarded. For example, two children
                        // bringing "Mesh" forward it once. Removing one forwards nothing, and
                        // removing the second forwards the removal.
                        SubjectAdd(subjects, newSubjects);
                    }
                    else
                    {
                        SubjectClean(subjects, newSubjects);
                    }
                }

                // Propagation stops at the root, or as soon as no subject changed at this level.
                if (Container != null && newSubjects.Count > 0)
                {
                    Container.NotifySubject(element, newSubjects, add);
                }
            }
        }

        private void SubjectAdd(IEnumerable<string> subjects, List<string> newSubjects)
        {
            foreach (string subject in subjects)
            {
                // do not count if it is a declared subject
                if (!ConceptModelUtils.HasSubject(Subjects, subject))
                {
                    if (!_childSubjects.ContainsKey(subject))
                    {
                        // if the item is not the default empty and the element has no default subject
                        if (HasDefaultSubject || subject != "")
                        {
                            _childSubjects.Add(subject, 1);
                            newSubjects.Add(subject);
                        }
                    }
                    else
                    {
                        _childSubjects[subject] = _childSubjects[subject] + 1;
                    }
                }
                // else = self subject -> do not count
            }
        }

        private void SubjectClean(IEnumerable<string> subjects, List<string> newSubjects)
        {
            foreach (string subject in subjects)
            {
                // do not count if it is a declared subject
                if (!ConceptModelUtils.HasSubject(Subjects, subject))
                {
                    // Uses the same filters as SubjectAdd, so additions and removals skip the same
                    // subjects.
                    if (HasDefaultSubject || subject != "")
                    {
                        if (_childSubjects.ContainsKey(subject))
                        {
                            if (_childSubjects[subject] > 1)
                            {
                                _childSubjects[subject] = _childSubjects[subject] - 1;
                            }
                            else
                            {
                                _childSubjects.Remove(subject);
                                newSubjects.Add(subject);
                            }
                        }
                        else
                        {
                            // Removing a subject that was never counted here throws
                            // NotSupportedException.
                            throw new NotSupportedException(string.Format("Subject '{0}' never existed in the element '{1}'", subject, DisplayName.ToString()));
                        }
                    }
                }
                // else - self = declared subject -> do not count
            }
        }

        protected virtual void InitializeSubject(bool notify)
        {
            if (_childSubjects == null)
            {
                // The lists are created only once, so counts already present are kept.
                _childSubjects = new Dictionary<string, int>(); // might not be empty if deserializing
                _declaredSubjects = new List<string>();
            }
            if (!_isSubjectInitilized)
            {
                // The default subject is assumed until the container's property says otherwise. It
                // stays true when there is no container or no matching property.
                HasDefaultSubject = true;
                if (Container != null)
                {
                    _isSubjectInitilized = true;
                    // Subjects are declared by the container property that holds this element, not
                    // by the element's own type.
                    PropertyInfo info = ConceptContainer.GetPropertyInfo(Container.GetType(), this);
                    if (info != null)
                    {
                        var subjects = ConceptModelUtils.GetAttributeSubjects(info);
                        if (subjects != null)
                        {
                            foreach (string subject in subjects)
                            {
                                if (!ConceptModelUtils.HasSubject(Subjects, subject))
                                {
                                    _declaredSubjects.AddRange(subjects);
                                    if (_childSubjects.ContainsKey(subject))
                                    {
                                        _childSubjects.Remove(subject);
                                    }
                                }
                            }
                        }
                        else if (!ConceptModelUtils.HasSubject(Subjects, ""))
                        {
                            // Without a subject attribute, the element declares the empty default
                            // subject and drops any count for it.
                            _declaredSubjects.Add("");
                            if (_childSubjects.ContainsKey(""))
                            {
                                _childSubjects.Remove("");
                            }
                        }
                        else
                        {
                            _declaredSubjects.Add("");
                        }
                        // Recomputed from Subjects after the declared list is filled.
                        HasDefaultSubject = Subjects.Contains("");
                    }
                }
                if (notify)
                {
                    // When requested, the element announces all of its subjects up the chain as
                    // additions.
                    NotifySubject(this, AllSubjects, true);
                }
            }
        }

        /// <summary>
        /// Set only inside InitializeSubject, and only when a container is present.
        /// </summary>
        private bool _isSubjectInitilized;

        public bool HasDefaultSubject
        {
            get;
            private set;
        }

        public bool HasSubject
        {
            get
            {
                // True as soon as any subject, declared or counted, is non-empty; the default ""
                // alone gives false.
                foreach (string subject in AllSubjects)
                {
                    if (subject != "")
                        return true;
                }
                return false;
            }
        }

        internal List<string> _declaredSubjects;
        /// <summary>
        /// Maps each subject to the number of descendant contributions currently carrying it at
        /// this level.
        /// </summary>
        internal Dictionary<string, int> _childSubjects;

        #endregion
    }
}
