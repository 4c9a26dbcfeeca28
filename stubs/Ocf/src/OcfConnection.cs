// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System;
using Ocf.Native;

#endregion

namespace Ocf
{
    /// <summary>
    /// Connection to an Ocf server over UDP; IOcfClient is the client of the served root. No traffic
    /// until the first call; each call waits for its reply up to one second.
    /// </summary>
    public class OcfConnection
    {
        #region Fields

        static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(1);

        #endregion

        #region Constructors

        /// <summary>
        /// name is the root client's Name (first segment of 008's OcfPath); host and port locate the server.
        /// </summary>
        public OcfConnection(string name, string host, int port)
        {
            Name = name;
            IOcfClient = new OcfClient(new OcfClientUdp(host, port, DefaultTimeout), name, string.Empty, null);
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public IOcfClient IOcfClient { get; private set; }

        #endregion
    }
}
