/*
 * Class-level attributes that tag a type with a category as IntlText; code reading them can look
 * up the abstract base and use Category whatever variant was applied.
 */
using System;
using Concept.Utils;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public abstract class BaseConceptCategoryAttribute : Attribute
	{
		public abstract IntlText Category { get; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptCategoryAttribute : BaseConceptCategoryAttribute
	{
		private IntlText _category;

		public ConceptCategoryAttribute(string category)
		{
			_category = new IntlText(category);
		}

		public override IntlText Category
		{
			get
			{
				return _category;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class IntlConceptCategoryAttribute : BaseConceptCategoryAttribute
	{
		private IntlText _intlCategory;

		/// <summary>
		/// Both the id and the fallback text go to IntlText together, unlike the single-string form
		/// above.
		/// </summary>
		public IntlConceptCategoryAttribute(string intlId, string defaultCategory)
		{
			_intlCategory = new IntlText(intlId, defaultCategory);
		}

		public override IntlText Category
		{
			get
			{
				return _intlCategory;
			}
		}
	}
}
