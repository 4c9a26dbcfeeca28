using Concept.Model;
using IntlText = Concept.Utils.IntlText;

namespace Concept.Components
{
    /// <summary>
    /// Name/value pair whose display name reads "Name : Value", for example "Mode : Auto".
    /// </summary>
    public class InfosClientData : ConceptComponent
    {
        #region Properties

        #region text

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [ConceptSerialized]
        public string Value { get; set; }

        #endregion text

        #region Implementation of PresentationAPI

        /// <summary>
        /// Returns a text describing the display name of ths objekt.
        /// </summary>
        /// <value></value>
        public override IntlText DisplayName
        {
            get
            {
                return Name + @" : " + Value;
            }
        }
        #endregion

        #endregion
    }
}
