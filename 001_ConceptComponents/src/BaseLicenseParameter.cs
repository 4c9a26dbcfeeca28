using System.ComponentModel;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// License parameters base class that define how a license will be validated.
	/// </summary>
	public abstract class BaseLicenseParameter : ConceptComponent
	{
		/// <summary>
		/// Gets the license.
		/// </summary>
		/// 
		/// <value>
		/// The license.
		/// </value>
		public abstract BaseLicense License { get; }
	}
}
