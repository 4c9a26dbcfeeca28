using System;

namespace Concept.Utils
{
    /// <summary>
    /// Used to convert new types to a string and vice-versa. Mainly used for saving and Loading XML files.
    /// Inherit from this to add new types
    /// </summary>
    public abstract class ConceptStringConverter
    {
        /// <summary>
        /// The exact runtime type this converter handles; it is used as the key when registering
        /// converters.
        /// </summary>
        abstract public Type Type
        {
            get;
        }

        abstract public string ConvertTo(object value);

        abstract public object ConvertFrom(string value);

        /// <summary>
        /// Exact type match only; a derived type is rejected, and a null value throws when GetType
        /// is called on it.
        /// </summary>
        protected void CheckValidObjectType(object value)
        {
            if (value.GetType() != Type)
            {
                throw new NotSupportedException(GetType() + " only supports objects of type " + Type + " !");
            }
        }
    }
}
