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
		/// <summary> Marks an element as serialized with its parent (as it is by default).</summary>
		Serialized = 0x0004,
		/// <summary> The element is switched off (e.g. the signature of an unsigned licence).</summary>
		Disabled = 0x0008,
	}
}
