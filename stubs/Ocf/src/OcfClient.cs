// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System.Collections.Generic;
using System.Linq;
using Ocf.Native;

#endregion

namespace Ocf
{
    /// <summary>
    /// IOcfClient of one remote node, addressed by its \-separated path from the served root.
    /// </summary>
    internal class OcfClient : IOcfClient
    {
        #region Fields

        readonly OcfClientUdp _transport;
        readonly string _path;

        #endregion

        #region Constructors

        internal OcfClient(OcfClientUdp transport, string name, string path, IOcfClient container)
        {
            _transport = transport;
            _path = path;
            Name = name;
            Container = container;
        }

        #endregion

        #region IOcfClient

        public string Name { get; private set; }

        public IOcfClient Container { get; private set; }

        public IEnumerable<MetaDataMember> GetMetaData()
        {
            return OcfProtocol.MetaData(_transport.Send(OcfProtocol.OpMeta, _path, null, null));
        }

        public string Evaluate(string memberName, params object[] parameters)
        {
            return EvaluateResults(memberName, parameters).FirstOrDefault();
        }

        public IEnumerable<string> EvaluateResults(string memberName, params object[] parameters)
        {
            return OcfProtocol.Values(_transport.Send(OcfProtocol.OpEval, _path, memberName, parameters));
        }

        public void Execute(string memberName, params object[] parameters)
        {
            _transport.Send(OcfProtocol.OpEval, _path, memberName, parameters);
        }

        public IOcfClient GetChild(string childName, bool forceBind)
        {
            var child = new OcfClient(_transport, childName, _path.Length == 0 ? childName : _path + @"\" + childName, this);
            if (forceBind)
                child.GetMetaData();
            return child;
        }

        public void SetValue(string memberName, string value)
        {
            _transport.Send(OcfProtocol.OpSet, _path, memberName, new object[] { value });
        }

        #endregion
    }
}
