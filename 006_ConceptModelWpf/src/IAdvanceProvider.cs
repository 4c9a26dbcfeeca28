namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element that tells how far its work has gone, in percent.
    /// </summary>
    public interface IAdvanceProvider
    {
        double AdvancePercent { get; }
    }
}
