/*
 * Abstract chart component that exposes a read-only Key and Value pair.
 */
namespace Concept.Utils.Wpf
{
    public abstract class KeyValueProvider: ChartComponent 
    {
        public abstract object Key { get; }
        public abstract object Value { get; }
    }
}
