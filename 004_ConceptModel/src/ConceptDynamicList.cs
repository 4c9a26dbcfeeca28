/*
 * Keeps a list of elements whose concrete types are chosen at runtime by factories. On write, each
 * item records the Id of the factory that built it. On read, that Id is looked up in
 * ConceptFactories to rebuild the item before the base ConceptList loads its data. The generic
 * subclass narrows the list to T and exposes IList<T>, ICollection<T> and IQueryable<T> by casting
 * each call through to the base ConceptElement operations. It reaches typed items through a small
 * Indexer wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    public abstract class ConceptDynamicList : ConceptList
    {
        protected ConceptDynamicList()
        {
        }

        protected override void WriteSpecificData(IDataStoreNode node, ConceptElement item)
        {
            // The factory Id is stored under EntryFactory, and CreateObject reads it back under
            // the same key, so both must use the same entry for a round trip.
            node.WriteString(EntryFactory, item.Factory.Id);
        }

        protected override ConceptElement CreateObject(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, int index)
        {
            // A missing entry yields an empty Id, which fails the factory lookup and leads to the
            // null path below.
            string factoryId = node.ReadString(EntryFactory, "", messageCollector);
            ConceptElement element = factories.CreateObject(factoryId);
            // The null element is still returned, and ConceptList.ReadElement then skips adding
            // it. The message names the factory Id, the item index and this list.
            if (element == null && messageCollector != null)
            {
                messageCollector.Add(
                    Intl.Format("Concept.Model.ConceptDynamicList.FactoryNodeNotFound",
                    "Could not find '{0}' factory for object [{1}] in '{2}' ConceptDynamicList",
                    factoryId,
                    index,
                    Name)
               );
            }
            return element;
        }

        public ConceptElement CreateElement(ConceptFactory factory)
        {
            if (factory != null)
            {
                // A null factory returns null without creating anything. Otherwise the new element
                // is named after the factory's display name, made unique within this list by
                // GenerateUniqueName.
                ConceptElement element = factory.CreateObject();
                element.Name = GenerateUniqueName(element, factory.DisplayName.ToString());
                return element;
            }
            return null;
        }

        /// <summary>
        /// For concept lists that accept all elements, returns null (use IsValidResult of CanAdd to check validity of addition)
        /// </summary>
        public override Type ItemType
        {
            get { return null; }
        }

        public bool AutoSelectIfUniqueFactory { get; set; }
    }

    /// <summary>
    /// Allows being populated with elements using their Provider in their Factory
    /// </summary>
    [ConceptVisible(true)]
    public class ConceptDynamicList<T> : ConceptDynamicList, System.Collections.Generic.IList<T>, System.Collections.Generic.ICollection<T>, System.Collections.Generic.IEnumerable<T>, System.Collections.IEnumerable, System.Linq.IOrderedQueryable<T>, System.Linq.IQueryable<T>, System.Linq.IQueryable, System.Linq.IOrderedQueryable where T : class
    {
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConceptDynamicList()
        {
            // Created once per list, and the Items property hands out this same instance every
            // time.
            _indexer = new Indexer<T>(this);
        }
        #endregion


        #region Inner Class
        /// <summary>
        /// Gives read-only typed access by index. Each lookup goes through GetBaseItem, so an
        /// element that is not a U comes back as null rather than throwing. Enumeration is
        /// forwarded to the owner's non-generic enumerator.
        /// </summary>
        public class Indexer<U> : System.Collections.IEnumerable  where U : class
        {
            #region Constructors
            public Indexer(ConceptDynamicList<U> owner)
            {
                _owner = owner;
            }
            #endregion
                        
            #region Access to certain item
            public U this[int index]
            {
                get
                {
                    return _owner.GetBaseItem(index);
                }
            }

            #endregion

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((System.Collections.IEnumerable)_owner).GetEnumerator();
            }

            private ConceptDynamicList<U> _owner;
        }
        #endregion
      

        #region Custom Properties

        /// <summary>
        /// Gets the enumerable of items of class T
        /// </summary>
        public ConceptDynamicList<T>.Indexer<T> Items
        { 
            get
            { 
                return _indexer; 
            }
        }

        /// <summary>
        /// The base rules must pass first, and then the item must be a T. Only the type check
        /// writes its own message. When the base rejects the item, message holds whatever the base
        /// set.
        /// </summary>
        public override bool CanAdd(ConceptElement item, ref string message)
        {
            if (base.CanAdd(item, ref message))
            {
                if (item is T)
                {
                    return true;
                }
                else
                {
                    message = Intl.Format("Concept.Model.TypeMismatch","Cannot add element of type {0} in {1}", item.GetType().Name, DisplayName);
                }

            }

            return false;
        }

        /// <summary>
        /// Overrides the null from the non-generic class, so ConceptList.CanAccept tests factory
        /// types against T.
        /// </summary>
        public override Type ItemType
        {
            get { return typeof(T); }
        }

        public bool AcceptOnlyProvided { get; set; }

        public override bool CanAccept(ConceptFactory factory)
        {
            // With AcceptOnlyProvided set, any factory that is not a ConceptProvidedFactory is
            // rejected before the base type check runs.
            if (AcceptOnlyProvided && !(factory is ConceptProvidedFactory))
            {
                return false;
            }
            return base.CanAccept(factory);
        }
        #endregion

        #region Access To Items

        private T GetBaseItem(int index)
        {
            // The "as" cast yields null instead of throwing when the stored element is not a T.
            return base.Items[index] as T;
        }

        /// <summary>
        /// Gets the index of the given element
        /// Not O(1)
        /// </summary>
        public int IndexOf(T item)
        {
            // A T that is not a ConceptElement reaches the base as null. The same holds for
            // Insert, Add, Contains and Remove.
            return base.IndexOf(item as ConceptElement);
        }

        /// <summary>
        /// Insert Item
        /// </summary>
        public void Insert(int index, T item)
        {
            base.Insert(index, item as ConceptElement);
        }

        /// <summary>
        /// Gets or Sets an object
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Items is the Indexer here, so a stored element that is not a T is returned as
                // null.
                return Items[index];
            }
            set
            {
                // The old element is removed and the new value is inserted at the same index, so a
                // successful set leaves Count unchanged.
                RemoveAt(index);
                base.Insert(index, value as ConceptElement);
            }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Add an item in the container.
        /// </summary>
        /// <param name="item">Item to add to container</param>
        public void Add(T item)
        {
            base.Add(item as ConceptElement);
        }

        /// <summary>
        /// Does the container contain the element
        /// </summary>
        public bool Contains(T item)
        {
            return base.Contains(item as ConceptElement);
        }


        #endregion

        #region System.Collections.Generic.ICollection
        /// <summary>
        ///  Copies to an array
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies Count items starting at arrayIndex. The array needs at least arrayIndex +
            // Count slots, or the indexer throws IndexOutOfRangeException part way through.
            for (int i = 0; i < Count; ++i)
            {
                array[arrayIndex + i] = Items[i];
            }
        }

        /// <summary>
        /// IsReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Deletes an item
        /// </summary>
        public bool Remove(T item)
        {
            return base.Remove(item as ConceptElement);
        }

        #endregion

        #region System.Collections.Generic.ICollection

        /// <summary>
        /// Gets the enumerator (for C# 2.0)
        /// </summary>
        /// <returns>enumerator</returns>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            // The foreach casts each element yielded by the Indexer's enumeration to T.
            foreach (T item in Items)
            {
                yield return item;
            }
        }

        #endregion

        #region IOrderedQueryable
        /// <summary>
        /// Gets the expression of the items
        /// </summary>
        public System.Linq.Expressions.Expression Expression
        {
            get 
            {
                // Expression, ElementType and Provider each wrap the current items in a new LINQ
                // to Objects queryable. OfType<T> drops any element that is not a T.
                return Items.OfType<T>().AsQueryable<T>().Expression;
            }
        }
        /// <summary>
        /// Gets the type of the items
        /// </summary>
        public Type ElementType
        {
            get { return Items.OfType<T>().AsQueryable<T>().ElementType; }
        }

        System.Linq.IQueryProvider System.Linq.IQueryable.Provider
        {
            get 
            {
                return Items.OfType<T>().AsQueryable<T>().Provider;
            }
        }

        #endregion
       
        #region Private Members
        /// <summary>
        /// The only field, set once in the constructor.
        /// </summary>
        private ConceptDynamicList<T>.Indexer<T> _indexer;
        #endregion
    }

}
