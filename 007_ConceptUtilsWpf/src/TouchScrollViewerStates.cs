/*
 * Internal three-state enum: Normal (0), DetectingMove, then Moving.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	internal enum TouchScrollViewerStates
	{
		Normal,
		DetectingMove,
		Moving
	}
}
