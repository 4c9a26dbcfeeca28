using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Class to hold information about properties (obtained from propertyInfo)
    /// </summary>
    public abstract class BaseConceptPropertyInfo
    {
        /// <summary>
        /// Type of the property (non nullable - if it's nullable, the underlying type is returned)
        /// </summary>
        public abstract Type Type { get; }
        /// <summary>
        /// Name of the property
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// Name to be displayed for the property (see ResourceAttribute)
        /// </summary>
        public abstract IntlText DisplayName { get; }
        /// <summary>
        /// Default value (see DefaultValueAttribute and DefaultValueProviderAttribute)
        /// </summary>
        public abstract object DefaultValue { get; }
        /// <summary>
        /// Gets whether there is a DefaultValue or not
        /// </summary>
        public abstract bool HasDefaultValue { get; }
        /// <summary>
        /// Subject (default is "Default") see ConceptSubjectsAttribute
        /// </summary>
        public abstract IEnumerable<string> Subjects { get; }
        /// <summary>
        /// Sets the value of an element (using Info or accessing internal)
        /// </summary>
        /// <param name="obj">element to set value Concept Property of</param>
        /// <param name="value">value to set</param>
        public abstract void SetValue(object obj, object value);
        /// <summary>
        /// GetValue of an element (using Info or accessing internal)
        /// </summary>
        /// <param name="obj">element to get data from property </param>
        /// <returns>value of concept property from object</returns>
        public abstract object GetValue(object obj);
        /// <summary>
        /// ConceptVisible(false) attribute will have Visible(false) set
        /// </summary>
        public abstract bool IsViewVisible { get; }

        /// <summary>
        /// Sets the value of the <c ref="obj" /> to the default value, if there is one
        /// </summary>
        /// <param name="obj">element for which to set its default value</param>
        public virtual void SetDefaultValue(object obj)
        {
            // Properties without a default are left untouched here, so SetDefaultValue never
            // writes null over an existing value.
            if(HasDefaultValue)
            {
                SetValue(obj, DefaultValue);
            }
        }
    }

}
