using Concept.Model;
using IntlText = Concept.Utils.IntlText;

namespace Concept.Components
{
    /// <summary>
    /// class to handle fn
    /// </summary>
    [ConceptName("TechnologyNull")]
    [ConceptFactoryId("IoNull")]
    [ConceptSmallImage(typeof(IoTechnologyNull), "Images/TechnologyNull16x16.png")]
    [ConceptLargeImage(typeof(IoTechnologyNull), "Images/TechnologyNull32x32.png")]
    public class IoTechnologyNull : IoTechnology
    {
        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultInput<bool>> NullInputDigital { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultInput<short>> NullInputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultInput<int>> NullInputInt32 { get; set; }

        /// <summary>
        /// Gets or sets the DIn.
        /// </summary>
        /// <value>The DIn.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultInput<long>> NullInputInt64 { get; set; }


        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultOuput<bool>> NullOutputDigital { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultOuput<short>> NullOutputInt16 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultOuput<int>> NullOutputInt32 { get; set; }

        /// <summary>
        /// Gets or sets the Dout.
        /// </summary>
        /// <value>The Dout.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<IoMappingDefaultOuput<long>> NullOutputInt64 { get; set; }

        /// <summary>
        /// Gets or sets the sync.
        /// </summary>
        /// <value>The sync.</value>
        [ConceptAutoCreate]
        public IoTechnologyFactoryNull<InputOutputCycleSync> NullSync { get; set; }
    }
}
