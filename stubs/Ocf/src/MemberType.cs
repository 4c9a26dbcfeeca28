// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
namespace Ocf
{
    /// <summary>
    /// Kind of a remote member in metadata.
    /// </summary>
    public enum MemberType
    {
        /// <summary>Property the client may read and write.</summary>
        Property,

        /// <summary>Property the client may only read (get-only, or writes not granted).</summary>
        Reading,

        /// <summary>Method the client may call.</summary>
        Method,

        /// <summary>Child node, reachable with GetChild.</summary>
        Child
    }
}
