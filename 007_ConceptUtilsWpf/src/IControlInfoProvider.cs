using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// An item of a <see cref="NavigationControl"/> that gives its own menu entry.
    /// </summary>
    public interface IControlInfoProvider
    {
        string MenuTitle { get; }
        ImageSource MenuImageSource { get; }
        IntlText MenuCategory { get; }
    }
}
