namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Marks a transition that wraps around: after the last item comes the first again.
    /// </summary>
    public interface ICyclicTransition
    {
    }
}
