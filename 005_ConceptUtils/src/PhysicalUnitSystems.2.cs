/*
 * Keeps a process-wide list of physical unit systems, with an optional id lookup and a current
 * selection. Add creates a system, appends it to the list and raises CollectionChanged; the id
 * overload also records it for Find. Selected falls back to the first listed system until one is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Concept.Utils
{
	/// <summary>
	/// Static class containing available physical systems
	/// </summary>
	public static class PhysicalUnitSystems
	{
		public static ConceptWeakEventSource SelectedChanged = new ConceptWeakEventSource();
		public static ConceptWeakEventSource CollectionChanged = new ConceptWeakEventSource();

		/// <summary>
		/// Only systems added with an id are here; every system is in _items.
		/// </summary>
		private static Dictionary<string, PhysicalUnitSystem> _systems = new Dictionary<string, PhysicalUnitSystem>();
		private static ObservableCollection<PhysicalUnitSystem> _items = new ObservableCollection<PhysicalUnitSystem>();
		private static PhysicalUnitSystem _selected;

		public static PhysicalUnitSystem Add(IntlText name)
		{
			PhysicalUnitSystem system = new PhysicalUnitSystem(name);
			_items.Add(system);
			CollectionChanged.RaiseEvent();
			return system;
		}

		public static PhysicalUnitSystem Add(string name)
		{
			return Add(new IntlText(name));
		}

		public static PhysicalUnitSystem Add(string name, string id)
		{
			// The id is checked before creating anything, so a duplicate leaves the list unchanged
			// and raises no event.
			if (!_systems.ContainsKey(id))
			{
				PhysicalUnitSystem system = Add(name);
				_systems.Add(id, system);
				return system;
			}
			else
			{
				throw new NotSupportedException("Physical system id already exists");
			}
		}

		/// <summary>
		/// Find an exissting physical system by id, or null if there is no registered id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static PhysicalUnitSystem Find(string id)
		{
			if (_systems.ContainsKey(id))
			{
				return _systems[id];
			}

			return null;
		}

		public static IEnumerable<PhysicalUnitSystem> Items
		{ get { return _items; } }

		public static PhysicalUnitSystem Selected
		{
			get
			{
				// The fallback is not stored, so it follows whichever item is first; an empty list
				// yields null.
				if (_selected == null)
				{
					if (_items.Count > 0)
					{
						return _items[0];
					}
				}

				return _selected;
			}

			set
			{
				// SelectedChanged is raised on every set, even when the value is unchanged.
				_selected = value;
				SelectedChanged.RaiseEvent();
			}
		}
	}
}
