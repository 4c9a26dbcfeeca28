/*
 * Attributes giving a display name as IntlText to a class or a property, unlike the category and
 * details attributes, which target classes only; readers look up the abstract base and read Name.
 */
using System;
using Concept.Utils;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public abstract class BaseConceptNameAttribute : Attribute
	{
		public abstract IntlText Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class ConceptNameAttribute : BaseConceptNameAttribute
	{
		private IntlText _name;

		public ConceptNameAttribute(string name)
		{
			_name = new IntlText(name);
		}

		public override IntlText Name
		{
			get
			{
				return _name;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
	public class IntlConceptNameAttribute : BaseConceptNameAttribute
	{
		private IntlText _intlName;

		/// <summary>
		/// The id and default name are handed to IntlText together.
		/// </summary>
		public IntlConceptNameAttribute(string intlId, string defaultName)
		{
			_intlName = new IntlText(intlId, defaultName);
		}

		public override IntlText Name
		{
			get
			{
				return _intlName;
			}
		}
	}
}
