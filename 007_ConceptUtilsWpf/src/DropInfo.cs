using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Describes where a drag would land, built from each drag event together with the DragInfo
    /// recorded at mouse down.
    /// </summary>
    public class DropInfo
    {
        #region Constructors

        public DropInfo(object sender, DragEventArgs e, DragInfo dragInfo)
        {
            // Use the data stored in the drag data format if present, otherwise the whole IDataObject
            var format = DragDrop.DataFormat.Name;
            Data = e.Data.GetDataPresent(format) ? e.Data.GetData(format) : e.Data;
            DragInfo = dragInfo;

            VisualTarget = sender as UIElement;

            // Relative to the target, unlike DragInfo.DragStartPosition, so the two points cannot
            // be compared directly.
            DropPosition = e.GetPosition(VisualTarget);

            // For a target that is not an ItemsControl, InsertIndex stays 0, TargetCollection
            // stays null and the orientation keeps its default enum value.
            if (sender is ItemsControl) // Target control is an ItemsControl
            {
                var itemsControl = (ItemsControl)sender;
                VisualTargetOrientation = itemsControl.GetItemsPanelOrientation();

                // UIElement on which the cursor is hovering
                var itemContainer = itemsControl.GetItemContainerAt(DropPosition);

                // If UIElement is null, drop position is at end of list
                if (itemContainer != null)
                {
                    // Index, item and collection are read from the container's owning
                    // ItemsControl, which is what ItemContainerGenerator answers for.
                    var containerOwner = ItemsControl.ItemsControlFromItemContainer(itemContainer);

                    // Index of the item under the cursor
                    InsertIndex = containerOwner.ItemContainerGenerator.IndexFromContainer(itemContainer);

                    // Item where the drag ended
                    TargetItem = containerOwner.ItemContainerGenerator.ItemFromContainer(itemContainer);

                    // Collection that contains TargetItem
                    TargetCollection = containerOwner.ItemsSource ?? containerOwner.Items;

                    // UIElement of target item
                    VisualTargetItem = itemContainer;
                }
                else
                {
                    // collection is empty or cursor is below last item in ItemsControl

                    TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
                    // Items.Count also reflects a bound ItemsSource, so this appends after the
                    // last item: an empty list gives 0, and five items give 5.
                    InsertIndex = itemsControl.Items.Count;
                }
            }
        }

        #endregion

        #region Properties

        // Dragged data
        public object Data { get; private set; }

        /// <summary>
        /// The DragInfo passed to the constructor, stored without a null check.
        /// </summary>
        public DragInfo DragInfo { get; private set; }

        // Used to set what DropTargetAdorner will be used
        public Type DropTargetAdorner { get; set; }

        // Mouse position relative to target
        public Point DropPosition { get; private set; }

        // Specify what operations are allowed during a drag (copy, move, link...)
        public DragDropEffects Effects { get; set; }

        // Index where item will be inserted in collection
        public int InsertIndex { get; private set; }

        // Collection that the mouse is hovering over
        public IEnumerable TargetCollection { get; private set; }

        // Item that the mouse is hovering over (ItemsControl only)
        public object TargetItem { get; private set; }

        // Control that the mouse is hovering over.
        public UIElement VisualTarget { get; private set; }

        // UIElement on which the cursor is hovering (ItemsControl only)
        public UIElement VisualTargetItem { get; private set; }

        // Orientation of TargetItem's panel (ItemsControl only)
        public Orientation VisualTargetOrientation { get; private set; }

        #endregion
    }
}
