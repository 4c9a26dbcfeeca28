/*
 * Two login modes, Graphical and Textual, numbered 0 and 1 by default.
 */
using System.Windows;

namespace Concept.Components.Wpf
{
	public enum LoginMode
	{
		Graphical,
		Textual,
	}
}
