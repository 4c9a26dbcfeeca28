using System.Collections.Generic;
using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// A dictionary of all the factories with their Id as key
    /// </summary>
    public class ConceptFactories : IEnumerable<ConceptFactory>
    {
        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ConceptFactories()
        {
            _dictionnary = new Dictionary<string, ConceptFactory>();
        }

        #endregion

        
        /// <summary>
        /// Registering under an existing id replaces the earlier factory, so the last registration
        /// wins; null factories are ignored.
        /// </summary>
        public void RegisterFactory(ConceptFactory factory)
        {
            if (factory != null)
            {
                _dictionnary[factory.Id] = factory;
            }
        }

        public void RegisterFactories(ConceptFactories factories)
        {
            RegisterFactoriesEnumerable(factories);   
        }

        /// <summary>
        /// Adds a look-up enumeration of factories to the Resolver
        /// </summary>
        /// <param name="factories">Enumeration of Factories</param>
        public void RegisterFactoriesEnumerable(IEnumerable<ConceptFactory> factories)
        {
            // Passing a null enumeration throws; null entries inside it are skipped by
            // RegisterFactory.
            foreach (ConceptFactory factory in factories)
            {
                RegisterFactory(factory);
            }
        }

        /// <summary>
        /// For a given factoryId, returns the ConceptFactory
        /// </summary>
        /// <param name="factoryId">fqn-id (fully qualified name) of factory</param>
        /// <returns>factory matching factoryId (null if not found)</returns>
        public ConceptFactory Find(string factoryId)
        {
            // A null factoryId throws from the dictionary lookup instead of returning null.
            if (_dictionnary.ContainsKey(factoryId))
            {
                return _dictionnary[factoryId];
            }

            return null;
        }

        /// <summary>
        /// Creates an object using the factory registered under the given id
        /// </summary>
        /// <param name="factoryId">Id of the factory to execute to create the object</param>
        /// <returns>Return created object using corresponding factory (null if not found)</returns>
        public ConceptElement CreateObject(string factoryId)
        {
            ConceptFactory factory = Find(factoryId);

            if (factory != null)
            {
                // Each call asks the factory for a new element; nothing is cached.
                return factory.CreateObject();
            }

            return null;
        }

        public ConceptFactory First
        {
            get
            {
                // Dictionary order is not guaranteed, so "first" is just whichever factory
                // enumeration yields first.
                return EnumerableUtils.First<ConceptFactory>(_dictionnary.Values);
            }
        }

        public int Count
        {
            get
            {
                return _dictionnary.Count;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dictionnary.Values.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<ConceptFactory> System.Collections.Generic.IEnumerable<ConceptFactory>.GetEnumerator()
        {
            return _dictionnary.Values.GetEnumerator();
        }

        #region Private Members

        private Dictionary<string, ConceptFactory> _dictionnary;

        #endregion
    }

}
