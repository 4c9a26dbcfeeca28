using System.Collections.Generic;

namespace Concept.Model {
	/// <summary> A view that responds to this interface contains an ordered list of conceptElement.
	/// </summary>
	public interface IChildrenView {
		/// <summary>
		/// Order of the returned elements is meaningful, as stated above.
		/// </summary>
		IEnumerable<ConceptElement> Children { get; }
	}
}
