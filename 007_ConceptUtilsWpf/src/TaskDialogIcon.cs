namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Each value is a fixed system icon identifier, not an ordinal, so order does not matter but
	/// the numbers must stay.
	/// </summary>
	public enum TaskDialogIcon
	{
		// IDI_WARNING = IDI_EXCLAMATION !!!
		Warning = 65535, // IDI_WARNING - don't change this!
		Error = 65534, // IDI_ERROR - don't change this!
		Information = 65533, // IDI_INFORMATION - don't change this!
		Shield = 65532 // IDI_SHIELD - don't change this!
	}
}
