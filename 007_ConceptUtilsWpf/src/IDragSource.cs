namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Handles the start of a drag from an element with <see cref="DragDrop"/>.IsDragSource: StartDrag
    /// sets DragInfo.Data and Effects (no drag without both), Dropped is told where it went.
    /// </summary>
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
        void Dropped(DropInfo dropInfo);
    }
}
