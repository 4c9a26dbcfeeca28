/*
 * Abstract validation check carrying a serial and company name as serialized properties. A change
 * to either one sets ValidationRequired before the change notification is raised, so subclasses
 * can tell that they must re-validate.
 */
using Concept.Model;

namespace Concept.Components
{
    public abstract class ValidationCheckSerial : ValidationCheck
    {
        public const string SerialPropertyName = "Serial";
        string _serial;
        [ConceptSerialized]
        public string Serial
        {
            get { return _serial; }
            set
            {
                if (_serial != value)
                {
                    _serial = value;
                    ValidationRequired = true;
                    DoPropertyChanged(SerialPropertyName);
                }
            }
        }

        public const string CompanyPropertyName = "Company";
        string _company;
        [ConceptSerialized]
        public string Company
        {
            get { return _company; }
            set
            {
                if (_company != value)
                {
                    _company = value;
                    ValidationRequired = true;
                    DoPropertyChanged(CompanyPropertyName);
                }
            }
        }

        /// <summary>
        /// Set to true by the Serial and Company setters. Nothing in this class clears it.
        /// </summary>
        protected bool ValidationRequired { get; set; }
    }
}
