using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelAcyclicOutputDigital : IoMappingChannelAcyclicOutput<bool>
    {
        /// <summary>
        /// Gets or sets the bit.
        /// </summary>
        /// <value>The bit.</value>
        [ConceptSerialized(2, "")]
        public int Bit { get; set; }
    }
}
