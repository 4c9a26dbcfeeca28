/*
 * Simulation-flavoured factory that inherits T creation from IoTechnologyFactory and adds only
 * icons.
 */
using Concept.Model;

namespace Concept.Components
{
    [ConceptSmallImage(typeof(IoTechnology), "Images/Simulation16x16.png")]
    [ConceptLargeImage(typeof(IoTechnology), "Images/Simulation32x32.png")]
    public class IoTechnologyFactorySimulation<T> : IoTechnologyFactory<T> where T : ConceptElement
    {
    }
}
