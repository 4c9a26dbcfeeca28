using System;
using System.Reflection;

namespace Concept.Utils
{
    public static class AssemblyInfoReader
    {
        /// <summary>
        /// Reads an attribute of the assembly that holds the type; null when the assembly has none.
        /// </summary>
        public static string GetCustomAssemblyAttribute<T>(Func<T, string> selector, Type type) where T : Attribute
        {
            var attribute = (T)Attribute.GetCustomAttribute(type.Assembly, typeof(T));
            return attribute == null ? null : selector(attribute);
        }
    }
}
