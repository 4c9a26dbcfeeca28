/*
 * Abstract Concept component that stores the Ocf client passed to its constructor and lets it be
 * read or replaced through Client.
 */
#region

using Concept.Model;
using Ocf;

#endregion

namespace Concept
{
    public abstract class BaseOcfMember : ConceptComponent
    {
        #region Constructors

        public BaseOcfMember(IOcfClient client)
        {
            Client = client;
        }

        #endregion

        #region Properties

        public IOcfClient Client { get; set; }

        #endregion
    }
}
