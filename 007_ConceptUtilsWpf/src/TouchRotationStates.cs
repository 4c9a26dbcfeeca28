/*
 * Three states in order: None (0), DetectingRotation, then Rotating.
 */
namespace Concept.Utils.Wpf
{
	public enum TouchRotationStates
	{
		None,
		DetectingRotation,
		Rotating,
	}
}
