using System.Collections.ObjectModel;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// A file system element that holds other ones (the drives of the computer, the sub folders of
    /// a folder, the shares of a server).
    /// </summary>
    public class FileSystemComponentList : FileSystemComponent
    {
        private readonly ObservableCollection<FileSystemComponent> _childrenComponents = new ObservableCollection<FileSystemComponent>();

        /// <summary>
        /// The children found by the last RefreshChildren.
        /// </summary>
        public ObservableCollection<FileSystemComponent> ChildrenComponents
        {
            get { return _childrenComponents; }
        }

        public void Add(FileSystemComponent component)
        {
            ChildrenComponents.Add(component);
        }

        /// <summary>
        /// Empties the children; derived classes then add what they find.
        /// </summary>
        public override bool RefreshChildren()
        {
            ChildrenComponents.Clear();
            return base.RefreshChildren();
        }
    }
}
