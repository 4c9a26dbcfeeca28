using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptSmallImage(typeof(IoTechnologyNull), "Images/TechnologyNull16x16.png")]
    [ConceptLargeImage(typeof(IoTechnologyNull), "Images/TechnologyNull32x32.png")]
    public class IoTechnologyFactoryNull<T> : IoTechnologyFactory<T> where T : ConceptElement
    {
    }
}
