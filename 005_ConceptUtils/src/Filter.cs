/*
 * Delegates for filter events and for predicates that accept or reject an item.
 */
namespace Concept.Utils
{
    public delegate void FilterEvent<T>(object sender, FilterEventArgs<T> e);
    public delegate bool Filter<T>(T item);
}
