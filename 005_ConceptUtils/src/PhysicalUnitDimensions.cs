using System.Collections.Generic;

namespace Concept.Utils
{
    /// <summary>
    /// Contains all the physical dimension of a project.
    /// Each physical unit dimension can have a default unit and a unit for each registered physical unit system.
    /// </summary>
    public static class PhysicalUnitDimensions
    {
        /// <summary>
        /// Trigger when the collection change
        /// </summary>
        public static ConceptWeakEventSource CollectionChanged;

        /// <summary>
        /// The physical units system.
        /// </summary>
        static Dictionary<string, PhysicalUnitDimension> _items;

        /// <summary>
        /// Class constructor
        /// </summary>
        static PhysicalUnitDimensions()
        {
            _items = new Dictionary<string, PhysicalUnitDimension>();
            CollectionChanged = new ConceptWeakEventSource();
        }

        /// <summary>
        /// Return true if a physical unit dimension with the specified id do exist.
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>true if a physical unit dimension with the specified id do exist</returns>
        public static bool Contains(string id)
        {
            return _items.ContainsKey(id);
        }

        /// <summary>
        /// Add a physical unit dimension with the given id and default unit.
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="defaultUnit">default unit</param>
        /// <returns>Newly created physical unit dimension</returns>
        public static PhysicalUnitDimension Add(string id, PhysicalUnit defaultUnit = null)
        {
            if (!Contains(id))
            {
                // Dimensions are created only here, since the constructor is internal.
                PhysicalUnitDimension item = new PhysicalUnitDimension(id, defaultUnit);
                _items.Add(id, item);
                CollectionChanged.RaiseEvent();
                return item;
            }

            // Ids are unique. Adding an existing id throws and leaves the existing dimension
            // unchanged.
            throw new ConceptException(string.Format("A physical unit dimension with id \"{0}\" already exists", id));
        }

        /// <summary>
        /// The physical unit dimensions items dictionary
        /// </summary>
        public static IEnumerable<PhysicalUnitDimension> Items
        {
            // This is a live view of the dictionary values, so enumerating it while Add runs will
            // fail.
            get { return _items.Values; }
        }

        /// <summary>
        /// Return the physical unit dimension with the specified id.
        /// If the phisical unit dimension doesn't exist this method will raise an exception.
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>the physical unit dimension with the specified id</returns>
        public static PhysicalUnitDimension Get(string id)
        {
            if (_items.ContainsKey(id))
                return _items[id];

            // Unknown ids throw; call Contains first to test for an id without an exception.
            throw new ConceptException(string.Format("A physical unit dimension with id \"{0}\" does not exist", id));
        }
    }
}
