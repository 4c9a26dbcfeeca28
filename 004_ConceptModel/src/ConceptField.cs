using System.Collections.Generic;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Concept field, an element that does not need a specific node
    /// </summary>
    [ConceptVisible(false)]
    public class ConceptField : ConceptElement
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ConceptField()
        {
            // Adds the flag to whatever options the base constructor set, without clearing them.
            Options = Options | ConceptOptions.NotSpecificNodeNeeded;
        }
    }

    /// <summary>
    /// Binary payloads are held as a byte list so that converters can build them by type.
    /// </summary>
    public abstract class BinaryData : System.Collections.Generic.List<byte>
    {
    }

    public class PngData : BinaryData
    {
    }
}
