/*
 * Class attribute that records a resource name and a type; the constructor sets both, and only
 * code inside the class can change them afterwards.
 */
using System;

namespace Concept.Utils
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class ImageAttribute : Attribute
    {
        public String Name { get; private set; }
        public Type AssemblyType { get; private set; }

        public ImageAttribute(Type assemblyType, String resourceName)
        {
            Name = resourceName;
            AssemblyType = assemblyType;
        }
    }

}
