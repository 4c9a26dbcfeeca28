/*
 * Three choices, KeepOpen, Dispose and FullKeep, numbered 0 to 2 by default.
 */
namespace Concept.Components.Wpf
{
	public enum KeepingOpenChoices
	{
		KeepOpen,
		Dispose,
		FullKeep,
	}
}
