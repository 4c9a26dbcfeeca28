using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// Base class for io mappings
    /// </summary>
    public class IoMapping : ConceptComponent
    {
    }
}
