using System.Collections.Generic;

namespace Concept.Utils
{
    /// <summary>
    /// Provides a physical dimension or a set of physical units with one physical for each of the provided systems.
    /// 
    /// Examples of physical dimensions: 'Mass', 'Length', 'Pressure'
    /// Examples for the physical dimension Mass of International System: 'Kilo', 'Tonne'
    /// Examples for the physical dimension Length of US System: 'Inch', 'Feet', 'Mile'
    /// </summary>
    public class PhysicalUnitDimension
    {
        /// <summary>
        /// The id of the physical dimension
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The default physical unit of the physical dimension
        /// </summary>
        public PhysicalUnit DefaultUnit { get; private set; }

        /// <summary>
        /// The list of physical units of each physical system.
        /// </summary>
        private Dictionary<PhysicalUnitSystem, PhysicalUnit> _units;

        /// <summary>
        /// Indexer that returns the physical unit of the current dimension for the specified physical system.
        /// </summary>
        public PhysicalUnitDimensionUnitIndexer Unit
        {
            get { return _indexer; }
        }

        /// <summary>
        /// Indexer object
        /// </summary>
        private PhysicalUnitDimensionUnitIndexer _indexer;

        /// <summary>
        /// Return true if there is a unit set for the specified system.
        /// </summary>
        public bool HasUnitForSystem(PhysicalUnitSystem system)
        {
            return _units.ContainsKey(system);
        }

        internal PhysicalUnitDimension(string id, PhysicalUnit defaultUnit = null)
        {
            _units = new Dictionary<PhysicalUnitSystem, PhysicalUnit>();
            Id = id;
            DefaultUnit = defaultUnit;
            _indexer = new PhysicalUnitDimensionUnitIndexer(this);
        }

        /// <summary>
        /// designates the indexer of the physical unit dimension.
        /// </summary>
        public class PhysicalUnitDimensionUnitIndexer
        {
            /// <summary>
            /// this the owner of the indexer.
            /// </summary>
            private readonly PhysicalUnitDimension _owner;

            internal PhysicalUnitDimensionUnitIndexer(PhysicalUnitDimension owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// provides an indexed access to the physical unit dimension
            /// </summary>
            /// <param name="system">physical unit system</param>
            /// <returns>the physical unit of the dimension for the given system</returns>
            public PhysicalUnit this[PhysicalUnitSystem system]
            {
                get
                {
                    // The unit set for the system comes first, then the dimension's default unit.
                    // When neither exists, a ConceptException is thrown.
                    if (_owner._units.ContainsKey(system))
                        return _owner._units[system];

                    if (_owner.DefaultUnit != null)
                        return _owner.DefaultUnit;

                    throw new ConceptException(string.Format("PhysicalDimension {0} has no physical unit for system {1}", _owner.Id, system.IntlName.DefaultText));
                }
                set
                {
                    // Setting a unit for a system replaces any earlier one and raises the global
                    // CollectionChanged event, not a per-dimension one.
                    _owner._units[system] = value;
                    PhysicalUnitDimensions.CollectionChanged.RaiseEvent();
                }
            }
        }
    }
}
