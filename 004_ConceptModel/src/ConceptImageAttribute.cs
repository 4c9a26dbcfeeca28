/*
 * Class attributes naming embedded image resources: the small and large variants add nothing to
 * ImageAttribute and only let readers tell the two sizes apart by type, while the vector variant
 * keeps just a resource name with no assembly type.
 */
using System;
using Concept.Utils;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptSmallImageAttribute : ImageAttribute
	{
		public ConceptSmallImageAttribute(Type assemblyType, string resourceName)
			: base(assemblyType, resourceName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptLargeImageAttribute : ImageAttribute
	{
		public ConceptLargeImageAttribute(Type assemblyType, string resourceName)
			: base(assemblyType, resourceName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptVectorImageAttribute : Attribute
	{
		public ConceptVectorImageAttribute(string resourceName)
		{
			ResourceName = resourceName;
		}

		public string ResourceName { get; private set; }
	}
}
