using Concept.Utils;

namespace Concept.Model {
	/// <summary> Diagnostic of a connection between nodes </summary>
	public enum ConceptLinkDiagnostic {
		/// <summary>
		/// Unlike ConceptElementDiagnostic, the zero default here is Ok.
		/// </summary>
		Ok = 0,
		Information, Warning, Error
	}
}
