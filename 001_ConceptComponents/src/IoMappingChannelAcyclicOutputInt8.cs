using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    public class IoMappingChannelAcyclicOutputInt8 : IoMappingChannelAcyclicOutput<byte>
    {
    }
}
