using Concept.Model;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptName("EtherCAT")]
    [ConceptFactoryId("IoTechnologyChannel")]
    [ConceptSmallImage(typeof(IoTechnologyChannel), "Images/ethercat16x16.png")]
    [ConceptLargeImage(typeof(IoTechnologyChannel), "Images/ethercat32x32.png")]
    public class IoTechnologyChannel : IoTechnology
    {
        #region Datatype
        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicInputDigital> CyclicInputDigital { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicInputDigital> AcyclicInputDigital { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicInputInt8> CyclicInputInt8 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicInputInt8> AcyclicInputInt8 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicInputInt16> CyclicInputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicInputInt16> AcyclicInputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicInputInt32> CyclicInputInt32 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicInputInt32> AcyclicInputInt32 { get; set; }


        /// <summary>
        /// This factory produces InputOutputCycleSync, which, unlike the channel factories around
        /// it, carries no address, bit or value type. Saved projects store its factory name as part
        /// of the "technology\factory" path, so renaming it leaves existing mappings that use it
        /// unresolved on load.
        /// </summary>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<InputOutputCycleSync> InputOutputCycleSync { get; set; }


        #region Out

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicOutputDigital> CyclicOutputDigital { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicOutputDigital> AcyclicOutputDigital { get; set; }


        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicOutputInt8> CyclicOutputInt8 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicOutputInt8> AcyclicOutputInt8 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicOutputInt16> CyclicOutputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicOutputInt16> AcyclicOutputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelCyclicOutputInt32> CyclicOutputInt32 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryEtherCat<IoMappingChannelAcyclicOutputInt32> AcyclicOutputInt32 { get; set; } 
        #endregion
        #endregion
    }
}
