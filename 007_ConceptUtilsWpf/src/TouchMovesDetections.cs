/*
 * Three detection axes; Horizontal is 0, so it is the default.
 */
namespace Concept.Utils.Wpf
{
	public enum TouchMovesDetections
	{
		Horizontal,
		Vertical,
		Both
	}
}
