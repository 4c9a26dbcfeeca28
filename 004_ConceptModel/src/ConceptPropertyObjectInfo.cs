/*
 * Describes a reflected property that holds a child element. Its name, display name, type,
 * subjects and visibility are read once at construction and cached, while GetValue and SetValue go
 * straight to the PropertyInfo. IsAutoCreated has three states: it starts from the attribute and
 * is forced to false for abstract types or properties without a setter. It is also forced to false
 * when the attribute gave no value and the property is not an auto-property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Concept.Utils;
using System.Reflection;

namespace Concept.Model
{
    /// <summary>
    /// Class to hold information about @element properties (obtained from propertyInfo)
    /// </summary>
    public class ConceptPropertyObjectInfo : BaseConceptPropertyObjectInfo
    {
        public ConceptPropertyObjectInfo(PropertyInfo info)
        {
            Info = info;
            string name;
            _isAutoCreated = ConceptModelUtils.GetAttributeIsAutoCreate(info, out name);
            // An abstract type cannot be instantiated, and a property without a setter cannot
            // store a created element.
            if (info.PropertyType.IsAbstract
                || !info.CanWrite)
            {
                _isAutoCreated = false;
            }
            // IsAutoCreated stays null only when no attribute decided it and the property is an
            // auto-property.
            if (!_isAutoCreated.HasValue && ConceptModelUtils.IsAutoProperty(info) == false)
            {
                _isAutoCreated = false;
            }

            // Name
            _name = (name != string.Empty) ? name : info.Name;
            // The attribute name, or the property name when that is empty, is passed to
            // GetAttributeName.
            _displayName = ConceptModelUtils.GetAttributeName(info, _name);

            _type = info.PropertyType;

            // Subjects
            _subjects = ConceptModelUtils.GetAttributeSubjects(info);

            // ConceptVisibe
            _isViewVisible = ConceptModelUtils.GetAttributeViewVisible(info);
        }

        #region implemented abstract members of BaseConceptPropertyObjectInfo

        public override string Name
        {
            get { return _name; }
        }

        public override IntlText DisplayName
        {
            get { return _displayName; }
        }

        public override bool? IsAutoCreated
        {
            get { return _isAutoCreated; }
        }

        public override IEnumerable<string> Subjects
        {
            get { return _subjects; }
        }

        #endregion

        public override Type Type
        {
            
            get { return _type; }
        }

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
        #region Members that might be accessed by subclasses
        /// <summary>
        /// Protected so that subclasses can replace the subjects read from attributes.
        /// </summary>
        protected IEnumerable<string> _subjects;
        #endregion

        #region Private Members
        private string _name;
        private IntlText _displayName;
        private Nullable<Boolean> _isAutoCreated;
        private bool _isViewVisible;
        private Type _type;
        #endregion
    }


}
