using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    /// <summary>
    /// Base class for IoFactories
    /// </summary>
    public abstract class BaseIoTechnologyFactory : ConceptComponent
    {
        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <returns></returns>
        public abstract ConceptElement CreateObject();

        /// <summary>
        /// Gets the io Technology parent
        /// </summary>
        /// <value>The io Technology.</value>
        public IoTechnology IoTechnology
        {
            get
            {
                // Null when the factory sits outside an IoTechnology.
                return Container as IoTechnology;
            }
        }
        /// <summary>
        /// Returns a text describing the display name of ths objekt.
        /// </summary>
        /// <value></value>
        public override IntlText DisplayName
        {
            get
            {
                // This "technology\factory" text is what IoMappingItems saves and later looks up.
                // The factory must be contained in an IoTechnology, or this getter throws.
                return IoTechnology.Name + @"\" + Name;
            }
            set
            {
                base.DisplayName = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseIoTechnologyFactory"/> class.
        /// </summary>
        protected BaseIoTechnologyFactory()
        {
        }
    }
}
