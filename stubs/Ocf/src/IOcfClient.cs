// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System.Collections.Generic;

#endregion

namespace Ocf
{
    /// <summary>
    /// Client side of one remote node. Every remote failure is thrown as OcfException.
    /// </summary>
    public interface IOcfClient
    {
        /// <summary>
        /// Last segment of the node's path; the connection name on the root.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Parent client; null on the root.
        /// </summary>
        IOcfClient Container { get; }

        /// <summary>
        /// Children and [Invocable] members of the node. Also serves as a ping.
        /// </summary>
        IEnumerable<MetaDataMember> GetMetaData();

        /// <summary>
        /// Reads a property (no parameters) or calls a method; returns the first value, null for
        /// null or void. parameters may be null.
        /// </summary>
        string Evaluate(string memberName, params object[] parameters);

        /// <summary>
        /// As Evaluate, but returns every value of an enumerable result.
        /// </summary>
        IEnumerable<string> EvaluateResults(string memberName, params object[] parameters);

        /// <summary>
        /// As Evaluate, result ignored.
        /// </summary>
        void Execute(string memberName, params object[] parameters);

        /// <summary>
        /// Client of a child node; with forceBind the server is asked at once and a missing child
        /// throws OcfException.
        /// </summary>
        IOcfClient GetChild(string childName, bool forceBind);

        /// <summary>
        /// Writes a property from its invariant-culture text.
        /// </summary>
        void SetValue(string memberName, string value);
    }
}
