/*
 * Describes a plain value property found by reflection. Its attribute metadata is read once in the
 * constructor and cached in protected fields, which subclasses may overwrite. HasDefaultValue
 * depends on the cached default being non-null, so the base SetDefaultValue writes through
 * SetValue only when a default was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;
using System.Reflection;

namespace Concept.Model
{
    /// <summary>
    /// Class to hold information about #value properties (obtained from propertyInfo)
    /// </summary>
    public class ConceptPropertyValueInfo : BaseConceptPropertyValueInfo
    {
        public ConceptPropertyValueInfo(PropertyInfo info)
        {
            Info = info;
            _type = info.PropertyType;
            _name = info.Name;
            // Passes null where the element-property variant passes its resolved name.
            _displayName = ConceptModelUtils.GetAttributeName(info, null);
            // The serialized index comes back through the out parameter together with the
            // serialized flag.
            _isSerialized = ConceptModelUtils.GetAttributeIsSerialized(info, out _index);
            _subjects = ConceptModelUtils.GetAttributeSubjects(info);
            _defaultValue = ConceptModelUtils.GetDefaultValueOf(info);
            _isViewVisible = ConceptModelUtils.GetAttributeViewVisible(info);
        }

        #region implemented abstract members of BaseConceptPropertyValueInfo

        public override Type Type
        {
            get { return _type;  }
        }

        public override bool IsSerialized
        {
            get 
            {
                return _isSerialized;
            }
        }

        public override int SerializedIndex
        {
            get { return _index; }
        }

        public override IEnumerable<string> Subjects
        {
            get { return _subjects; }
        }

        public override object DefaultValue
        {
            get 
            { 
                // Both branches return _defaultValue, and null stands for "no default".
                if (_defaultValue != null)
                {
                    return _defaultValue;
                }
                return null;
            }
        }

        public override bool HasDefaultValue
        {
            // A default that is itself null cannot be told apart from having no default.
            get { return _defaultValue != null; }
        }

        public override string Name
        {
            get { return _name; }
        }

        public override IntlText DisplayName
        {
            get { return _displayName; }
        }

        #endregion

        public override void SetValue(object obj, object value)
        {
            // On a read-only property this is a silent no-op.
            if (Info.CanWrite)
            {
                Info.SetValue(obj, value, null);
            }
        }

        public override object GetValue(object obj)
        {
            // A write-only property reads as null.
            if (Info.CanRead)
            {
                return Info.GetValue(obj, null);
            }
            return null;
        }

        public override bool IsViewVisible
        {
            get { return _isViewVisible; }
        }

        public PropertyInfo Info { get; set; }

        #region Member that can be accessed by subclasses
        /// <summary>
        /// Protected so that subclasses can adjust the cached metadata after construction.
        /// </summary>
        protected Type _type;
        protected bool _isSerialized;
        protected int _index;
        protected object _defaultValue;
        protected IntlText _displayName;
        protected string _name;
        protected IEnumerable<string> _subjects;

        private bool _isViewVisible;
        #endregion

    }

}
