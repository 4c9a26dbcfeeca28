namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Handles drops on an element with <see cref="DragDrop"/>.IsDropTarget: DragOver sets
    /// DropInfo.Effects (None refuses the drop) and may choose a DropTargetAdorner; Drop does the
    /// work.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void DragLeave(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }
}
