#region

using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace Concept.Ocf
{
    /// <summary>
    /// A remote property whose live value is held as T; "LiveValue" is raised when it changes.
    /// </summary>
    public class OcfConceptProperty<T> : BaseOcfConceptProperty
    {
        T _liveValue;

        #region Properties

        public T LiveValue
        {
            get { return _liveValue; }
            set
            {
                // An equal value raises no change notification, so repeated updates with the same
                // value stay silent.
                if (!EqualityComparer<T>.Default.Equals(_liveValue, value))
                {
                    _liveValue = value;
                    DoPropertyChanged("LiveValue");
                }
            }
        }

        #endregion

        #region BaseOcfConceptProperty

        public override void LiveFromString(string value)
        {
            LiveValue = FromString<T>(value);
        }

        public override string LiveToString()
        {
            // Only reference or nullable types can give null here.
            if (_liveValue == null)
                return null;
            // The invariant culture keeps the text independent of the current culture: 1.5 always
            // gives "1.5".
            return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(_liveValue);
        }

        #endregion
    }
}
