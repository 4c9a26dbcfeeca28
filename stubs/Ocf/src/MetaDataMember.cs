// Stand-in for the maker's Ocf library (not the real one), written from its callers in 008_Concept and 009_GeneratorLiveWcfServerApp.
#region

using System.Collections.Generic;

#endregion

namespace Ocf
{
    /// <summary>
    /// One entry of a node's metadata: a child, a property or a method.
    /// </summary>
    public class MetaDataMember
    {
        #region Constructors

        internal MetaDataMember(string name, MemberType memberType, string typeName, IList<MetaDataParameter> parameters)
        {
            Name = name;
            MemberType = memberType;
            TypeName = typeName;
            Parameters = parameters ?? new List<MetaDataParameter>();
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public MemberType MemberType { get; private set; }

        /// <summary>
        /// Full name of the property type or method return type; null for a child.
        /// </summary>
        public string TypeName { get; private set; }

        /// <summary>
        /// Parameters of a method; empty otherwise.
        /// </summary>
        public IList<MetaDataParameter> Parameters { get; private set; }

        #endregion

        public override string ToString()
        {
            return Name + " (" + MemberType + ")";
        }
    }

    /// <summary>
    /// One parameter of a method in metadata.
    /// </summary>
    public class MetaDataParameter
    {
        internal MetaDataParameter(string name, string typeName)
        {
            Name = name;
            TypeName = typeName;
        }

        public string Name { get; private set; }

        public string TypeName { get; private set; }
    }
}
