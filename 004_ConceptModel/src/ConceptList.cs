/*
 * Base class for named child lists. It writes its items under numbered "Item" nodes after a count,
 * and rebuilds them on read through the subclass's CreateObject. Two dictionaries, name to element
 * and element to name, give case-insensitive lookup. InternalAdd, InternalRemove and a
 * PropertyChanged handler keep them in step, re-keying an element when its Name changes. Reads and
 * writes run either in full or by subject. A subject write stores only items carrying one of the
 * requested subjects. A subject read updates items already found by name instead of creating new
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace Concept.Model
{
    /// <summary>
    /// System.Collections.IEnumerable is a list of ConceptElement <seealso cref="Concept.Model.ConceptElement"/>
    /// </summary>
    public abstract class ConceptList : ConceptContainer
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ConceptList()
        {
            // Keys are lower-cased names, so "Motor" and "MOTOR" share one entry.
            _itemsDictionary = new Dictionary<string, ConceptElement>();
            // Holds each element's current key, so after a rename the old key can still be found
            // and removed.
            _itemsDictionaryReverse = new Dictionary<ConceptElement, string>();
        }
        #endregion

        #region Serialization

        public const string EntryItem = "Item";

        /// <summary>
        /// Write the data to the given node
        /// </summary>
        /// <param name="node">node to write data to</param>
        public override void WriteTo(IDataStoreNode node)
        {
            WriteTo(node, false, null);
        }

        public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
        {
            // Without any subject, the call falls back to the full write.
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                WriteTo(node);
            }
            else
            {
                WriteTo(node, true, subjects);
            }
        }

        protected virtual void WriteTo(IDataStoreNode node, bool useSubject, IEnumerable<string> subjects = null)
        {
            int i = 0;
            // The node is cleared first so that items from an earlier, larger write do not linger.
            node.Clear();
            if (useSubject)
            {
                base.WriteTo(node,subjects);
            }
            else
            {
                base.WriteTo(node);
            }
            // The count covers every item not flagged NotSerialized, before any subject filtering.
            // For example, 5 items with one flagged give Count 4, even if subjects later skip some
            // of them.
            foreach (ConceptElement element in this)
            {
                if (!ConceptModelUtils.HasFlagSet(element.Options, ConceptOptions.NotSerialized))
                {
                    ++i;
                }
            }
            // ReadFrom uses this value as the loop bound for the Item nodes.
            node.WriteInt(EntryCount, i);
            i = 0;
            
            foreach (ConceptElement element in this)
            {
                if (!ConceptModelUtils.HasFlagSet(element.Options, ConceptOptions.NotSerialized))
                {
                    // An item with no matching subject gets no node, yet i still advances at the
                    // end of the loop. This leaves a gap in the numbering that ReadFrom steps
                    // over.
                    if (ConceptModelUtils.HasDefaultSubject(subjects) || ConceptModelUtils.HasOneOfSubjects(element, subjects))
                    {
                        // Node names use the invariant culture, such as Item0 and Item1. The index
                        // counts serialized items only.
                        IDataStoreNode elementNode = node.GetNode(EntryItem + i.ToString(System.Globalization.CultureInfo.InvariantCulture), true);
                        WriteSpecificData(elementNode, element);
                        elementNode.WriteString("Name", element.Name);
                        if (useSubject)
                        {
                            element.WriteTo(elementNode.GetNode(EntryData, true), subjects);
                        }
                        else
                        {
                            //we don't want to serialize empty containers if there is a subject declared,
                            //because when retrieved it will be replaced even by empty container be it valueless containers are only read/written if they have a subject
                            if (!IsSubjectEnabled || element.HasDefaultSubject)
                                element.WriteTo(elementNode.GetNode(EntryData, true));
                        }
                        
                    }
                    ++i;
                }
            }
        }

        protected virtual void WriteSpecificData(IDataStoreNode node, ConceptElement item)
        {
        }

        /// <summary>
        /// Creates the element described by the given node
        /// </summary>
        protected abstract ConceptElement CreateObject(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, int index);

        /// <summary>
        /// Reads the object from the given node
        /// </summary>
        /// <param name="node">Node to read info from</param>
        /// <param name="factories">factories to create new object in list</param>
        /// <param name="messageCollector">diagnostics even logger</param>

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // A full read empties the list first. A subject read does not, because it updates
            // elements already present.
            Clear();
            ReadFrom(node,factories,messageCollector,false);
        }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector,IEnumerable<string> subjects)
        {
            if (!ConceptModelUtils.HasSubject(subjects))
            {
                ReadFrom(node, factories, messageCollector);
            }
            else
            {
                ReadFrom(node, factories, messageCollector, true, subjects);
            }
            
        }

        protected virtual void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector,bool useSubject, IEnumerable<string> subjects = null)
        {
            if (useSubject)
            {
                base.ReadFrom(node, factories, messageCollector,subjects);
            }
            else
            {
                base.ReadFrom(node, factories, messageCollector);
            }


            // A missing count reads as zero, so nothing is loaded.
            int count = node.ReadInt(EntryCount, 0, messageCollector);
            for (int i = 0; i < count; ++i)
            {
                IDataStoreNode objectNode = node.GetNode(EntryItem + i.ToString(System.Globalization.CultureInfo.InvariantCulture), false);
                if (objectNode == null)
                {
                    // A missing node is reported only when the default subject is included. In
                    // other subject reads, gaps left by skipped items are expected.
                    if (ConceptModelUtils.HasDefaultSubject(subjects) && messageCollector != null)
                    {
                        messageCollector.Add(
                            Intl.Format("Concept.Model.ConceptList.ObjectNodeNotFound",
                            "Could not find object {0}", i));
                    }
                    continue;
                }

                ReadElement(factories, messageCollector, useSubject, subjects, i, objectNode);
            }
        }

        private ConceptElement ReadElement(ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, IEnumerable<string> subjects, int index, IDataStoreNode objectNode)
        {
            ConceptElement element = null;
            string name = objectNode.ReadString("Name", "", messageCollector);
            // Only a full read creates elements. Other subject reads look up an existing element
            // by its saved name.
            if (ConceptModelUtils.HasDefaultSubject(subjects)) //full read is the default
            {
                try
                {
                    element = CreateObject(objectNode, factories, messageCollector, index);
                    if (element != null)
                    {
                        // An empty saved name is replaced by a unique name derived from the
                        // element's own name.
                        element.Name = string.IsNullOrEmpty(name) ? GenerateUniqueName(element, element.Name) : name;
                        // The element is added before its data is read. If that read fails, the
                        // catch below removes it again.
                        Add(element);
                    }
                }
                catch (Exception ex)
                {
                    // Errors from creating or adding are collected rather than thrown. The element
                    // becomes null, so the data read is skipped.
                    if (messageCollector != null)
                        messageCollector.Add(Intl.Format("Concept.Model.ConceptList.AddFailed",
                            "Could not add the object in the list {0}, error message : {1}", DisplayName, ex.Message));

                    element = null;
                }
            }
            else
            {
                element = Find(name);
                if (element == null && messageCollector != null)
                {
                    messageCollector.Add(Intl.Format("Concept.Model.ConceptList.CreateObjectFailed",
                        "Could not find object {0} for the load of the subjects", name));
                }
            }

            if (element != null)
            {
                try
                {
                    // Data lives under EntryData. When it is missing, the element keeps the state
                    // it was created with and the gap is reported.
                    IDataStoreNode dataNode = objectNode.GetNode(EntryData, false);
                    if (dataNode != null)
                    {
                        if (useSubject)
                        {
                            element.ReadFrom(dataNode, factories, messageCollector, subjects);
                        }
                        else
                        {
                            element.ReadFrom(dataNode, factories, messageCollector);
                        }
                    }
                    else if (messageCollector != null)
                    {
                        messageCollector.Add(
                            Intl.Format("Concept.Model.ConceptList.DataNotFound",
                            "Could not find data for object {0}",
                            index)
                       );
                    }

                }
                catch (Exception ex)
                {
                    if (messageCollector != null)
                    {
                        messageCollector.Add(
                            Intl.Format("Concept.Model.ConceptList.ReadGeneralError",
                            "Could not read data for object named {0} with message {1}",
                            element.Name, ex.Message));
                    }

                    //reading failed for subject, to remove the element
                    Remove(element);
                }
            }

            // ReadFrom ignores this result.
            return element;
        }
        #endregion

        public abstract Type ItemType { get; }

        public override bool CanAccept(ConceptFactory factory)
        {
            // The factory's type must be an ItemType according to IsA, and the base rules must
            // also pass.
            return ConceptUtilsUtils.IsA(factory.Type, ItemType) && base.CanAccept(factory);
        }

        public override void Clear()
        {
            base.Clear();
            // Always takes the front item, clearing it before removing it, until Count reaches
            // zero.
            while(Count > 0)
            {
                ConceptElement element = Items[0];
                if (element != null)
                {
                    element.Clear();
                    Remove(element);
                }
            }
        }

        public override void Dispose(bool disposeManagedResources)
        {
            if(!_isDisposed && disposeManagedResources)
            {
                // Set before the children are disposed.
                _IsDisposing = true;

                // Children are disposed last to first. The _isDisposed guard turns repeated calls
                // into no-ops, and nothing happens here when disposeManagedResources is false.
                for(int i = Count-1; i >= 0; --i)
                {
                    ConceptElement element = Items[i];
                    if(element != null)
                    {
                        element.Dispose(disposeManagedResources);
                    }
                }

                _isDisposed = true;

                base.Dispose(disposeManagedResources);
            }
        }

        public override string GetHashCode(bool recursive, IEnumerable<string> subjects = null)
        {
            // With recursive set, each item's name is appended. For example, items A and B add
            // "<A/><B/>".
            string result = base.GetHashCode(recursive,subjects);
            if (recursive)
            {
                foreach (ConceptElement itemElement in Items)
                {
                    result += string.Format("<{0}/>", itemElement.Name);
                }
            }

            return result;
        }

        #region Collection And IDictionary

        /// <summary>
        /// FindByName
        /// </summary>
        protected override ConceptElement FindByName(string name)
        {
            // The name "." returns this list and PathParent returns the Container. Any other name
            // is looked up lower-cased, giving null when absent.
            if(Concept.Utils.StringUtils.SameText(name, "."))
            {
                return this;
            }
            else if(StringUtils.SameText(name, PathParent))
            {
                return Container;
            }

            ConceptElement item;
            _itemsDictionary.TryGetValue(name.ToLower(), out item);

            return item;
        }

        /// <summary>
        /// Adds Item to list of children
        /// </summary>
        /// <param name="item">element to add</param>
        protected internal override void InternalAdd(ConceptElement item)
        {
            base.InternalAdd(item);
            // Dictionary.Add throws ArgumentException when the lower-cased name is already
            // present, and by then base.InternalAdd has already run.
            _itemsDictionary.Add(item.Name.ToLower(), item);
            _itemsDictionaryReverse.Add(item, item.Name.ToLower());

            // The subscription lets renames re-key both dictionaries.
            item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
        }

        /// <summary>
        /// Remove Item from list of children
        /// </summary>
        /// <param name="item">element to remove</param>
        protected internal override void InternalRemove(ConceptElement item)
        {
            // The entry is removed under the element's current name. Unsubscribing with a new
            // delegate works because delegates compare by target and method.
            _itemsDictionary.Remove(item.Name.ToLower());
            _itemsDictionaryReverse.Remove(item);
            base.InternalRemove(item);

            item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);

        }

        #endregion

        /// <summary>
        /// A name counts as unique if no entry exists, or if the entry is this same element. For
        /// example, "Foo" checking "FOO" returns true.
        /// </summary>
        public override bool IsNameUnique(ConceptElement element, string name)
        {
            ConceptElement result;

            if(_itemsDictionary.TryGetValue(name.ToLower(), out result))
            {
                return result == element;
            }

            return true;
        }


        #region Event handlers

        private void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Name changes matter. The old key comes from the reverse map and the entry moves
            // to the new key. The indexer assignment overwrites any other element stored under
            // that key.
            if(e.PropertyName == "Name")
            {
                ConceptElement element = sender as ConceptElement;

                string oldKey = _itemsDictionaryReverse[element];
                _itemsDictionaryReverse[element] = element.Name.ToLower();

                _itemsDictionary.Remove(oldKey);
                _itemsDictionary[element.Name.ToLower()] = element;

            }
        }

        #endregion
        #region Private Members

        /// <summary>
        /// Guards Dispose so children are disposed only once.
        /// </summary>
        private bool _isDisposed;

        private Dictionary<string, ConceptElement> _itemsDictionary;

        private Dictionary<ConceptElement, string> _itemsDictionaryReverse;

        #endregion
    }

}
