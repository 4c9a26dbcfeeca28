/*
 * Implements an abstract model element that is also an ordered, observable collection of child
 * elements, together with reflection-driven serialization of its own properties. Per-type
 * reflection data is computed once and shared through static dictionaries: property lists,
 * serialized properties grouped by subject, IntlText property names and the auto-create flag. The
 * constructor reads those caches, resets defaults and creates auto-created child properties. When
 * the type has IntlText properties, it also registers a weak reference so that a language change
 * raises property changes. Child edits go through Add, Remove and Move, which raise
 * CollectionChanged; path lookup, unique naming and the IList adapters all work on the same
 * internal list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Base for elements that hold an ordered list of child ConceptElements and expose it through
    /// IList, ICollection and INotifyCollectionChanged; the list itself is created on first access.
    /// </summary>
    [ConceptAutoCreateDefault(false)]
    public abstract class ConceptContainer : ConceptElement, IEnumerable, IList, ICollection, IEnumerable<ConceptElement>, INotifyCollectionChanged
    {
        #region static members

        /// <summary>
        /// Reflected property descriptions per concrete type, filled once by RetrieveInfo. Every
        /// caller gets the same list instance, so a change to a returned list is seen by all
        /// containers of that type.
        /// </summary>
        private static readonly Dictionary<Type, List<BaseConceptPropertyInfo>> _typeInfos = new Dictionary<Type, List<BaseConceptPropertyInfo>>();
        /// <summary>
        /// Per-type map from subject name to that subject's serialized value properties, ordered by
        /// SerializedIndex; built by RetrieveInfoToSerialize.
        /// </summary>
        private static readonly Dictionary<Type, SubjectedConceptProperties> _typeSerializedPropertiesInfos = new Dictionary<Type, SubjectedConceptProperties>();
        /// <summary>
        /// Weak references to live containers that have IntlText properties, so they can be
        /// notified on language changes without this static list keeping them alive.
        /// </summary>
        private static readonly List<ConceptWeakReference<ConceptContainer>> _intlContainers = new List<ConceptWeakReference<ConceptContainer>>();
        /// <summary>
        /// Names of IntlText-typed value properties per type; an empty list means instances of that
        /// type never register for language updates.
        /// </summary>
        private static readonly Dictionary<Type, List<string>> _typeIntlTexts = new Dictionary<Type, List<string>>();
        /// <summary>
        /// Per-type result of the auto-create attribute lookup, filled by IsAutoCreateByDefault.
        /// </summary>
        private static readonly Dictionary<Type, bool> _isAutoCreateByDefaults = new Dictionary<Type, bool>();

        /// <summary>
        /// Subscribes a single static handler, so one subscription serves every registered
        /// container.
        /// </summary>
        static ConceptContainer()
        {
            Intl.Dictionnary.SelectedLanguageChanged.Event += Dictionnary_SelectedLanguageChanged;
        }

        /// <summary>
        /// Returns the cached property list for type, building it on first request; the returned
        /// list is the shared cached instance.
        /// </summary>
        public static List<BaseConceptPropertyInfo> GetPropertyInfos(Type type)
        {
            if (!_typeInfos.ContainsKey(type))
            {
                RetrieveInfo(type);
            }
            return _typeInfos[type];
        }

        /// <summary>
        /// Returns the subject-to-properties map used by WritePropertiesOfSubject and
        /// ReadPropertiesOfSubject, building it on first request.
        /// </summary>
        public static SubjectedConceptProperties GetPropertyInfosToSerialize(Type type)

        {
            if (!_typeSerializedPropertiesInfos.ContainsKey(type))
            {
                RetrieveInfoToSerialize(type);
            }
            return _typeSerializedPropertiesInfos[type];
        }

        /// <summary>
        /// The key is checked again inside the lock so that two threads that both missed the cache
        /// add the type only once; Dictionary.Add would throw on the second insert.
        /// </summary>
        protected static void RetrieveInfo(Type type)
        {
            lock (_typeInfos)
            {
                if (!_typeInfos.ContainsKey(type))
                {
                    var list = new List<BaseConceptPropertyInfo>();
                    foreach (var info in type.GetProperties())
                    {
                        // Skips properties whose declaring type is defined in Concept.Model.dll,
                        // so members declared by the model's own base classes are not listed as
                        // concept properties.
                        if (info.Module.Name != "Concept.Model.dll")
                        {
                            // Properties typed as a strict subclass of ConceptElement become
                            // object infos, used for auto-creation and GetPropertyInfo. Every
                            // other property, including one typed as ConceptElement itself,
                            // becomes a value info.
                            if (info.PropertyType.IsSubclassOf(typeof(ConceptElement)))
                            {
                                list.Add(new ConceptPropertyObjectInfo(info));
                            }
                            else
                            {
                                list.Add(new ConceptPropertyValueInfo(info));
                            }
                        }
                    }
                    _typeInfos.Add(type, list);
                }
            }
        }

        private static void RetrieveInfoToSerialize(Type type)
        {
            lock (_typeSerializedPropertiesInfos)
            {
                if (!_typeSerializedPropertiesInfos.ContainsKey(type))
                {
                    // Reuses the property cache; only value infos marked IsSerialized take part,
                    // and object infos are never serialized here.
                    List<BaseConceptPropertyInfo> concepts = GetPropertyInfos(type);
                    SubjectedConceptProperties result = new SubjectedConceptProperties();
                    var pairs = new List<KeyValuePair<int, BaseConceptPropertyValueInfo>>();
                    foreach (var valueInfo in concepts.OfType<BaseConceptPropertyValueInfo>())
                    {
                        if (valueInfo.IsSerialized)
                        {
                            pairs.Add(new KeyValuePair<int, BaseConceptPropertyValueInfo>(valueInfo.SerializedIndex, valueInfo));
                        }
                    }
                    // A property listed under several subjects appears in each subject's array.
                    // Example: A (index 2, subjects p and x) and B (index 1, subject x) give p ->
                    // [A] and x -> [B, A].
                    foreach (string subject in pairs.SelectMany(kpv => kpv.Value.Subjects).Distinct())
                    {
                        // Copied into a loop-local so the lambda below captures this iteration's
                        // subject.
                        string subject1 = subject;
                        BaseConceptPropertyValueInfo[] properties = pairs.Where(kpv => kpv.Value.Subjects.Contains(subject1)).OrderBy(x => x.Value.SerializedIndex).Select(kpv => kpv.Value).ToArray();
                        result.Add(subject, properties);
                    }
                    _typeSerializedPropertiesInfos.Add(type, result);
                }
            }
        }

        /// <summary>
        /// Looks only at the existing cache, so it returns null when no property list was ever
        /// built for containerType. Otherwise it returns the first object property whose name
        /// equals element.Name with an ordinal, case-sensitive comparison, or null if none matches.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(Type containerType, ConceptElement element)
        {
            List<BaseConceptPropertyInfo> infos = null;
            if (_typeInfos.TryGetValue(containerType, out infos))
            {
                foreach (ConceptPropertyObjectInfo info in infos.OfType<ConceptPropertyObjectInfo>())
                {
                    if (info.Name == element.Name)
                    {
                        return info.Info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The list is built once per type under the lock; later calls return the stored list after
        /// the lock is released.
        /// </summary>
        private static List<string> GetIntlTexts(Type type)
        {
            lock (_typeIntlTexts)
            {
                if (!_typeIntlTexts.ContainsKey(type))
                {
                    List<string> result = new List<string>();
                    foreach (BaseConceptPropertyValueInfo info in GetPropertyInfos(type).OfType<BaseConceptPropertyValueInfo>())
                    {
                        if (info.Type == typeof(IntlText))
                        {
                            // The name of each IntlText property is kept per type and raised as a
                            // property change for every container when the language changes.
                            result.Add(info.Name);
                        }
                    }
                    _typeIntlTexts[type] = result;
                    return result;
                }
            }
            return _typeIntlTexts[type];
        }

        /// <summary>
        /// Runs on every language change. Entries whose target has been collected are skipped; the
        /// lock keeps registration and disposal from changing the list during the loop.
        /// </summary>
        private static void Dictionnary_SelectedLanguageChanged(object sender, EventArgs e)
        {
            lock (_intlContainers)
            {
                foreach (ConceptWeakReference<ConceptContainer> weak in _intlContainers)
                {
                    if (weak.Reference != null)
                    {
                        weak.Reference.UpdateIntlText();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The per-type subject map taken from the static cache; it is the shared instance, so a
        /// change to it would affect every container of the type.
        /// </summary>
        protected readonly SubjectedConceptProperties _serializedProperties;

        /// <summary>
        /// Per-instance copy of the type's auto-create flag; null until IsAutoCreateByDefault first
        /// runs.
        /// </summary>
        private bool? _isAutoCreateByDefault;
        /// <summary>
        /// Backing fields for the _list and _indexer properties. Read them through those
        /// properties, because the fields stay null until first access.
        /// </summary>
        private List<ConceptElement> _listInternal;
        private Indexer _indexerInternal;

        /// <summary>
        /// Names of this type's IntlText properties, taken from the static cache in the
        /// constructor.
        /// </summary>
        private readonly List<string> _intlTexts;

        /// <summary>
        /// The exact object added to _intlContainers, kept so that DisconnectIntlText can remove
        /// that same entry.
        /// </summary>
        private ConceptWeakReference<ConceptContainer> _weakReference;

        #region constructors

        /// <summary>
        /// The order matters: PropertyInfos must be set before AutoCreateProperties reads it, and
        /// _intlTexts before ConnectIntlText. Because SetDefaultValues and AutoCreateProperties are
        /// virtual, overrides in derived classes run before the derived constructor's body.
        /// IsDefaultSubjectNeeded is switched on last.
        /// </summary>
        protected ConceptContainer()
            : base()
        {
            PropertyInfos = GetPropertyInfos(GetType());
            _serializedProperties = GetPropertyInfosToSerialize(GetType());
            _intlTexts = GetIntlTexts(GetType());
            SetDefaultValues();
            AutoCreateProperties();
            ConnectIntlText();
            IsDefaultSubjectNeeded = true;
        }

        #endregion

        #region Updates

        /// <summary>
        /// Skipped while disposing; otherwise the change is passed down to every direct child,
        /// which passes it on to its own children.
        /// </summary>
        protected internal override void OnPathChanged()
        {
            if (!_IsDisposing)
            {
                base.OnPathChanged();
                foreach (ConceptElement item in _list)
                {
                    item.OnPathChanged();
                }
            }
        }

        #endregion

        #region search

        /// <summary>
        /// return true is name in not already used by another item
        /// </summary>
        public virtual bool IsNameUnique(ConceptElement element, string name)
        {
            // Names are compared with StringUtils.SameText. The element itself is excluded by
            // reference, so keeping its current name counts as unique; with a null element, every
            // child is compared.
            foreach (ConceptElement item in _list)
            {
                if (!ReferenceEquals(element, item) && StringUtils.SameText(item.Name, name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves a backslash-separated path one segment at a time. StringUtils.Extract moves the
        /// first segment into elementName and leaves the rest in remainingPath, and FindByName
        /// resolves that segment, including "." and PathParent. Example: "A\B" finds child A, then
        /// returns A.Find("B"). A missing segment, or a non-container in the middle, yields null.
        /// </summary>
        public virtual ConceptElement Find(string path)
        {
            string elementName;
            string remainingPath = path;
            StringUtils.Extract(out elementName, ref remainingPath, "\\");
            ConceptElement element = FindByName(elementName);
            if (remainingPath == "")
            {
                return element;
            }
            if (element is ConceptContainer)
            {
                return ((ConceptContainer)element).Find(remainingPath);
            }
            return null;
        }

        /// <summary>
        /// Throws ConceptException when IsNameUnique rejects name; item itself is excluded from the
        /// comparison, as in IsNameUnique.
        /// </summary>
        public void CheckNameUniqueness(ConceptElement item, string name)
        {
            if (!IsNameUnique(item, name))
            { 
                throw new ConceptException(string.Format("Duplicate name {0}", name));
            }
        }

        /// <summary>
        /// Strips a trailing separator plus integer, then tries the bare name, then _1, _2 and so
        /// on until IsNameUnique accepts one. Example: baseName "Item_3" with children "Item" and
        /// "Item_1" gives raw "Item" and result "Item_2". "My_Name" keeps "My_Name" as raw because
        /// "Name" does not parse. A null baseName starts from the localized "New object" text.
        /// </summary>
        public virtual string GenerateUniqueName(ConceptElement item, string baseName)
        {
            string uniqueName;
            string sep = "_";
            string raw;

            if(baseName != null)
            {
                // Renomage de l'element
                int index = baseName.LastIndexOf(sep);
                if (index != -1 && index < baseName.Length)
                {
                    int number = 0;
                    // An empty suffix, as in "Item_", fails to parse, so the whole baseName is
                    // kept as raw.
                    if (int.TryParse(baseName.Substring(index + 1, baseName.Length - index - 1), out number))
                    {
                        raw = baseName.Substring(0, index);
                    }
                    else
                    {
                        raw = baseName;
                    }
                }
                else
                {
                    raw = baseName;
                }
            }else
            {
                raw=Intl.Text("Concept.Model.PersistentNamedList.NewObject", "New object");
            }

            uniqueName = raw;
            int i = 0;
            // The counter starts at 1, and its digits are formatted with the invariant culture.
            while (!IsNameUnique(item, uniqueName))
            {
                i = i + 1;
                uniqueName = raw + sep + i.ToString(CultureInfo.InvariantCulture);
            }
            return uniqueName;
        }

        #endregion

        #region private members

        /// <summary>
        /// Created on first access; every member reaches the children through this property, so it
        /// never sees a null list.
        /// </summary>
        private List<ConceptElement> _list
        {
            get
            {
                if (_listInternal == null)
                {
                    _listInternal = new List<ConceptElement>();
                }
                return _listInternal;
            }
        }

        /// <summary>
        /// One Indexer per container, created on first use; it is also the object that
        /// ICollection.SyncRoot returns.
        /// </summary>
        private Indexer _indexer
        {
            get
            {
                if (_indexerInternal == null)
                {
                    _indexerInternal = new ConceptContainer.Indexer(this);
                }
                return _indexerInternal;
            }
        }

        /// <summary>
        /// Registers only types that have IntlText properties. The weak reference lets the
        /// container be collected even while it is still in the static list.
        /// </summary>
        private void ConnectIntlText()
        {
            if (_intlTexts.Count > 0)
            {
                _weakReference = new ConceptWeakReference<ConceptContainer>(this);
                lock (_intlContainers)
                {
                    _intlContainers.Add(_weakReference);
                }
            }
        }

        /// <summary>
        /// Called from Dispose. When the type has no IntlText properties, nothing was registered
        /// and nothing is removed.
        /// </summary>
        private void DisconnectIntlText()
        {
            if (_intlTexts != null && _intlTexts.Count > 0)
            {
                lock (_intlContainers)
                {
                    _intlContainers.Remove(_weakReference);
                }
                _weakReference = null;
            }
        }

        /// <summary>
        /// Raises a property change for each IntlText property name so that listeners of those
        /// properties are told to read them again after the language changes.
        /// </summary>
        private void UpdateIntlText()
        {
            foreach (string property in _intlTexts)
            {
                DoPropertyChanged(property);
            }
        }

        #endregion

        #region items

        /// <summary>
        /// Return number of items
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Get or set item by index.
        /// </summary>
        public Indexer Items
        {
            get { return _indexer; }
        }

        /// <summary>
        /// Enumerates all nested items
        /// </summary>
        public IEnumerable<ConceptElement> AllNestedItems
        {
            // Depth-first and lazy: a child container's nested items are yielded before the child
            // itself. Example: children A (containing B) and C yield B, A, C. Changing a list that
            // is being visited during enumeration makes the List enumerator throw.
            get
            {
                foreach (var item in _list)
                {
                    var container = item as ConceptContainer;
                    if (container != null)
                    {
                        foreach (var nested in container.AllNestedItems)
                        {
                            yield return nested;
                        }
                    }
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Return the requested item index
        /// </summary>
        public int IndexOf(ConceptElement item)
        {
            return _list.IndexOf(item);
        }

        public bool Contains(ConceptElement item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// These change only the list, with no notification and no Container update; Add and Remove
        /// do not call them directly, but go through item.Container and DoCollectionChanged.
        /// </summary>
        protected internal virtual void InternalRemove(ConceptElement item)
        {
            _list.Remove(item);
        }

        protected internal virtual void InternalAdd(ConceptElement item)
        {
            _list.Add(item);
        }

        #endregion

        #region public members
        #region structure management


        /// <summary>
        /// "." resolves to this container and PathParent to Container, both compared with
        /// StringUtils.SameText. Otherwise the first child with a matching name is returned, or
        /// null if there is none.
        /// </summary>
        protected virtual ConceptElement FindByName(string name)
        {
            if (StringUtils.SameText(name, "."))
            {
                return this;
            }
            if (StringUtils.SameText(name, PathParent))
            {
                return Container;
            }
            foreach (ConceptElement db in _list)
            {
                if (StringUtils.SameText(db.Name, name))
                {
                    return db;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds new item.
        /// </summary>
        /// <param name="item">Item to add</param>
        /// <remarks>If item reference is <see langword="null"/>, debug assertion will fail</remarks>
        public virtual void Add(ConceptElement item)
        {
            // CanAdd may fill message. A null item is rejected by CanAdd, so a
            // NotSupportedException carrying its message is thrown.
            string message = string.Empty;
            if (CanAdd(item, ref message))
            {
                // The item is attached by setting its Container; the Add notification carries no
                // index.
                item.Container = this;
                DoCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
            else
            {
                throw new NotSupportedException(message);
            }
        }

        public ConceptElement AddNew(ConceptFactory factory, string name)
        {
            // The name is set before Add, so an overridden CanAdd sees it; this method itself does
            // not check that the name is unique.
            var element = factory.CreateObject();
            element.Name = name;
            Add(element);
            return element;
        }

        public ConceptElement AddNew(ConceptFactory factory)
        {
            // The starting name comes from the factory type's name attribute; GenerateUniqueName
            // with a null item then compares it against every child.
            return AddNew(factory, GenerateUniqueName(null, ConceptModelUtils.GetAttributeName(factory.Type).ToString()));
        }

        public T AddNew<T>(string name) where T : ConceptElement, new()
        {
            // The cast uses as, so the result is null if the factory creates an object that is not
            // a T.
            return AddNew(new ConceptFactory(typeof(T)), name) as T;
        }

        public T AddNew<T>() where T : ConceptElement, new()
        {
            return AddNew<T>(GenerateUniqueName(null, ConceptModelUtils.GetAttributeName(typeof(T)).ToString()));
        }

        /// <summary>
        /// Adds new item
        /// </summary>
        /// <param name="index">Index new item at position specified by index.</param>
        /// <param name="item">New item for adding</param>
        public void Insert(int index, ConceptElement item)
        {
            // Adds, then moves from the last position, so two notifications are raised: Add, then
            // Move. Move ignores destinations outside 0..Count-1, so with three items after the
            // add, Insert(5, item) leaves the item last.
            Add(item);
            Move(Count - 1, index);
        }

        /// <summary>
        /// Removes item.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        public bool Remove(ConceptElement item)
        {
            return Remove(item, true);
        }

        /// <summary>
        /// Removes item.
        /// </summary>
        /// <param name="item">Item to remove.</param>
        public virtual bool Remove(ConceptElement item, bool dispose)
        {
            // The index is read before Container is cleared so that the Remove notification can
            // carry the item's former position. When asked, the item is disposed before listeners
            // are notified. The result is always true.
            int index = IndexOf(item);
            item.Container = null;
            if (dispose)
            {
                item.Dispose(true);
            }
            DoCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>
        /// Removes item
        /// </summary>
        public void RemoveAt(int index)
        {
            // Out-of-range indexes are ignored; a valid index removes and disposes the item
            // through Remove(item).
            if (index >= 0 && index < Count)
            {
                Remove(Items[index]);
            }
        }

        /// <summary>
        /// Does not remove children here. It resets this container's and each child's values
        /// through SetDefaultValues and marks the default subject as not loaded, so subject-only
        /// reads are refused until a default ReadFrom runs again.
        /// </summary>
        public override void Clear()
        {
            SetDefaultValues();
            _isDefaultSubjectLoaded = false;
        }

        /// <summary>
        /// Move an element.
        /// </summary>
        /// <param name="sourceIndex">Index of item to move</param>
        /// <param name="destinationIndex">Index of destination position</param>
        public virtual void Move(int sourceIndex, int destinationIndex)
        {
            // Ignored when the indexes are equal or either one is out of range. Removing and then
            // inserting at destinationIndex leaves the item exactly there: [A,B,C] with Move(0,2)
            // gives [B,C,A]. The notification lists the new index before the old one.
            if (sourceIndex != destinationIndex && sourceIndex >= 0 && sourceIndex < Count && destinationIndex >= 0 && destinationIndex < Count)
            {
                var item = _list[sourceIndex];
                _list.RemoveAt(sourceIndex);
                _list.Insert(destinationIndex, item);
                if (item != null)
                {
                    DoCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, destinationIndex, sourceIndex));
                }
            }
        }

        /// <summary>
        /// At runtime checks if item can be added
        /// </summary>
        public virtual bool CanAdd(ConceptElement item, ref string message)
        {
            // The base rule rejects only null; overrides can add conditions, and message becomes
            // the text of the exception that Add throws.
            if (item == null)
            {
                message = "Cannot add a null object";
            }
            return item != null;
        }

        /// <summary>
        /// At runtime checks if item factory can be added
        /// </summary>
        public virtual bool CanAccept(ConceptFactory item)
        {
            // Every Filter handler receives the same args, starting with Accept set to true. A
            // handler can veto by setting it to false, and whatever value is left after all
            // handlers run is returned, so a later handler can overwrite an earlier one. With no
            // handlers, the factory is accepted.
            if (Filter != null)
            {
                FilterEventArgs<ConceptFactory> args = new FilterEventArgs<ConceptFactory>();
                args.Item = item;
                args.Accept = true;
                Filter(this, args);
                return args.Accept;
            }
            return true;
        }

        /// <summary>
        /// called when item selected for view factory selection.
        /// </summary>
        public event FilterEvent<ConceptFactory> Filter;

        #endregion

        #region methods

        /// <see cref="ConceptObject.OnLoad"/>
        public override void OnLoad()
        {
            // Forwards the load to each direct child through the Indexer, which enumerates the
            // live list; a child that adds or removes siblings at this point would make the
            // enumerator throw.
            foreach (ConceptElement item in Items)
            {
                item.OnLoad();
            }
        }

        /// <see cref="ConceptObject.OnUnload"/>
        public override void OnUnload()
        {
            // Forwards the unload to each direct child in list order, with the same enumeration
            // rule as OnLoad.
            foreach (ConceptElement item in Items)
            {
                item.OnUnload();
            }
        }

        #region factories

        /// <see cref="ConceptObject.RetrieveFactories"/>
        public override void RetrieveFactories(ConceptFactories factories)
        {
            // Base first, then each child, so factories are gathered recursively from the whole
            // subtree.
            base.RetrieveFactories(factories);
            foreach (ConceptElement item in _list)
            {
                item.RetrieveFactories(factories);
            }
        }
        
        /// <summary>
        /// Checks if factory object is valid for the specified base type.
        /// </summary>
        /// <param name="factory">factory to check.</param>
        /// <param name="baseType">Base type of compatible objects.</param>
        /// <returns><see langword="true"/> if objet is of type <paramref name="baseType"/> and the factory accepts this container; <seealso langword="false"/> else.</returns>
        public override bool IsFactoryValid(ConceptFactory factory, Type baseType)
        {
            // Short-circuits: CanAccept, and with it the Filter event, runs only when the base
            // check passes.
            return base.IsFactoryValid(factory, baseType) && CanAccept(factory);
        }

        /// see cref="ConceptObject.RetrieveProvidedFactories"/>
        public override void RetrieveProvidedFactories(ConceptFactories factories, Predicate<ConceptFactory> filter)
        {
            // Collects provided factories from this element and then recursively from every child,
            // passing the same filter down.
            base.RetrieveProvidedFactories(factories, filter);
            foreach (ConceptElement item in _list)
            {
                item.RetrieveProvidedFactories(factories, filter);
            }
        }
        #endregion

        /// <see cref="ConceptObject.SetDefaultValues"/>
        public override void SetDefaultValues()
        {
            // Clear
            base.SetDefaultValues();

            // Set default values
            for (int index = Count - 1; index >= 0; index--)
            {
                // Each child resets its own values, walking from the end of the list; the list
                // itself is not changed.
                _list[index].SetDefaultValues();
            }
        }

        #endregion

        public override void WriteTo(IDataStoreNode node)
        {
            // Writes only this container's own serialized properties for the default subjects;
            // this class does not write the children.
            WritePropertiesOfSubject(node, ConceptUtilsUtils.DefaultSubjects);
        }

        public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
        {
            // With no subject requested, the default-subject write is used instead.
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                WriteTo(node);
                return;
            }
            WritePropertiesOfSubject(node, subjects);
        }

        public void WritePropertiesOfSubject(IDataStoreNode node, IEnumerable<string> subjects)
        {
            // The node is cleared first, so afterwards it holds only the requested subjects'
            // values; null subjects leave it empty. Subjects without serialized properties are
            // skipped, and a property listed under several requested subjects is written once per
            // subject.
            node.Clear();

            if (subjects == null)
            {
                return;
            }
            IEnumerable<BaseConceptPropertyValueInfo> valueInfoCollections;
            foreach (string subject in subjects)
            {
                if (_serializedProperties.TryGetValue(subject, out valueInfoCollections))
                {
                    foreach (BaseConceptPropertyValueInfo valueInfo in valueInfoCollections)
                    {
                        Write(node, valueInfo);
                    }
                }
            }
        }

        public override string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
        {
            // Builds a comparison key rather than a number: the properties are written to an XML
            // store named after the element, and the XML text is returned. recursive goes through
            // the virtual WriteTo, where a request without subjects falls back to the defaults;
            // non-recursive writes the given subjects directly, so null subjects give an empty
            // node.
            XmlDataStore store = new XmlDataStore(Name);
            if (recursive)
            {
                WriteTo(store, subjects);
            }
            else
            {
                WritePropertiesOfSubject(store, subjects);
            }
            return store.Xml;
        }

        protected virtual void Write(IDataStoreNode node, BaseConceptPropertyInfo property)
        {
            // Values are read by reflection from this instance. string[] is tested before
            // IList<string> because arrays also implement that interface.
            if (property.Type == typeof(string[]))
            {
                node.WriteStrings(property.Name, (string[])property.GetValue(this) ?? new string[0]);
            }
            else if (ConceptUtilsUtils.IsA(property.Type, typeof(IList<string>)))
            {
                // A null list writes nothing, whereas a null string[] is written as an empty one.
                var stringList = property.GetValue(this) as IList<string>;
                if (stringList != null)
                {
                    node.WriteStrings(property.Name, stringList.ToArray());
                }
            }
            else
            {
                // Any other property type is turned into one string by ConceptUtilsUtils.ToString,
                // using its declared type.
                node.WriteString(property.Name, ConceptUtilsUtils.ToString(property.Type, property.GetValue(this)));
            }
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // The flag is set before reading, so later ReadFrom calls for other subjects pass the
            // check in ReadPropertiesOfSubject.
            _isDefaultSubjectLoaded = true;
            ReadPropertiesOfSubject(node, messageCollector, ConceptUtilsUtils.DefaultSubjects);
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
        {
            // Without a subject this is a default-subject load, which also sets
            // _isDefaultSubjectLoaded.
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                ReadFrom(node, factories, messageCollector);
                return;
            }
            ReadPropertiesOfSubject(node, messageCollector, subjects);    
        }

        private void ReadPropertiesOfSubject(IDataStoreNode node, IMessageCollector messageCollector, IEnumerable<string> subjects)
        {
            // Refuses to read when the type has an empty-string subject that has not been loaded
            // yet and is not part of this request. The message names only the first requested
            // subject, and nothing is read. Example: a fresh container read with subjects
            // ["Layout"] before any default ReadFrom reports and returns unchanged. Setting
            // IsDefaultSubjectNeeded to false disables this check.
            if (IsDefaultSubjectNeeded && !_isDefaultSubjectLoaded && AllSubjects.Contains("") && !subjects.Contains(""))
            {
                if (messageCollector != null)
                {
                    messageCollector.Add(Intl.Format("Concept.Model.ConceptContainer.DefaultSubjectNotLoaded", "The default subject must be loaded to load subject '{0}' in '{1}'", subjects.FirstOrDefault(), DisplayName));
                }
                return;
            }

            // Subjects with no serialized properties are skipped; within each subject, properties
            // are read in SerializedIndex order.
            foreach (string subject in subjects)
            {
                IEnumerable<BaseConceptPropertyValueInfo> valueInfoCollections;
                if (_serializedProperties.TryGetValue(subject, out valueInfoCollections))
                {
                    foreach (BaseConceptPropertyValueInfo valueInfo in valueInfoCollections)
                    {
                        Read(node, messageCollector, valueInfo);
                    }
                }
            }
        }

        protected virtual void Read(IDataStoreNode node, IMessageCollector messageCollector, BaseConceptPropertyInfo property)
        {
            // string[] is tested first because arrays also implement IList<string>. List
            // properties receive a new List<string>, so their type must accept one.
            if (property.Type == typeof(string[]))
            {
                property.SetValue(this, node.ReadStrings(property.Name, messageCollector));
            }
            else if (ConceptUtilsUtils.IsA(property.Type, typeof(IList<string>)))
            {
                property.SetValue(this, node.ReadStrings(property.Name, messageCollector).ToList());
            }
            else
            {
                // Passing null as the default makes a null result mean the property is missing
                // from the node.
                string value = node.ReadString(property.Name, null, null);
                if (value != null)
                {
                    object obj = ConceptUtilsUtils.FromString(property.Type, value, messageCollector, property.DefaultValue);
                    // A null conversion result is assigned only to types that can hold null; for a
                    // non-nullable value type such as int, the current value is kept.
                    if (obj != null || ConceptUtilsUtils.IsNullableType(property.Type) || !property.Type.IsValueType)
                    {
                        property.SetValue(this, obj);
                    }
                }
                else
                {
                    // A missing value is reported when a collector is given, and the property is
                    // reset to its default in either case.
                    if (messageCollector != null)
                    {
                        ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, node, property.Name, property.DefaultValue);
                    }
                    property.SetDefaultValue(this);
                }
            }
        }

        /// <summary>
        /// Wraps a plain PropertyInfo in a new ConceptPropertyValueInfo on each call, so properties
        /// outside the cached lists, such as ones declared in Concept.Model.dll, can still be
        /// written; the Read overload below does the same for reading.
        /// </summary>
        protected void Write(IDataStoreNode node, PropertyInfo property)
        {
            Write(node, new ConceptPropertyValueInfo(property));
        }

        protected void Read(IDataStoreNode node, IMessageCollector messageCollector, PropertyInfo property)
        {
            Read(node, messageCollector, new ConceptPropertyValueInfo(property));
        }

        #endregion
        /// <summary>
        /// Assigned in the constructor to the shared per-type list from GetPropertyInfos;
        /// AutoCreateProperties iterates it.
        /// </summary>
        public List<BaseConceptPropertyInfo> PropertyInfos { get; set; }

        /// <summary>
        /// Resolved once per instance: the per-type dictionary is tried first; otherwise the type's
        /// attribute is read and the result stored for the type. A null attribute result counts as
        /// false, and false is what gets stored.
        /// </summary>
        protected virtual bool IsAutoCreateByDefault
        {
            get 
            {
                if (!_isAutoCreateByDefault.HasValue)
                {
                    bool value;
                    if (_isAutoCreateByDefaults.TryGetValue(GetType(), out value))
                    {
                        _isAutoCreateByDefault = value;
                    }
                    else
                    {
                        _isAutoCreateByDefault = ConceptModelUtils.GetAttributeIsAutoCreateByDefault(GetType());
                        _isAutoCreateByDefaults.Add(GetType(), _isAutoCreateByDefault == true);
                    }
                }
                return _isAutoCreateByDefault == true;
            }
        }

        protected virtual void AutoCreateProperties()
        {
            // Walks PropertyInfos by index; AutoCreateProperty decides for each entry.
            for (int index = 0; index < PropertyInfos.Count; index++)
            {
                AutoCreateProperty(PropertyInfos[index]);
            }
        }

        protected virtual void AutoCreateProperty(BaseConceptPropertyInfo propertyInfo)
        {
            ConceptPropertyObjectInfo objectInfo = propertyInfo as ConceptPropertyObjectInfo;
            // Creates a value when the property is an object property that is either marked
            // auto-created, or unmarked while the type's default is on; IsAutoCreated false always
            // prevents creation. Activator.CreateInstance requires a public parameterless
            // constructor on the property type.
            if (objectInfo != null && ((objectInfo.IsAutoCreated == null && IsAutoCreateByDefault) || objectInfo.IsAutoCreated == true) && objectInfo.Type.IsSubclassOf(typeof(ConceptElement)))
            {
                ConceptElement newProperty = Activator.CreateInstance(objectInfo.Type) as ConceptElement;
                // The new element is named and attached to this container before it is assigned to
                // the property.
                AutoInitializeProperty(newProperty, objectInfo, "");
                propertyInfo.SetValue(this, newProperty);
            }
        }

        protected virtual void AutoInitializeProperty(ConceptElement newProperty, ConceptPropertyObjectInfo objectInfo, string prefix="")
        {
            // The name is made unique among the current children, starting from prefix plus the
            // property name; passing newProperty excludes it from the check. Example: property
            // Settings with an existing child Settings gives Settings_1.
            newProperty.Name = this.GenerateUniqueName(newProperty, prefix+objectInfo.Name);
            IntlText displayName = ConceptModelUtils.GetAttributeName(objectInfo.Info, newProperty.Name);
            // The attribute's display name is applied only when it brings an item code or a text
            // that differs from the generated name.
            if (displayName.ItemCode != null || displayName.DefaultText != newProperty.Name)
            {
                newProperty.DisplayName = displayName;
            }

            newProperty.Container = this;
        }

        #region nested classes

        /// <summary>
        /// Provides access to item i contained in container by syntax item[i];
        /// </summary>
        public class Indexer : IEnumerable
        {
            /// <summary>
            /// The container whose live list is read; the Indexer keeps no copy of the items.
            /// </summary>
            private ConceptContainer _owner;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="owner">owner container.</param>
            public Indexer(ConceptContainer owner)
            {
                _owner = owner;
            }

            #region indexers

            /// <summary>
            /// Returns the index item.
            /// </summary>
            /// <param name="index">Index of item item to retrieve.</param>
            /// <returns>The index item.</returns>
            public ConceptElement this[int index]
            {
                // Reads the owner's current list, so an invalid index throws List's
                // ArgumentOutOfRangeException.
                get { return _owner._list[index]; }
            }

            #endregion

            IEnumerator IEnumerable.GetEnumerator()
            {
                // Enumerates the owner's live list, with the same rule as the container's own
                // enumerators.
                return _owner._list.GetEnumerator();
            }
        }

        #endregion

        #region Class ConceptContainer - Subjects

        public override IEnumerable<string> Subjects
        {
            get
            {
                // Base subjects first, then the subjects added from serialized properties; the
                // second part is empty until InitializeSubject has built it.
                foreach (var subject in base.Subjects)
                {
                    yield return subject;
                }
                if (_propertiesSubjects != null)
                {
                    foreach (var subject in _propertiesSubjects)
                    {
                        yield return subject;
                    }
                }
            }
        }

        protected override void InitializeSubject(bool notify)
        {
            // The base is initialized without notifying, so this override makes at most one
            // NotifySubject call, with the full AllSubjects set. The body below runs only once per
            // instance.
            base.InitializeSubject(false);
            if (!_isSubjectInitilized)
            {
                _isSubjectInitilized = true;
                if (_propertiesSubjects == null)
                {
                    _propertiesSubjects = new List<string>();
                    // Property subjects are added only when the element has a default subject, and
                    // only those not already among the base subjects, so no subject is listed
                    // twice.
                    if (HasDefaultSubject)
                    {
                        foreach (string subject in _serializedProperties.Keys)
                        {
                            if (!ConceptModelUtils.HasSubject(base.Subjects, subject))
                            {
                                _propertiesSubjects.Add(subject);
                            }
                        }
                    }
                }
                if (notify)
                {
                    NotifySubject(this, AllSubjects, true);
                }
            }
        }

        /// <summary>
        /// Turned on by the constructor; when false, ReadPropertiesOfSubject skips its
        /// default-subject check.
        /// </summary>
        public bool IsDefaultSubjectNeeded { get; set; }

        #endregion

        #region Class ConceptNamedList - IDispose

        /// <summary>
        /// Set on the first managed disposal, so repeated Dispose calls do nothing.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Subjects contributed by serialized properties; null until InitializeSubject runs.
        /// </summary>
        private List<string> _propertiesSubjects = null;
        /// <summary>
        /// True after a default-subject ReadFrom, reset to false by Clear; derived classes can read
        /// it.
        /// </summary>
        protected bool _isDefaultSubjectLoaded = false;
        /// <summary>
        /// Lets the body of InitializeSubject run only once.
        /// </summary>
        private bool _isSubjectInitilized;

        /// <summary>
        /// _IsDisposing is set first, so path changes and CollectionChanged are no longer raised
        /// during the rest of disposal. The language registration is then removed before base
        /// disposal runs. Calls with disposeManagedResources false do nothing here.
        /// </summary>
        public override void Dispose(bool disposeManagedResources)
        {
            if (!_isDisposed && disposeManagedResources)
            {
                _IsDisposing = true;
                DisconnectIntlText();
                _isDisposed = true;
                base.Dispose(disposeManagedResources);
            }
        }

        #endregion

        #region Enumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Both enumerators return the live list's enumerator, so changing the children while
            // enumerating throws InvalidOperationException.
            return _list.GetEnumerator();
        }

        IEnumerator<ConceptElement> IEnumerable<ConceptElement>.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Listeners are skipped while disposing, but DoChange is called in every case.
        /// </summary>
        protected virtual void DoCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null && !_IsDisposing)
            {
                CollectionChanged(this, args);
            }
            DoChange(this);
        }

        /// <summary>
        /// Lets other types in the assembly raise this container's collection notification.
        /// </summary>
        internal void RiseDoCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            DoCollectionChanged(args);
        }

        #endregion

        #region IList Members

        int IList.Add(object value)
        {
            // Values that are not a ConceptElement are ignored and -1 is returned; otherwise the
            // item's index after Add is returned.
            ConceptElement item = value as ConceptElement;
            if (item != null)
            {
                Add(item);
                return IndexOf(item);
            }
            return -1;
        }

        void IList.Clear()
        {
            // Maps to Clear, which resets values rather than removing items here.
            Clear();
        }

        bool IList.Contains(object value)
        {
            ConceptElement item = value as ConceptElement;
            return item != null && Contains(item);
        }

        int IList.IndexOf(object value)
        {
            ConceptElement item = value as ConceptElement;
            if (item != null)
            {
                return IndexOf(item);
            }
            return -1;
        }

        void IList.Insert(int index, object value)
        {
            ConceptElement item = value as ConceptElement;
            if (item != null)
            {
                // An item already in the list is moved to index instead of being added a second
                // time.
                int oldIndex = IndexOf(item);
                if (oldIndex != -1)
                {
                    Move(oldIndex, index);
                }
                else
                {
                    Insert(index, item);
                }
            }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Remove(object value)
        {
            ConceptElement item = value as ConceptElement;
            if (item != null)
            {
                Remove(item);
            }
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        object IList.this[int index]
        {
            get
            {
                return Items[index];
            }
            set
            {
                // Replacing an item by index is not supported; use Remove and Insert instead.
                throw new NotSupportedException("Cannot redefine an item in a ConceptList");
            }
        }
        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the current children into array starting at index, with the checks and exceptions
        /// of List's ICollection.CopyTo.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_list).CopyTo(array, index);
        }

        int ICollection.Count
        {
            get { return Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the Indexer, one per container, so locking on it locks per container.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return Items; }
        }

        #endregion
    }
}
