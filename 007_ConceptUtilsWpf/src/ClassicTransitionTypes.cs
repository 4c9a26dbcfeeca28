namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Ready-made transitions that <see cref="MultiContentDisplayer"/> and
    /// <see cref="NavigationControl"/> build from a name.
    /// </summary>
    public enum ClassicTransitionTypes
    {
        SlideLeftRight,
        SlideUpDown,
        Fade,
        RotationSlideLeftRight,
        RotationSlideUpDown,
        SwitchOnBottom,
        SwitchOnTop,
        SwitchOnLeft,
        SwitchOnRight
    }
}
