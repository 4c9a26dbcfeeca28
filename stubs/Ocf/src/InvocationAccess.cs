// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;

#endregion

namespace Ocf
{
    /// <summary>
    /// What clients may do on a served tree. Read: property reads and method calls. Write: property
    /// writes. Anything not granted is answered with an error reply.
    /// </summary>
    [Flags]
    public enum InvocationAccess
    {
        Read = 1,
        Write = 2
    }
}
