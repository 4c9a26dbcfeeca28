/*
 * Two login modes: graphical or textual.
 */
namespace Concept.Components.Wpf
{
    public enum LoginMode
    {
        Graphical,
        Textual
    }
}
