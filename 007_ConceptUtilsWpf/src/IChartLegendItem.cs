using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Source of a <see cref="ChartLegendItem"/>, which binds to these properties by name.
    /// </summary>
    public interface IChartLegendItem
    {
        string Title { get; }
        string ToolTipText { get; }
        Brush Brush { get; }
    }
}
