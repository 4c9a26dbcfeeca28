/*
 * Exposes one string member of a container as a field whose Value mirrors either the member's live
 * value or its last error. Initialize sets the path and namespace, builds the hierarchy and
 * records the read-only flag. CreateProperty makes the backing OcfConceptProperty, adds it to the
 * container and subscribes to its changes. Writes go through Value, which converts the string into
 * the property and asks it to set the value. The change handler copies LiveValue or LastError back
 * into Value and raises a value-changed notification.
 */
using System;
using Ocf;
using Concept.Model;
using Concept.Utils;

namespace Concept.Ocf
{
    public class OcfInfoField : OcfInfoItem
    {
        /// <summary>
        /// Holds the last live value or, while HasError is true, the error text; Value returns it
        /// as it is.
        /// </summary>
        private string _value;
        /// <summary>
        /// Becomes true once DisplayName is assigned, after which the property's Definition no
        /// longer overrides it.
        /// </summary>
        private bool _displayNameSpecialized;

        /// <summary>
        /// Created by CreateProperty. Value's setter dereferences it in both branches, so it must
        /// exist before Value is assigned.
        /// </summary>
        private OcfConceptProperty<string> _property;

        public OcfInfoField()
        {
        }

        public void Initialize(string path, string ocfNamespace, bool readOnly)
        {
            this.OcfPath = path;
            this.Namespace = ocfNamespace;
            this.CreateHierachy();

            this.IsReadOnly = readOnly;
        }

        #region Public Properties

        /// <summary>
        /// Read/write value
        /// </summary>
        public string Value
        {
            get { return _value; }
            set
            {
                if (!IsReadOnly)
                {
                    _value = value;
                    // The text is converted into the property's live value before AskSetValue is
                    // called.
                    _property.LiveFromString(value);
                    _property.AskSetValue();
                }
                else
                {
                    throw new OcfException(String.Format("Cannot write ReadOnly OcfConceptProperty {0}", _property.Name));
                }
            }
        }

        #endregion

        #region Override Properties

        public override IntlText DisplayName
        {
            get
            {
                // Until a name is assigned explicitly, this shows the member's Definition, which
                // is the raw name passed to CreateProperty. Before the member exists, the base
                // name is used.
                if (!_displayNameSpecialized && OcfMember != null)
                    return new IntlText(((BaseOcfConceptProperty)this.OcfMember).Definition);

                return base.DisplayName;
            }
            set
            {
                base.DisplayName = value;
                _displayNameSpecialized = true;
            }
        }

        public override global::Ocf.MemberType MemberType
        {
            get
            {
                if (!IsReadOnly) return global::Ocf.MemberType.Property;
                else return global::Ocf.MemberType.Reading;
            }
        }

        public override OcfConceptMember OcfMember
        {
            get { return _property; }
        }

        #endregion

        #region Clone

        public override ConceptElement Clone()
        {
            OcfInfoField o = base.Clone() as OcfInfoField;

            // Re-running Initialize makes the copy set up its own path, namespace, hierarchy and
            // read-only flag from this instance's values.
            o.Initialize(this.OcfPath, this.Namespace, this.IsReadOnly);

            return o;
        }

        #endregion
        #region ConceptSerialized Properties

        /// <summary>
        /// Is the field a non writable information?
        /// </summary>
        [ConceptSerialized]
        public bool IsReadOnly { get; private set; }

        #endregion

        #region Calculated Properties

        public bool IsNonReadOnly
        {
            get { return !IsReadOnly; }
        }

        #endregion

        protected override void CreateProperty(ConceptContainer container, string name)
        {
            _property = new OcfConceptProperty<string>();

            // The container may alter the name to keep it unique, so Definition keeps the
            // unaltered name for DisplayName.
            _property.Name = container.GenerateUniqueName(_property, name);
            _property.Definition = name;

            container.Add(_property);

            _property.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_property_PropertyChanged);

            IsActive = true;
            // Seeds Value with the current live value, so it reflects the property before the
            // first change notification arrives.
            _value = _property.LiveValue;
            _property.AskEvaluate(false, false, false);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (_property != null)
            {
                // A new delegate over the same target and method compares equal, so this removes
                // the handler added in CreateProperty.
                _property.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_property_PropertyChanged);
            }
        }

        #region Private Methods

        private void _property_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LiveValue")
            {
                _value = _property.LiveValue;

                this.HasError = false;
                this.DoPropertyValueChanged();
            }
            else if (e.PropertyName == "LastError")
            {
                // A LastError change with no error present is ignored, which leaves the last live
                // value in place.
                if (_property.HasError)
                {
                    _value = _property.LastError;

                    this.HasError = true;
                    this.DoPropertyValueChanged();
                }
            }
        }
        #endregion
    }
}
