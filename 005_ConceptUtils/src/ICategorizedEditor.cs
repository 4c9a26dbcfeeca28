/*
 * Editor contract that exposes a localized category text through its Category property.
 */
namespace Concept.Utils
{
    public interface ICategorizedEditor
    {
        IntlText Category { get; }
    }
}
