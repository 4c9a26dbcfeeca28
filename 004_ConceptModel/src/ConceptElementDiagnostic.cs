/*
 * Defines the diagnostic levels of a concept element, and tags each level except Undefined with an
 * EnumImage attribute that names an image path.
 */
using Concept.Utils;

namespace Concept.Model {
	public enum ConceptElementDiagnostic{
		/// <summary>
		/// Undefined is zero, so a field left at its default value reads as Undefined rather than
		/// Ok, which takes the value 1.
		/// </summary>
		Undefined = 0,
		[EnumImage(typeof(ConceptElementDiagnostic), "Images/Diagnostic/DiagnosticOk.png")]
		Ok,
		[EnumImage(typeof(ConceptElementDiagnostic), "Images/Diagnostic/DiagnosticInfo.png")]
		Information,
		[EnumImage(typeof(ConceptElementDiagnostic), "Images/Diagnostic/DiagnosticWarning.png")]
		Warning,
		[EnumImage(typeof(ConceptElementDiagnostic), "Images/Diagnostic/DiagnosticError.png")]
		Error,
	}
}
