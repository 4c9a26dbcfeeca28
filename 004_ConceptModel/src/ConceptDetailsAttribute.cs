/*
 * Class-level attributes carrying descriptive details as IntlText, built either from one literal
 * string or from an id plus default text; consumers query the abstract base and read Details.
 */
using System;
using Concept.Utils;

namespace Concept.Model
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public abstract class BaseConceptDetailsAttribute : Attribute
	{
		public abstract IntlText Details { get; }
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptDetailsAttribute : BaseConceptDetailsAttribute
	{
		private IntlText _details;

		public ConceptDetailsAttribute(string details)
		{
			// The single-string IntlText constructor is used here, so no id is supplied.
			_details = new IntlText(details);
		}

		public override IntlText Details
		{
			get
			{
				return _details;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class IntlConceptDetailsAttribute : BaseConceptDetailsAttribute
	{
		private IntlText _intlText;

		public IntlConceptDetailsAttribute(string intlId, string intlDefaultText)
		{
			_intlText = new IntlText(intlId, intlDefaultText);
		}

		public override IntlText Details
		{
			get
			{
				return _intlText;
			}
		}
	}
}
