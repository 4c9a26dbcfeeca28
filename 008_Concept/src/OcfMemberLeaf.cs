/*
 * Concept component that keeps an Ocf client through its base class.
 */
#region

using Concept.Model;
using Ocf;

#endregion

namespace Concept
{
    public class OcfMemberLeaf : BaseOcfMember
    {
        public OcfMemberLeaf(IOcfClient client)
            : base(client)
        {
        }
    }
}
