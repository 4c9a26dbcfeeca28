using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Snapshot of a drag taken at mouse down. Item details are filled only when the press lands
    /// inside an item container of an ItemsControl.
    /// </summary>
    public class DragInfo
    {
        #region Constructors

        public DragInfo(object sender, MouseButtonEventArgs e)
        {
            // Passing null measures from the window root, not the sender, so later mouse positions
            // must use the same reference to measure drag distance.
            DragStartPosition = e.GetPosition(null);
            Effects = DragDropEffects.None;
            MouseButton = e.ChangedButton;
            VisualSource = sender as UIElement;

            // For any other sender, or a press outside every container, SourceCollection and
            // SourceItem stay null.
            if (sender is ItemsControl)
            {
                var itemContanier = ((ItemsControl)sender).GetItemContainer(e.OriginalSource as UIElement);

                if (itemContanier != null)
                {
                    var itemsControl = ItemsControl.ItemsControlFromItemContainer(itemContanier);

                    // ItemsSource when the list is bound; otherwise the Items collection that was
                    // filled directly.
                    SourceCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                    SourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(itemContanier);
                }
            }
        }
        #endregion

        #region Properties

        // User data from IDragSource
        public object Data { get; set; }

        // Starting position of the drag. This is the position where MouseDown occurs 
        public Point DragStartPosition { get; private set; }

        // Specify what operations can be performed during a drag (copy, move, link...)
        public DragDropEffects Effects { get; set; }

        // Mouse button that initiated the drag
        public MouseButton MouseButton { get; private set; }

        // Control from which the drag has been initiated (can be ItemsControl or UIElement)
        public UIElement VisualSource { get; private set; }

        // Collection that contains SourceItem (ItemsControl only)
        public IEnumerable SourceCollection { get; private set; }

        // Item where the drag has been initiated (ItemsControl only)
        public object SourceItem { get; private set; }

        #endregion
    }
}
