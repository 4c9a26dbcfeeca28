namespace Concept.Utils
{
	/// <summary>
	/// Represents warning severity.
	/// </summary>
	public enum WarningSeverity
	{
		/// <summary>
		/// Represents an absence of warning.
		/// </summary>
		None,
		/// <summary>
		/// Represents a message of information.
		/// </summary>
		Informational,
		/// <summary>
		/// Represents a warning that is serious.
		/// </summary>
		Serious,
		/// <summary>
		/// Represents a critical warning.
		/// </summary>
		Critical
	}
}
