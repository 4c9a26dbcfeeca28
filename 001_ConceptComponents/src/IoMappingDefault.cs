using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// Default io mapping
    /// </summary>
    public class IoMappingDefault<T> : IoMapping
    {
    }
}
