using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// Mapping with dynamic list
    /// </summary>
    [ConceptSmallImage(typeof(IoTechnologyChannel), "Images/ethercat16x16.png")]
    [ConceptLargeImage(typeof(IoTechnologyChannel), "Images/ethercat32x32.png")]
    public class IoTechnologyFactoryEtherCat<T> : IoTechnologyFactory<T> where T : ConceptElement
    {
    }
}
