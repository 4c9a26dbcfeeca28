/*
 * Three states in order: None (0), DetectingMove, then Moving.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	public enum TouchMoveStates
	{
		None,
		DetectingMove,
		Moving,

	}
}
