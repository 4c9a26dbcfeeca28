// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;

#endregion

namespace Ocf
{
    /// <summary>
    /// Every client-side failure: time-out, refused or unreachable host, error reply from the server.
    /// </summary>
    public class OcfException : Exception
    {
        public OcfException(string message)
            : base(message)
        {
        }

        public OcfException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
