/*
 * Flags enum of power-of-two buttons combinable, e.g. Yes | No = 6.
 */
using System;

namespace Concept.Utils.Wpf
{
	[Flags]
	public enum TaskDialogButtons
	{
		Ok = 1,
		Yes = 2,
		No = 4,
		Cancel = 8,
		Retry = 16,
		Close = 32
	}
}
