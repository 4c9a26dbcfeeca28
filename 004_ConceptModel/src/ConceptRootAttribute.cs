/*
 * Class attribute flagging whether a type is a root; IsRoot stays writable after construction.
 */
using System;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptRootAttribute : Attribute
	{
		private bool _isRoot;

		public ConceptRootAttribute(bool value)
		{
			_isRoot = value;
		}

		public bool IsRoot
		{
			get
			{
				return _isRoot;
			}
			set
			{
				_isRoot = value;
			}
		}
	}
}
