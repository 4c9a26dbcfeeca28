namespace Concept.Model.Wpf
{
    /// <summary>
    /// An element of the file system shown by the file explorer (a drive, a folder, a share).
    /// Selecting it in the explorer refreshes its children first.
    /// </summary>
    public abstract class FileSystemComponent : ConceptElement
    {
        /// <summary>
        /// Reloads the children from the file system. False means the element cannot be browsed
        /// now, and the explorer keeps its current selection.
        /// </summary>
        public virtual bool RefreshChildren()
        {
            return true;
        }
    }
}
