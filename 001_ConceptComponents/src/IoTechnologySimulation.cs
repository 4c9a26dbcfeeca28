using Concept.Model;
using IntlText = Concept.Utils.IntlText;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptName("Simulation")]
    [ConceptFactoryId("IoSimulation")]
    [ConceptSmallImage(typeof(IoTechnology), "Images/Simulation16x16.png")]
    [ConceptLargeImage(typeof(IoTechnology), "Images/Simulation32x32.png")]
    public class IoTechnologySimulation : IoTechnology
    {
        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<bool>> SimulationInputDigital { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<short>> SimulationInputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<int>> SimulationInputInt32 { get; set; }

        /// <summary>
        /// The upgrade of older files in IoMappingItems builds paths as "IoSimulation\Simulation"
        /// plus a suffix, so factory names here must keep the "Simulation" prefix for upgraded
        /// mappings to resolve. Input and output factories create the same IoMappingDefault types,
        /// so only the factory name tells them apart.
        /// </summary>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<InputOutputCycleSync> SimulationSync { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<bool>> SimulationOutputDigital { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<short>> SimulationOutputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactorySimulation<IoMappingDefault<int>> SimulationOutputInt32 { get; set; }
    }
}
