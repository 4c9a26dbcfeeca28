using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Class to hold information about #value properties (obtained from propertyInfo)
    /// </summary>
    public abstract class BaseConceptPropertyValueInfo : BaseConceptPropertyInfo
    {
        /// <summary>
        /// Serialized (see ConceptSerializedAttribute)
        /// </summary>
        public abstract bool IsSerialized { get; }
        /// <summary>
        /// Serialized index, used when saved configurations map differ, taken from the ConceptSerializedAttribute
        /// </summary>
        public abstract int SerializedIndex { get; }

    }

}
