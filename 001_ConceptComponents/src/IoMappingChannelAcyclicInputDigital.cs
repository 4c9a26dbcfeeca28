using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelAcyclicInputDigital : IoMappingChannelAcyclicInput<bool>
    {
        /// <summary>
        /// Gets or sets the bit.
        /// </summary>
        [ConceptSerialized(2, "")]
        public int Bit { get; set; }
    }
}
