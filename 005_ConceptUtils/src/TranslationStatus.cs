/*
 * Ordered translation coverage levels, from undefined and none up to all.
 */
namespace Concept.Utils
{
    public enum TranslationStatus
    {
        UnDefined,
        None,
        Low,
        Half,
        High,
        All
    }
}
