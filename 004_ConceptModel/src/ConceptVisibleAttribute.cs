/*
 * Attribute for classes or properties holding a visibility flag that the constructor requires and
 * the setter may later change.
 */
using System;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class ConceptVisibleAttribute : Attribute
	{
		private bool _isVisible;

		public ConceptVisibleAttribute(bool value)
		{
			_isVisible = value;
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
			}
		}
	}
}
