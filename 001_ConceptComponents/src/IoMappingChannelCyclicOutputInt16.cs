using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelCyclicOutputInt16 : IoMappingChannelCyclicOutput<short>
    {
    }
}
