using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelCyclicInputInt8 : IoMappingChannelCyclicInput<byte>
    {
    }
}
