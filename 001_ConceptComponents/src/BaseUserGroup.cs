/*
 * Abstract group component that links to its users through an encrypted multiple link and finds
 * its RightRepository by searching its containers.
 */
using Concept.Model;

namespace Concept.Components
{
    public abstract class BaseUserGroup : ConceptComponent
    {
        public BaseUserGroup()
        {
            // The key comes from Name's hash code when the object is constructed, so a later
            // rename does not change it.
            UsersLink.Key = Name.GetHashCode();
        }

        [ConceptAutoCreate]
        [ConceptName("Linked User")]
        [IntlConceptName("Concept.Components.UserGroup.UsersLink", "Users Link")]
        public CryptedConceptMultipleLink<BaseUser> UsersLink { get; protected set; }
        public RightRepository Repository { get { return ConceptModelUtils.FindContainerOfType<RightRepository>(this); } }

        public System.Collections.Generic.IEnumerable<BaseUser> Users { get { return UsersLink.References; } }
    }
}
