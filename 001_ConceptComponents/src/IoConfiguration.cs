/*
 * Root component for IO configuration that auto-creates two child lists: the IO technologies,
 * whose factories build mapping objects, and the mapping items. IoMappingItems takes its Container
 * as an IoConfiguration and resolves stored factory paths through IoTechnologies.Find, so mapping
 * items depend on this list being filled.
 */
using Concept.Model;
using IntlText = Concept.Utils.IntlText;

#pragma warning disable 1591
namespace Concept.Components
{
    [ConceptRoot(true)]
    [ConceptVisible(true)]
    [IntlConceptCategory("Concept.Components.Category", "Concept")]
	[ConceptSmallImage(typeof(IoConfiguration), "Images/IoConfiguration16x16.png")]
    [ConceptLargeImage(typeof(IoConfiguration), "Images/IoConfiguration32x32.png")]
	public class IoConfiguration : ConceptComponent
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="IoConfiguration"/> class.
        /// </summary>
        public IoConfiguration()
        {
        }

        #endregion Constructor

        #region Properties

        #region IoTechnologys

        /// <summary>
        /// Created under the key "IoTechnologyList"; the setter is protected, so outside code
        /// cannot replace the list.
        /// </summary>
        [ConceptAutoCreate("IoTechnologyList")]
		public IoTechnologies IoTechnologies { get; protected set; }

        #endregion IoTechnologys

        #region MappingItems

        [ConceptAutoCreate("IoMapping")]
		public IoMappingItems IoMappingItems { get; protected set; }

        #endregion MappingItems

        #endregion Properties
    }

	/// <summary>
	/// Dynamic list of IoTechnology entries that mapping items look up by path.
	/// </summary>
	[ConceptSmallImage(typeof(IoConfiguration), "Images/Technology16x16.png")]
    [ConceptLargeImage(typeof(IoConfiguration), "Images/Technology32x32.png")]
	public class IoTechnologies : ConceptDynamicList< IoTechnology>
    {
    }
}
#pragma warning restore 1591
