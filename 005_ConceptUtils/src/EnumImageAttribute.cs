/*
 * Enum-field form of ImageAttribute, passing its assembly type and resource name to the base
 * constructor.
 */
using System;

namespace Concept.Utils
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public class EnumImageAttribute : ImageAttribute
	{
        public EnumImageAttribute(Type assemblyType, String resourceName)
            : base(assemblyType, resourceName)
        {
		}
	}
}
