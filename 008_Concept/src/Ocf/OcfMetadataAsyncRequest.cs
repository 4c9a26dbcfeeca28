/*
 * Pairs an Ocf client with the handler for its metadata; connectors treat requests for the same
 * client as duplicates.
 */
using Ocf;

namespace Concept.Ocf
{
    public class OcfMetadataAsyncRequest
    {
        public OcfMetadataAsyncRequest(IOcfClient client, OcfMetadataHandler handler)
        {
            Client = client;
            Handler = handler;
        }

        public IOcfClient     Client  { get; private set; }
        public OcfMetadataHandler Handler { get; private set; }
    }
}
