/*
 * Defines the callback that receives the metadata members produced for a request.
 */
using System.Collections.Generic;
using Ocf;

namespace Concept.Ocf
{
    public delegate void OcfMetadataHandler(object sender, IEnumerable<MetaDataMember> members);
}
