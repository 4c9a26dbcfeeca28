/*
 * License check that passes while the current local time lies between DateMin and DateMax, both
 * bounds included.
 */
using System;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    [IntlConceptName("Concept.Components.ValidationCheckDateInterval.Name", "Validation Check Date Interval")]
    [ConceptSmallImage(typeof(ValidationCheckDateInterval), "Images/ValidationCheckDateInterval16x16.png")]
    [ConceptLargeImage(typeof(ValidationCheckDateInterval), "Images/ValidationCheckDateInterval32x32.png")]
    public class ValidationCheckDateInterval : ValidationCheck
    {
        public ValidationCheckDateInterval()
        {
            // Both bounds default to the moment of construction, so an unedited check fails once
            // the clock moves past that moment.
            DateMax = DateTime.Now;
            DateMin = DateTime.Now;
        }

        #region DateMin

        public const string DateMinPropertyName = "DateMin";
        private DateTime _dateMin;
        [ConceptSerialized]
        public DateTime DateMin
        {
            get { return _dateMin; }
            set
            {
                // Only a real change raises a property notification.
                if (_dateMin != value)
                {
                    _dateMin = value;
                    DoPropertyChanged(DateMinPropertyName);
                }
            }
        }

        #endregion

        #region DateMax

        public const string DateMaxPropertyName = "DateMax";
        private DateTime _dateMax;

        [ConceptSerialized]
        public DateTime DateMax
        {
            get { return _dateMax; }
            set
            {
                if (_dateMax != value)
                {
                    _dateMax = value;

                    DoPropertyChanged(DateMaxPropertyName);
                }
            }
        }

        #endregion

        public override ValidationCheckState Validate()
        {
            var validationCheckState = new ValidationCheckState();
            var now = DateTime.Now;
            // Both ends are inclusive, and both sides use local time from DateTime.Now. If DateMin
            // is later than DateMax, no moment passes.
            validationCheckState.IsValid = now <= DateMax && now >= DateMin;
            return validationCheckState;
        }
    }
}
