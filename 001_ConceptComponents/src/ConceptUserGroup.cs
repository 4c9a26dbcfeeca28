/*
 * Concrete group type that, like ConceptUser, links to Right components through an encrypted link
 * and checks rights by name.
 */
using Concept.Model;
using System.Linq;

namespace Concept.Components
{
    [ConceptVisible(true)]
    [IntlConceptName("Concept.Components.ConceptUserGroup.Name", "Concept Group")]
    [ConceptSmallImage(typeof(ConceptUserGroup), "Images/Group32x32.png")]
    [ConceptLargeImage(typeof(ConceptUserGroup), "Images/Group32x32.png")]
    public class ConceptUserGroup : BaseUserGroup
    {
        public ConceptUserGroup()
        {
            // Users reads UsersLink.References, so UsersLink must already exist when this body
            // runs.
            RightsLink.Key = Users.ToString().GetHashCode();
        }

        [ConceptAutoCreate]
        [ConceptName("Linked Rights")]
        [IntlConceptName("Concept.Components.ConceptUserGroup.RightsLink", "Rights Link")]
        public CryptedConceptMultipleLink<Right> RightsLink { get; protected set; }

        /// <summary>
        /// The match is exact and case-sensitive, and a group with no linked rights has no rights.
        /// </summary>
        public bool HasRight(string right)
        {
            return Rights.Any(rightAllowed => rightAllowed.Name == right);
        }

        public System.Collections.Generic.IEnumerable<Right> Rights { get { return RightsLink.References; } }
    }
}
