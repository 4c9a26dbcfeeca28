/*
 * Concrete user type that adds an encrypted link to Right components and answers permission
 * queries by right name.
 */
using Concept.Model;
using System.Linq;

namespace Concept.Components
{
    [ConceptVisible(true)]
    [IntlConceptName("Concept.Components.ConceptUser.Name", "Concept User")]
    [ConceptSmallImage(typeof(ConceptUser), "Images/User16x16.png")]
    [ConceptLargeImage(typeof(ConceptUser), "Images/User32x32.png")]
    public class ConceptUser : BaseUser
    {
        public ConceptUser()
        {
            // Password is dereferenced here, so it must already be non-null when this constructor
            // body runs. The link key is fixed from its string form at that moment.
            RightsLink.Key = Password.ToString().GetHashCode();
        }

        public const string RightsLinkPropertyName = "RightsLink";
        CryptedConceptMultipleLink<Right> _rightsLink;
        [ConceptAutoCreate]
        [IntlConceptName("Concept.Components.ConceptUser.RightsLink", "Rights Link")]
        public CryptedConceptMultipleLink<Right> RightsLink
        {
            get { return _rightsLink; }
            set
            {
                if (_rightsLink != value)
                {
                    _rightsLink = value;
                    DoPropertyChanged(RightsLinkPropertyName);
                }
            }
        }

        public System.Collections.Generic.IEnumerable<Right> Rights
        {
            get { return RightsLink.References; }
        }

        /// <summary>
        /// True if any linked right's Name equals the argument exactly (case-sensitive string ==).
        /// With no linked rights the result is false.
        /// </summary>
        public bool HasRight(string right)
        {
            return Rights.Any(rightAllowed => rightAllowed.Name == right);
        }
    }
}
