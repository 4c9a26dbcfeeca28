using System;

namespace Concept.Model {
	/// <summary>
	/// Values are bit flags and can be combined. Zero means no options.
	/// </summary>
	[Flags]
	public enum ConceptOptions {
		/// <summary>
		/// Each new option needs a distinct power of two.
		/// </summary>
		NotSerialized = 0x0001,
		/// <summary> This option is used for a tool that must be context free.</summary>
		NotSpecificNodeNeeded = 0x0002,
	}
}
