namespace Concept.Utils.Wpf
{
    /// <summary>
    /// A transition that a swipe can drive; the direction tells which swipe axis it follows.
    /// </summary>
    public interface ITouchTransition
    {
        TouchResponsiveDirection TouchResponsiveDirection { get; }
    }
}
