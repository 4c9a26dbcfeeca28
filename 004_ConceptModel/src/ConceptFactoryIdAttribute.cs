using System;

namespace Concept.Model
{
	/// <summary>
	/// Only classes take this; derived classes register with the same factory unless they declare
	/// their own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public class ConceptFactoryIdAttribute : Attribute
	{
		private string _factoryId;

		/// <summary>
		/// Creates a new instance of the <see cref="ConceptFactoryIdAttribute"/> class.
		/// </summary>
		public ConceptFactoryIdAttribute(string factoryId)
		{
			// The id is stored as given, with no check for null or empty.
			_factoryId = factoryId;
		}

		public string FactoryId
		{
			get
			{
				return _factoryId;
			}
		}
	}
}
