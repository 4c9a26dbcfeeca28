/*
 * Flags view visibility, true by default; without AttributeUsage it fits any target.
 */
using System;

namespace Concept.Model
{
	public class ConceptViewVisibleAttribute : Attribute
	{
		public ConceptViewVisibleAttribute(bool value = true)
		{
			IsVisible = value;
		}

		public bool IsVisible { get; private set; }
	}
}
