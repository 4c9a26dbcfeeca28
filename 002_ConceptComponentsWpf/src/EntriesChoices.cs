/*
 * Two choices, HighestPriority and LastEntry, with explicit values zero and one.
 */
namespace Concept.Components.Wpf
{
	public enum EntriesChoices
	{
		HighestPriority = 0,
		LastEntry = 1,
	}
}
