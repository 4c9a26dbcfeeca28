/*
 * Enumerates two choices: highest priority or last entry.
 */
namespace Concept.Components.Wpf
{
    public enum EntriesChoices
    {
        HighestPriority,
        LastEntry
    }
}
