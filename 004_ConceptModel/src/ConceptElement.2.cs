/*
 * Defines the base behaviour shared by every concept element: a name that must stay unique within
 * its container, a place in a container tree that yields its path and root, and change
 * notification. Notification runs through PropertyChanged, through the Changed event that bubbles
 * up the container chain, and through a weak IdentityChanged source. Serialisation goes through
 * WriteTo and ReadFrom on an XmlDataStore, which file loading, saving, ToString and CopyFrom all
 * reuse. Factories are found lazily in a static registry and gathered from provider attributes,
 * plugins and repositories. When a derived class enables subjects, each element reference-counts
 * the subjects its descendants report and forwards only first appearances and last removals to its
 * container.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Runtime;
using System.Collections.Generic;
using Concept.Utils;

namespace Concept.Model
{
	public abstract class ConceptElement : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Static entry points that forward to ConceptModelUtils, so callers can build or persist
		/// elements through the base type without an instance.
		/// </summary>
		public static ConceptElement CreateObjectFromNode(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, ConceptContainer container = null, IEnumerable<string> subjects = null)
		{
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

		#region Constructors

		public ConceptElement()
		{
			// IdentityChanged must exist before anything raises it, because every path change
			// calls RaiseEvent on it unconditionally. The initial name is the DefaultText of the
			// display name that ConceptModelUtils.GetAttributeName derives from the runtime type.
			IdentityChanged = new ConceptWeakEventSource()
			{
				Sender = this
			};
			_displayName = DefaultDisplayName;
			_name = _displayName.DefaultText;
		}

		/// <summary>
		/// The finalizer runs the same disposal path as an explicit Dispose when that was never
		/// called; IDisposable.Dispose suppresses finalization so it does not run twice.
		/// </summary>
		~ConceptElement()
		{
			if (!_isDisposed)
			{
				((IDisposable)this).Dispose();
			}
		}
		#endregion

		#region General properties

		private ConceptContainer _container;
		private string _name;
		private IntlText _displayName;
		private ConceptOptions _options;

		public const string EntryName = "Name";
		public const string EntryFactory = "Factory";
		public const string EntryCount = "Count";
		public const string EntryRoot = "Component";
		public const string EntryData = "Data";

		public virtual string DefaultName
		{
			get
			{
				return DefaultDisplayName.DefaultText;
			}
		}

		public virtual IntlText DefaultDisplayName
		{
			get
			{
				return ConceptModelUtils.GetAttributeName(GetType());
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
				// Assigning the current name does nothing and raises no events. A new non-empty
				// name is checked by the container, if any, against its siblings before anything
				// is stored. The display name is then rebuilt from the plain name, so any
				// localised DisplayName set earlier is replaced.
				if (value != _name)
				{
					if (!string.IsNullOrEmpty(value))
					{
						if (_container != null)
						{
							_container.CheckNameUniqueness(this, value);
						}
						_name = value;
						_displayName = new IntlText(_name);
						OnNameChanged();
					}
					else
					{
						// Null or empty names are rejected, so a name set through this property is
						// never empty.
						throw new NotSupportedException("Name cannot be null nor empty");
					}
				}
			}
		}

		/// <summary>
		/// This is use by the user interface to determine if the name of the element is editable.
		/// Derived classes should override this property.
		/// For "domain object", the name can edited in the user interface only if 
		/// it has a container that is a list or a dynamic component.
		/// </summary>
		public virtual bool IsNameEditable
		{
			get
			{
				return (Container is ConceptList) || (Container is ConceptDynamicComponent);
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
				// Unlike Name, the display name is stored without comparison and without touching
				// Name, Path or the Changed chain; PropertyChanged fires on every assignment.
				_displayName = value;
				DoPropertyChanged(DisplayNamePropertyName);
			}
		}

		public string Path
		{
			get
			{
				// Builds the path from the element upward, prefixing each ancestor's name and a
				// backslash. For an element C in container B inside root A, the loop yields B\C,
				// then A\B\C, and stops at the root. An element with no container has just its
				// Name as path.
				string path;
				var cc = RootContainer;
				path = Name;
				var ce = Container;
				while (ce != null)
				{
					path = ce.Name + PathSeparator + path;
					if (ce == cc)
					{
						break;
					}
					ce = ce.Container;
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
				// Order matters here. The element first withdraws its subjects while the old
				// container is still linked, then leaves it, and only then does the new container
				// check the name and add it. If CheckNameUniqueness throws, the element has
				// already left its old container and ends up with none. Subjects are announced
				// only after _container points to the new container, because NotifySubject
				// forwards through Container.
				if (_container != value)
				{
					if (null != _container)
					{
						if (IsSubjectEnabled)
							NotifySubject(this, AllSubjects, false);
						_container.InternalRemove(this);
						_container = null;
					}
					if (null != value)
					{
						value.CheckNameUniqueness(this, _name);
						value.InternalAdd(this);
						_container = value;
						if (IsSubjectEnabled)
							NotifySubject(this, AllSubjects, true);
					}
					// Runs even when the element was only detached, so Path and IdentityChanged
					// listeners also see removals.
					OnContainerChanged();
				}
			}
		}

		public ConceptContainer RootContainer
		{
			get
			{
				// Returns the topmost container, not the element itself; null when the element has
				// no container.
				var cc = Container;
				if (null != cc)
				{
					while (cc.Container != null)
					{
						cc = cc.Container;
					}
				}
				return cc;
			}
		}

		public bool HasParent(ConceptContainer container)
		{
			// Walks every ancestor starting at the direct container, so a grandparent also counts;
			// an element without a container returns false.
			var cc = _container;
			while (null != cc)
			{
				if (container == cc)
				{
					return true;
				}
				cc = cc.Container;
			}
			return false;
		}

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
		#endregion

		#region Diagnostics
		
		private ConceptElementDiagnostic _diagnostic;
		public const string DiagnosticPropertyName = "Diagnostic";
		
		public ConceptElementDiagnostic Diagnostic
		{
			get
			{
				return _diagnostic;
			}
			
			protected set
			{
				// Both diagnostic setters raise PropertyChanged only when the value actually
				// changes.
				if (_diagnostic != value)
				{
					_diagnostic = value;
					DoPropertyChanged(DiagnosticPropertyName);
				}
			}
		}
		
		string _diagnosticMessage;
		public const string DiagnosticMessagePropertyName = "DiagnosticMessage";
		
		public string DiagnosticMessage
		{
			get
			{
				return _diagnosticMessage;
			}
			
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

		#region XML-Serialization/Unserialisation
		public virtual void DoChange(ConceptElement element)
		{
			// Raises Changed here and then on each ancestor, always passing the element that
			// originally changed, so a listener on the root sees changes anywhere below it.
			if (Changed != null)
			{
				Changed(this, new EventArgs<ConceptElement>(element));
			}
			if (Container != null)
			{
				Container.DoChange(element);
			}
		}

		public event EventHandler<EventArgs<ConceptElement>> Changed;
		#endregion

		#region Repositories
		
		System.Collections.Generic.List<ConceptContainer> _repositories;
		
		public IEnumerable<ConceptContainer> Repositories
		{ 
			get
			{ 
				// An element with its own non-empty repository list uses it. Otherwise it inherits
				// the list of the nearest ancestor that has one. Null means no element in the
				// chain has any, so callers must check for null.
				if ((_repositories != null) && (_repositories.Count > 0))
				{
					return _repositories;
				}
				
				if (Container != null)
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
				return ((_repositories != null) && (_repositories.Count > 0)); 
			}
		}
		
		public void AddRepository(ConceptContainer container)
		{
			if (_repositories == null)
			{
				_repositories = new List<ConceptContainer>();
			}
			// Adding the same repository twice throws rather than being ignored.
			if (!_repositories.Contains(container))
			{
				_repositories.Add(container);
			}
			else
			{
				throw new NotSupportedException(string.Format("Repository '{0}' already in the repositories of '{1}'", container.Name, Name));
			}
		}
		
		public void RemoveRepository(ConceptContainer container)
		{
			if ((_repositories != null) && _repositories.Contains(container))
			{
				// After removal the registry is asked to release references. Removing a repository
				// that is not in this element's own list throws, even when Repositories resolves
				// it through a container.
				_repositories.Remove(container);
				ConceptRegistry.Registry.ReleaseReferences(null);
			}
			else
			{
				throw new NotSupportedException(string.Format("Repository '{0}' does not exist in the repositories of '{1}'", container.Name, Name));
			}
		}
		
		public void ClearRepositories()
		{
			if (_repositories != null)
			{
				// Removes the first entry until the list is empty instead of enumerating, because
				// RemoveRepository changes the list; each removal still triggers its own registry
				// release.
				while (_repositories.Count > 0)
				{
					RemoveRepository(_repositories[0]);
				}
			}
		}
		
		#endregion
		
		// Here for convenience, but not used by this class, nor its derived classes. It can be used by application.
		public object Tag { get; set; }

		#region Path and name methods

		/// <summary>
		/// Raises the Path property and then the weak IdentityChanged source; both name changes and
		/// container changes end up here.
		/// </summary>
		protected internal virtual void OnPathChanged()
		{
			DoPropertyChanged(PathPropertyName);
			NotifyIdentityChanged();
		}

		protected internal virtual void OnNameChanged()
		{
			// If NamePropertyName is changed, then DisplayName should also be bound
			DoPropertyChanged(NamePropertyName);
			DoPropertyChanged(DisplayNamePropertyName);
			OnPathChanged();
			// A name can be changed by the user of via its property, but that must be reported in the tree top be saved.
			DoChange(this);
		}

		protected internal virtual void OnContainerChanged()
		{
			OnPathChanged();
		}

		public const string NamePropertyName = "Name";
		public const string DisplayNamePropertyName = "DisplayName";
		private const string PathPropertyName = "Path";
		public ConceptWeakEventSource IdentityChanged;

		private void NotifyIdentityChanged()
		{
			IdentityChanged.RaiseEvent();
		}

		public const string PathSeparator = "\\";
		public const string PathThis = ".";
		public const string PathParent = "..";

		#endregion

		#region Factory related methods
		private ConceptFactory _factory;

		public ConceptFactory Factory
		{
			get
			{
				// The factory is looked up lazily in the static _factories registry by the id of
				// the runtime type. When none is registered, one is created for the type and
				// registered, so later instances of the same type share it. The internal setter
				// assigns a factory directly, after which no lookup happens.
				if (_factory == null)
				{
					_factory = _factories.Find(ConceptFactory.FactoryId(GetType()));
					if (_factory == null)
					{
						_factory = new ConceptFactory(GetType());
						_factories.RegisterFactory(_factory);
					}
				}
				return _factory;
			}
			internal set
			{
				_factory = value;
			}
		}

		protected internal virtual void AfterFactorySet()
		{
		}

		public ConceptElement Provider
		{
			get
			{
				// Only elements whose factory is a ConceptProvidedFactory have a provider; for any
				// other factory this getter throws, so check HasProvider first when unsure.
				if (Factory is ConceptProvidedFactory)
				{
					return ((ConceptProvidedFactory)Factory).Provider;
				}
				else
				{
					throw new ConceptException(string.Format("ConceptElement \"{0}\" of type \"{1}\" is not provided and has no provider", Name, GetType().Name));
				}
			}
		}

		public T GetProvider<T>() where T : ConceptElement
		{
			ConceptElement prov = Provider;
			// Throws a ConceptException when the provider exists but is not a T.
			if (prov is T)
			{
				return ((T)prov);
			}
			else
			{
				throw new ConceptException(string.Format("Provider \"{0}\" is not of type \"{1}\"", prov.Name, typeof(T).Name));
			}
		}

		public bool HasProvider
		{
			get { return GetHasProvider<ConceptElement>(); }
		}

		public bool GetHasProvider<T>() where T : ConceptElement
		{
			// False both for factories that are not provided and for a provider that is null or
			// not a T, so unlike GetProvider it does not throw.
			return (Factory is ConceptProvidedFactory) && (((ConceptProvidedFactory)Factory).Provider is T);
		}
		#endregion

		/// <summary>
		/// Clear the element in order to be reused. This should remove all its children (is any).
		/// This is not a duplicate of Dispose()
		/// </summary>
		public virtual void Clear()
		{
		}
		#region 'RetrieveFizz' methods
		
		public virtual void RetrieveFactories(ConceptFactories factories)
		{
			// The base implementation registers only this element's own factory.
			factories.RegisterFactory(Factory);
		}

		public virtual void RetrieveProvidedFactories(ConceptFactories factories, Predicate<ConceptFactory> filter)
		{
			RetrieveProvidedFactories(GetType(), factories, filter, true);
		}

		public void RetrieveProvidedFactories(ConceptFactories factories, Type baseType)
		{
			// Keeps provided factories whose type passes IsTypeValid against baseType with false
			// as third argument, whereas IsFactoryValid passes true.
			RetrieveProvidedFactories(factories, (factory) => ConceptModelUtils.IsTypeValid(factory.Type, baseType, false));
		}

		public void RetrieveProvidedFactories(ConceptFactories factories)
		{
			RetrieveProvidedFactories(factories, (factory) => true);
		}

		public ConceptFactories RetrieveProvidedFactories()
		{
			ConceptFactories factories = new ConceptFactories();
			RetrieveProvidedFactories(factories, (factory) => true);
			return factories;
		}

		private void RetrieveProvidedFactories(Type type, ConceptFactories factories, Predicate<ConceptFactory> filter, bool isConcreteType)
		{
			// Reads only the attributes declared on this exact type (inherit false) and climbs the
			// hierarchy itself, so it can tell the concrete type from its bases. On base types,
			// only attributes with Inherited set contribute. When ConceptComponent is in the
			// chain, the walk stops before it, so it and its bases are never read.
			object[] oo = type.GetCustomAttributes(typeof(BaseConceptProvidedComponentAttribute), false);
			if (oo != null)
			{
				foreach (BaseConceptProvidedComponentAttribute attr in oo)
				{
					if (isConcreteType || attr.Inherited)
					{
						bool retrieve = true;
						// With a null filter every factory from attr.Factories(this) is
						// registered; otherwise the filter decides for each factory separately.
						foreach (ConceptFactory factory in attr.Factories(this))
						{
							if (filter != null)
							{
								retrieve = filter(factory);
							}
							if (retrieve)
							{
								factories.RegisterFactory(factory);
							}
						}
					}
				}
			}
			Type baseType = type.BaseType;
			if (baseType != null && baseType != typeof(ConceptComponent))
			{
				RetrieveProvidedFactories(baseType, factories, filter, false);
			}
		}

		/// <summary>
		/// By default a ConceptElement retrieves Factories from its provider with PluginClasses that have the ProvidedConceptComponentAttribute.
		/// This method may be ovveriden to change that behavior (see for instance in ConceptList).
		/// </summary>
		/// <param name="factories">Factories returned</param>
		/// <param name="baseType">The base type of expected factories</param>
		public virtual void RetrieveAllFactories(ConceptFactories factories, Type baseType)
		{
			// Gathers from three sources in order: every plugin factory accepted by
			// IsFactoryValid, the factories provided through this type's attributes, and those
			// provided by each repository resolved through Repositories, which may come from an
			// ancestor.
			foreach (var factory in PluginClassManager.AllFactories)
			{
				if (IsFactoryValid(factory, baseType))
				{
					factories.RegisterFactory(factory);
				}
			}

			RetrieveProvidedFactories(factories, baseType);

			if (Repositories != null)
			{
				foreach (var repository in Repositories)
				{
					repository.RetrieveProvidedFactories(factories, baseType);
				}
			}
		}

		/// <summary>
		/// If a custom baseType of instantiated object for RetrieveAllFactories' baseType parameter has been declared, maybe the baseType parameter does not exactly matched the Type parameter of IsAssignableFrom method.
		/// With IsTypeValid method, we can match a Factory even if baseType and Factory.Type haven't the same value, if baseType is in fact an interface or if Factory.Type inherits from baseType
		/// </summary>
		/// <returns>True if the factory type corresponds to the base type</returns>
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
			RetrieveAllFactories<ConceptElement>(factories);
		}
		#endregion
		#region 'ReadFrom' methods

		// Process an XML point into this element.
		public virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
		}

		public void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, string subject)
		{
			// A null or empty subject falls back to the subject-less overload; otherwise the
			// single subject is wrapped in a one-item list.
			if (subject == null || subject == string.Empty)
	            ReadFrom(node, factories, messageCollector);
	        else
	            ReadFrom(node, factories, messageCollector, new List<string>() { subject });
		}

		public virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
		{
		}
		#endregion
		#region 'WriteTo' methods
		// Create an XML point hierarchy from an element.
		public virtual void WriteTo(IDataStoreNode node)
		{
		}

		public void WriteTo(IDataStoreNode node, string subject)
		{
			// Same subject rule as ReadFrom: a null or empty subject writes through the
			// subject-less overload.
			if (subject == null || subject == string.Empty)
	            WriteTo(node);
	        else
	            WriteTo(node, new List<string>() { subject });
		}

		public virtual void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
		{
		}

		#endregion

		public void LoadFromFile(string fileName, IMessageCollector messageCollector)
		{
			// Uses the global plugin factories when the caller supplies none.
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
			// Nothing is read when LoadStoreFromFile returns false, so the element stays as it
			// was. The subject path always calls the subject-aware ReadFrom, which itself falls
			// back to the plain one for an empty subject.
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
			SaveToFile(fileName, false);
		}

		public virtual void SaveToFile(string fileName, string subject)
		{
			SaveToFile(fileName, true, subject);
		}

		private void SaveToFile(string fileName, bool useSubjet, string subject = "")
		{
			// The store's root is named after the element, then filled through WriteTo before it
			// is written to the file.
			XmlDataStore store = new XmlDataStore(Name);
			if (useSubjet)
				WriteTo(store, subject);
			else
				WriteTo(store);
			store.SaveToFile(fileName);
		}

		public override string ToString()
		{
			// Serialises the whole element on every call, so each ToString costs a full WriteTo.
			XmlDataStore store = new XmlDataStore(Name);
			WriteTo(store);
			return store.Xml;
		}

		public virtual string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
		{
            // The base version ignores recursive and subjects and returns only the name in a small
            // XML-like string: an element named Motor gives <Name Motor/>.
            return string.Format("<Name {0}/>", Name); 
		}

		#region CreateObjectFromXxx
		/// <summary>
		/// Static registry shared by all elements; it backs the lazy Factory lookup.
		/// </summary>
		private static ConceptFactories _factories = new ConceptFactories();
		#endregion

		public virtual ConceptElement Clone()
		{
			// The copy is created by this element's factory. When the factory does not produce a
			// ConceptElement, null is returned and nothing is copied.
			ConceptElement clone = Factory.CreateObject() as ConceptElement;

			if (clone != null)
			{
				clone.CopyFrom(this);
			}
			return clone;
		}

		public virtual void CopyFrom(ConceptElement source)
		{
			if (source != null)
			{
				// Requires the exact same runtime type, not just a compatible one. The copy is a
				// round trip: the source writes itself into a fresh XmlDataStore, and this element
				// reads it back with the source's factories and no message collector. This
				// element's IsSubjectEnabled decides whether all subjects are included.
				if (GetType() == source.GetType())
				{
					ConceptFactories factories = new ConceptFactories();
					source.RetrieveFactories(factories);
					XmlDataStore node = new XmlDataStore();
					if (!IsSubjectEnabled)
					{
						source.WriteTo(node);
						ReadFrom(node, factories, null);
					}
					else
					{
						source.WriteTo(node, AllSubjects);
						ReadFrom(node, factories, null, AllSubjects);
					}

					// A repository is added when this element does not already resolve it.
					if (source.Repositories != null)
					{
						// source.Repositories may be inherited from the source's containers, in
						// which case those repositories become this element's own.
						foreach (var repository in source.Repositories)
						{
							if ((Repositories == null) || !Repositories.Contains(repository))
							{
								AddRepository(repository);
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

		public virtual void SetDefaultValues()
		{
		}

		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void DoPropertyChanged(string name)
		{
			// Notifications are suppressed once disposal has started, so detaching the element in
			// Dispose raises no PropertyChanged.
			if ((!_IsDisposing) && (PropertyChanged != null))
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Lets other classes in the assembly raise PropertyChanged on this element through the
		/// overridable DoPropertyChanged.
		/// </summary>
		internal void RiseDoPropertyChanged(string name)
		{
			DoPropertyChanged(name);
		}
		#endregion
		#region Implementation of IDisposable

		void IDisposable.Dispose()
		{
			Dispose(true);
			// Take yourself off of the Finalization queue to prevent finalization code from executing a second time.
			GC.SuppressFinalize(this);
		}

		protected bool _IsDisposing;
		private bool _isDisposed;

		public virtual void Dispose(bool disposeManagedResources)
		{
			// Only the first call with disposeManagedResources true does anything; a call with
			// false is ignored. _IsDisposing is set before detaching, so the Container setter's
			// property notifications are silenced, while subject withdrawal, InternalRemove and
			// IdentityChanged still run.
			if ((!_isDisposed) & disposeManagedResources)
			{
				_IsDisposing = true;
				// Set a null container to be sure that all is out of the tree of the concept node,
				// even if this concept node was not added into this tree.
				Container = null;
				_isDisposed = true;
			}
		}
		#endregion

		#region Subjects Search
		/// <summary>
		/// _declaredSubjects holds the subjects this element declares itself. _childSubjects
		/// counts, per subject, the reports from descendants still outstanding. InitializeSubject
		/// allocates both.
		/// </summary>
		internal List<string> _declaredSubjects;
		internal Dictionary<string, int> _childSubjects;
		private bool _isSubjectInitilized;

		public virtual bool IsSubjectEnabled
		{
			// Subject tracking is off in the base class; while it is false, NotifySubject does
			// nothing and the Container setter sends no subject notifications.
			get { return false; }
		}

		public bool HasSpecificSubject(string subject)
		{
			return AllSubjects.Contains(subject);
		}

		public virtual IEnumerable<string> DeclaredSubjects
		{
			get
			{
				// The first access initialises subjects and immediately reports them to the
				// ancestors.
				if (!_isSubjectInitilized)
					InitializeSubject(true);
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
				// Own subjects come first, then those contributed by descendants. With the base
				// Subjects, the first loop goes through DeclaredSubjects, which allocates
				// _childSubjects before the second loop reads it.
				foreach (var eSubject in Subjects)
					yield return eSubject;

				foreach (string cSubject in _childSubjects.Keys)
					yield return cSubject;
			}
		}

		public virtual void NotifySubject(ConceptElement element, IEnumerable<string> subjects, bool add)
		{
			if (IsSubjectEnabled)
			{
				if (!_isSubjectInitilized)
					InitializeSubject(false);

				List<string> sub = new List<string>();

				// For the element itself, an element without a default subject reports only its
				// first declared subject, while one with a default subject passes the given
				// subjects through. For a descendant's report, the counts are updated, and only
				// subjects that appear or disappear at this level move on.
				if (element == this)
				{
					if (!element.HasDefaultSubject)
						sub.Add(_declaredSubjects[0]);
					else
						foreach (var s in subjects)
							sub.Add(s);
				}
				else
				{
					if (add)
						SubjectAdd(subjects, sub);
					else
						SubjectClean(subjects, sub);
				}

				// Propagation stops when nothing changed at this level or the element has no
				// container.
				if (Container != null && sub.Count > 0)
					Container.NotifySubject(element, sub, add);
			}
		}

		void SubjectAdd(IEnumerable<string> subjects, List<string> newSubjects)
		{
			foreach (string s in subjects)
			{
				// Subjects this element declares itself are not counted for children, and the
				// empty subject is counted only when the element has a default subject. Example: a
				// first child reporting Geometry stores 1 and forwards it; a second raises the
				// count to 2 and forwards nothing.
				if (!ConceptModelUtils.HasSubject(Subjects, s))
				{
					if (!_childSubjects.ContainsKey(s))
					{
						if (HasDefaultSubject || s != "")
						{
							_childSubjects.Add(s, 1);
							newSubjects.Add(s);
						}
					}
					else
						_childSubjects[s] += 1;
				}
			}
		}

		void SubjectClean(IEnumerable<string> subjects, List<string> newSubjects)
		{
			foreach (string s in subjects)
			{
				// Mirror of SubjectAdd. A count above one is decremented silently, while a count
				// of one removes the key and forwards the subject. With two children reporting a
				// subject, it leaves upward only when the second is removed. Removing a subject
				// that was never counted throws.
				if (!ConceptModelUtils.HasSubject(Subjects, s))
				{
					if (HasDefaultSubject || s != "")
					{
						if (_childSubjects.ContainsKey(s))
						{
							if (_childSubjects[s] > 1)
								_childSubjects[s] -= 1;
							else
							{
								_childSubjects.Remove(s);
								newSubjects.Add(s);
							}
						}
						else
							throw new NotSupportedException(string.Format("Subject '{0}' never existed in the element '{1}'", s, DisplayName.ToString()));
					}
				}
			}
		}

		protected virtual void InitializeSubject(bool notify)
		{
			// The collections are created once and kept even when initialisation has to be
			// retried.
			if (_childSubjects == null)
			{
				_childSubjects = new Dictionary<string, int>();
				_declaredSubjects = new List<string>();
			}

			if (!_isSubjectInitilized)
			{
				HasDefaultSubject = true;

				// Without a container there is nothing to read, so the flag stays false and a
				// later call tries again; meanwhile HasDefaultSubject is true. The flag is set
				// before the lookups because Subjects reads DeclaredSubjects, which would
				// otherwise re-enter this method.
				if (Container != null)
				{
					_isSubjectInitilized = true;

					// Subjects come from the attribute on the container's property that holds this
					// element. A property without subject attributes gives the element the empty
					// default subject. A subject this element now declares is dropped from its
					// child counts.
					PropertyInfo property = ConceptContainer.GetPropertyInfo(Container.GetType(), this);
					if (property != null)
					{
						var subjects = ConceptModelUtils.GetAttributeSubjects(property);

						if (subjects != null)
						{
							foreach (var subject in subjects)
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
						else
						{
							if (!ConceptModelUtils.HasSubject(Subjects, ""))
							{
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
						}
						
						// HasDefaultSubject ends up true only when the empty subject is among the
						// element's own subjects; when no property was found, it stays true.
						HasDefaultSubject = Subjects.Contains("");
					}
				}

				// With notify, the element's full subject set is reported to its ancestors right
				// away.
				if (notify)
				{
					NotifySubject(this, AllSubjects, true);
				}
			}
		}

		public bool HasDefaultSubject { get; private set; }

		public bool HasSubject
		{
			get
			{
				// True when any own or descendant subject is non-empty; the empty default subject
				// alone does not count.
				foreach (string s in AllSubjects)
					if (s != "")
						return true;
				return false;
			}
		}
		#endregion
	}
}
