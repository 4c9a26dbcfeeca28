using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingAcyclic : IoMapping
    {
        /// <summary>
        /// Gets or sets the variable path.
        /// </summary>
        /// <value>The variable path.</value>
        [ConceptSerialized(0, "")]
        public string VariablePath { get; set; }

        /// <summary>
        /// Gets or sets the node address.
        /// </summary>
        /// <value>The address.</value>
        [ConceptSerialized(1, "")]
        public int NodeAddress { get; set; }
    }
}
