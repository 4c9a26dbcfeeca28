using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// An item of a <see cref="NavigationControlV2"/> that gives its own, translated, menu entry.
    /// </summary>
    public interface IControlInfoProviderV2
    {
        IntlText MenuTitle { get; }
        ImageSource MenuImageSource { get; }
        IntlText MenuCategory { get; }
    }
}
