using System.Linq;
using System.Reflection;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Assembly look-ups for the skin and style registration.
    /// </summary>
    public static class AssemblyUtils
    {
        /// <summary>
        /// True when assembly references referencedAssembly directly (matched by name).
        /// </summary>
        public static bool IsAssemblyReferencedBy(Assembly referencedAssembly, Assembly assembly)
        {
            string referencedName = referencedAssembly.GetName().Name;
            return assembly.GetReferencedAssemblies().Any(name => name.Name == referencedName);
        }

        /// <summary>
        /// The name under which an assembly's resources are reached, the one a pack URI takes
        /// ("/Name;component/..."); ConceptSkinComponent keys its dictionaries by it.
        /// </summary>
        public static string GetAssemblyFullName(Assembly assembly)
        {
            return assembly.GetName().Name;
        }
    }
}
