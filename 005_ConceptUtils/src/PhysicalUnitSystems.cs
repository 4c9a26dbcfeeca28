/*
 * Keeps a process-wide list of physical unit systems, an optional lookup by id and a current
 * selection. CollectionChanged is raised after each addition and SelectedChanged on each
 * assignment of Selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Concept.Utils
{
  public static class PhysicalUnitSystems
  {
    public static ConceptWeakEventSource SelectedChanged;
    public static ConceptWeakEventSource CollectionChanged;

    static Dictionary<string, PhysicalUnitSystem> _systems = new Dictionary<string, PhysicalUnitSystem>();
    static ObservableCollection<PhysicalUnitSystem> _items = new ObservableCollection<PhysicalUnitSystem>();

    static PhysicalUnitSystem _selected;
    
    static PhysicalUnitSystems()
    {
      SelectedChanged = new ConceptWeakEventSource();
      CollectionChanged = new ConceptWeakEventSource();
    }

    static public PhysicalUnitSystem Add(IntlText name)
    {
      var u = new PhysicalUnitSystem(name);
      _items.Add(u);
      CollectionChanged.RaiseEvent();
      return u;
    }

    static public PhysicalUnitSystem Add(string name)
    {
      return Add(new IntlText(name));
    }


    static public PhysicalUnitSystem Add(string name, string id)
    {
      // The id is checked before anything is added, so a duplicate id leaves the list unchanged.
      if (_systems.ContainsKey(id))
        throw new NotSupportedException("Physical system id already exists");
      var u = Add(name);
      // Systems added without an id appear in Items but cannot be found through Find.
      _systems.Add(id, u);
      return u;
    }

    static public PhysicalUnitSystem Find(string id)
    {
      if (_systems.ContainsKey(id))
        return _systems[id];
      else
        return null;
    }

    static public IEnumerable<PhysicalUnitSystem> Items { get { return _items; } }

    static public PhysicalUnitSystem Selected
    {
      get
      {
        // Until a system is assigned, or after null is assigned, the first added system is
        // reported; with no systems the result is null.
        if (_selected == null && _items.Count > 0)
          return _items[0];
        return _selected;
      }
      set
      {
        // The event is raised even when the same system is assigned again.
        _selected = value; SelectedChanged.RaiseEvent();
      }
    }
  }
}
