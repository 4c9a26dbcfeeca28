#region

using System.Collections.Generic;
using System.Linq;
using Concept.Model;
using Concept.Utils;
using Ocf;

#endregion

namespace Concept.Ocf
{
    /// <summary>
    /// Serves a ConceptElement tree to Ocf clients: the children of a node are the items of its
    /// container, reached by Name; its members are the public [Invocable] properties and methods of
    /// the element, inherited ones included.
    /// </summary>
    public class InvocableReflectorConcept : InvocableReflector
    {
        #region Constructors

        public InvocableReflectorConcept(ConceptElement root, InvocationAccess access)
            : base(root, access)
        {
        }

        #endregion

        #region InvocableReflector

        public override IEnumerable<string> GetChildNames()
        {
            var container = Target as ConceptContainer;
            if (container == null)
                return Enumerable.Empty<string>();
            return container.Cast<ConceptElement>().Select(item => item.Name).ToList();
        }

        public override InvocableReflector GetChild(string name)
        {
            var container = Target as ConceptContainer;
            if (container == null)
                return null;

            var item = container.Cast<ConceptElement>().FirstOrDefault(element => StringUtils.SameText(element.Name, name));
            return item == null ? null : new InvocableReflectorConcept(item, Access);
        }

        #endregion
    }
}
