using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Class to hold information about @element properties (obtained from propertyInfo)
    /// </summary>
    public abstract class BaseConceptPropertyObjectInfo : BaseConceptPropertyInfo
    {
        /// <summary>
        /// Autocreated (see ConceptAutocreatedAttribute)
        /// </summary>
        public abstract bool? IsAutoCreated { get; }

        /// <summary>
        /// Element properties never carry a default, so SetDefaultValue is a no-op for them unless
        /// overridden.
        /// </summary>
        public override object DefaultValue
        {
            get { return null; }
        }

        public override bool HasDefaultValue
        {
            get { return false; }
        }
    }

}
