/*
 * Exposes a ConceptList as a typed IList<T> and as a queryable source, and builds new elements
 * from a single element factory. The abstract ConceptStaticList declares the creation members.
 * ConceptStaticList<T> routes typed calls to the base ConceptList members by casting to
 * ConceptElement. Its nested Indexer reads base items cast to T.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;

namespace Concept.Model
{
  #region ConceptStaticList<T>
  public abstract class ConceptStaticList : ConceptList
  {
    public abstract ConceptElement AddNewElement();

    public abstract  ConceptElement AddNewElement(string name);
    
    public virtual ConceptFactory ElementFactory { get; set; }
  }


  [ConceptVisible(true)]
  public class ConceptStaticList<T> : ConceptStaticList, IList<T>, IOrderedQueryable<T>
    where T : class
  {
    #region Constructor and Destructor
 
    public ConceptStaticList()
    {
      // The indexer is created here, so Items is never null.
      _indexer = new Indexer<T>( this );
    }
    #endregion

    #region ConceptList<T> items
    public ConceptStaticList<T>.Indexer<T> Items
    {
      get
      {
        return _indexer;
      }
    }

    private T GetBaseItem( int index )
    {
      // The "as" cast gives null for a stored item that is not a T, rather than throwing.
      return base.Items[index] as T;
    }
    #endregion

    #region Overriden Methods
    protected override ConceptElement CreateObject( Concept.Utils.IDataStoreNode node, ConceptFactories factories, Concept.Utils.IMessageCollector messageCollector, int index )
    {
      // Node and index are ignored; each element read from data is created by ElementFactory.
      return  ElementFactory.CreateObject();
    }

    public override ConceptElement AddNewElement()
    {
      // The factory's display name is the base name, which AddNewElement(string) then makes
      // unique.
      return AddNewElement( ElementFactory.DisplayName.ToString() );
    }


    public override ConceptElement AddNewElement( string name )
    {
      return  AddNew( ElementFactory, GenerateUniqueName( this, name ) );
    }

    public override ConceptFactory ElementFactory
    {
      get
      {
        // When no factory is set, a new one for typeof(T) is built on every read and not stored.
        if( _factory == null )
          return new ConceptFactory( typeof(T) );
        return _factory;
      }
      set
      {
        _factory = value;
      }
    }

    public override Type ItemType
    {
      get
      {
        // ItemType follows the factory, so assigning a factory for a subtype changes it.
        return ElementFactory.Type;
      }
    }
    #endregion

    #region IList<T> Members
    public int IndexOf( T item )
    {
      return base.IndexOf(  item as ConceptElement  );
    }

    public void Insert( int index, T item )
    {
      base.Insert(  index, item as ConceptElement  );
    }

    public T this[int index]
    {
      get
      {
        return Items[index];
      }
      set
      {
        // Replacement is a removal followed by an insert at the same index.
        RemoveAt( index );
        base.Insert( index, value as ConceptElement );
      }
    }
    #endregion

    #region ICollection<T> Members
    public  void Add( T item )
    {
      // The cast selects the ConceptElement overload; a T that is not a ConceptElement is passed
      // as null.
      Add( item as ConceptElement );
    }

    public bool Contains( T item )
    {
      return base.Contains( item as ConceptElement );
    }

    /// <summary>
    /// Elements are copied from index 0 onward, into array positions that start at arrayIndex.
    /// </summary>
    public void CopyTo( T[] array, int arrayIndex )
    {
      // There is no bounds check: the array must hold Count items starting at arrayIndex.
      for( int i = 0; i < Count; i++ )
        array[i + arrayIndex] = Items[i];
    }

    public bool IsReadOnly
    {
      get
      {
        return false;
      }
    }

    public bool Remove( T item )
    {
      return base.Remove( item as ConceptElement );
    }
    #endregion

    #region IEnumerable<T> Members
    public IEnumerator<T> GetEnumerator()
    {
      // Enumerates through the Indexer, which hands over to the owner's non-generic enumerator,
      // and casts each item to T.
      foreach( T item in Items )
        yield return item;
    }

    #endregion

    #region IQueryable Members
    public Expression Expression
    {
      get
      {
        // Each IQueryable member builds a fresh in-memory queryable over the items that are T;
        // OfType drops any others.
        return Items.OfType<T>().AsQueryable().Expression;
      }
    }

    public Type ElementType
    {
      get
      {
        return Items.OfType<T>().AsQueryable().ElementType;
      }
    }

    System.Linq.IQueryProvider IQueryable.Provider
    {
      get
      {
        return Items.OfType<T>().AsQueryable().Provider;
      }
    }
    #endregion
        private Indexer<T>    _indexer = null;
        private ConceptFactory _factory;

        /// <summary>
        /// Typed, read-only index access over the owner's base items.
        /// </summary>
        public class Indexer<U> : IEnumerable where U : class
        {
            public Indexer(ConceptStaticList<U> owner)
            {
                _owner = owner;
            }

            public U this[int index]
            {
                get { return _owner.GetBaseItem(index); }
            }

            private ConceptStaticList<U> _owner;

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable)_owner).GetEnumerator();
            }
        }
    }
  #endregion
}
