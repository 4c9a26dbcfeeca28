using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelCyclicOutput<T> : IoMappingOutputCyclic
    {
    }
}
