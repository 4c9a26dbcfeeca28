/*
 * Four directions, with None as 0 so the default responds nowhere.
 */
namespace Concept.Utils.Wpf
{
	public enum TouchResponsiveDirection
	{
		None,
		Horizontal,
		Vertical,
		Both
	}
}
