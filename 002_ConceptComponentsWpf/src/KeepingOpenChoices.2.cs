/*
 * Two options: keep something open or dispose of it.
 */
namespace Concept.Components.Wpf
{
    public enum KeepingOpenChoices
    {
        KeepOpen,
        Dispose
    }
}
