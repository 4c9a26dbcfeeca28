/*
 * Concept component for an Ocf child node that keeps its client through the base class, with a
 * display name and a small icon set by attributes.
 */
#region

using Concept.Model;
using Concept.Utils;
using Ocf;

#endregion

namespace Concept
{
    [IntlConceptName("Concept.OcfMemberChild.Name", "Ocf Child")]
    [ConceptSmallImage(typeof (OcfMemberChild), "Images/OcfChild16x16.png")]
    public class OcfMemberChild : BaseOcfMember
    {
        public OcfMemberChild(IOcfClient client)
            : base(client)
        {
        }
    }
}
