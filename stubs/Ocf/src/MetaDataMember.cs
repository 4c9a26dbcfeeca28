// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
namespace Ocf
{
    /// <summary>
    /// One entry of a node's metadata: a child, a property or a method.
    /// </summary>
    public class MetaDataMember
    {
        #region Constructors

        internal MetaDataMember(string name, MemberType memberType)
        {
            Name = name;
            MemberType = memberType;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public MemberType MemberType { get; private set; }

        #endregion
    }
}
