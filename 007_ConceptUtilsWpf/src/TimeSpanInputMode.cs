namespace Concept.Utils.Wpf
{
	/// <summary>
	/// All is 0, so an unset value shows every editor.
	/// </summary>
	public enum TimeSpanInputMode
	{
		/// <summary>
		/// Editor shows the time in 5 Editors: Days, Hours, Minutes, Seconds, Milliseconds.
		/// </summary>
		All,

		/// <summary>
		/// Editor shows the time in 1 Editor with days only
		/// </summary>
		Days,

		/// <summary>
		/// Editor shows the time in 1 Editor with hours only
		/// </summary>
		Hours,

		/// <summary>
		/// Editor shows the time in 1 Editor with minutes only
		/// </summary>
		Minutes,

		/// <summary>
		/// Editor shows the time in 1 Editor with seconds only
		/// </summary>
		Seconds,

		/// <summary>
		/// Editor shows the time in 1 Editor with milliseconds only
		/// </summary>
		Milliseconds
	}
}
