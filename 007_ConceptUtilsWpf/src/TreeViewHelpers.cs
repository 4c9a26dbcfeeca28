/*
 * Extension methods that walk a TreeView through each level's ItemContainerGenerator to select one
 * item, expand or collapse all items, or expand only the path to the selected item. Each walk only
 * reaches items whose containers already exist; ContainerFromItem returns null for ungenerated
 * containers, for example under collapsed or virtualized parents. CheckAllContainerItemsGeneration
 * forces that generation for levels that have not started, so it is meant to run before the other
 * walks when the tree has not yet been shown.
 */
namespace Concept.Utils.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public static class TreeViewHelpers
    {
        /// <summary>
        /// Selects next TreeViewItem in the specified TreeViewItem when such is found.
        /// </summary>
        /// <param name="treeView">TreeView to search in.</param>
        /// <param name="item">Item to be selected.</param>
        /// <returns>True if we found our item.</returns>
        public static Boolean SetSelectedItem(this TreeView treeView, object item)
        {
            return SetSelected(treeView, item);
        }

        /// <summary>
        /// Depth-first search that returns true at the first match. At each level, direct children
        /// are checked before any subtree is searched.
        /// </summary>
        private static Boolean SetSelected(ItemsControl itemsControl, object item)
        {
            if (itemsControl == null || item == null)
                return false;

            // When the item is found, it receives focus and then becomes selected.
            var treeViewItemControl = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (treeViewItemControl != null)
            {
                treeViewItemControl.Focus();
                treeViewItemControl.IsSelected = true;

                return true;
            }

            // Only children whose containers are items controls with items of their own are
            // searched further.
            if (itemsControl.Items.Count > 0)
                foreach (object control in itemsControl.Items)
                {
                    var subItemsControl = itemsControl.ItemContainerGenerator.ContainerFromItem(control) as ItemsControl;
                    if (subItemsControl != null && subItemsControl.Items.Count > 0)
                        if (SetSelected(subItemsControl, item))
                            return true;
                }

            return false;
        }

        public static void ExpandCollapseAllItems(this TreeView treeView, Boolean isExpanded)
        {
            foreach (object item in treeView.Items)
            {
                var treeViewItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem != null)
                {
                    treeViewItem.IsExpanded = isExpanded;
                    ExpandCollapseAllSubItems(treeViewItem, isExpanded);
                }
            }
        }

        /// <summary>
        /// Recursion stops at items without children or without generated containers, so deeper
        /// levels under an ungenerated container keep their state.
        /// </summary>
        private static void ExpandCollapseAllSubItems(TreeViewItem treeViewItem, Boolean isExpanded)
        {
            if ((treeViewItem != null) && (treeViewItem.Items.Count > 0))
                foreach (object item in treeViewItem.Items)
                {
                    var tvi = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                    if (tvi != null)
                    {
                        tvi.IsExpanded = isExpanded;
                        ExpandCollapseAllSubItems(tvi, isExpanded);
                    }
                }
        }

        /// <summary>
        /// Expands a top-level item only if its subtree leads to a selected item, and collapses the
        /// others it visits.
        /// </summary>
        public static void ExpandSelectedTreeViewItemPathOnly(this TreeView treeView)
        {
            foreach (object item in treeView.Items)
            {
                var treeViewItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem == null) continue;
                treeViewItem.IsExpanded = ExpandSubItemsSelectedTreeViewItemPathOnly(treeViewItem);
                // Stops at the first top-level item that was expanded; later top-level items keep
                // their current state.
                if (treeViewItem.IsExpanded) break;
            }
        }

        /// <summary>
        /// Returns whether this item lies on the path to a selected leaf and sets its IsExpanded to
        /// match.
        /// </summary>
        private static Boolean ExpandSubItemsSelectedTreeViewItemPathOnly(TreeViewItem treeViewItem)
        {
            if ((treeViewItem != null))
            {
                if (treeViewItem.Items.Count > 0)
                {
                    var hasToExpand = false;
                    foreach (object item in treeViewItem.Items)
                    {
                        var childItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        if (childItem != null)
                        {
                            childItem.IsExpanded = ExpandSubItemsSelectedTreeViewItemPathOnly(childItem);
                            // The |= operator does not stop early, so every sibling is visited and
                            // the ones off the path are collapsed too.
                            hasToExpand |= childItem.IsExpanded;
                        }
                    }
                    return (treeViewItem.IsExpanded = hasToExpand);
                }
                // An item without children reports its own selection. For an item with children,
                // only its children decide the result.
                return treeViewItem.IsSelected;
            }

            return false;
        }

        /// <summary>
        /// Check to see if we need to keep the generation of our items, (Wait until all the containers have been generated).
        /// </summary>
        public static void CheckAllContainerItemsGeneration(this TreeView treeView)
        {
            VisualTreeHelpers.FindFirstChild<VirtualizingStackPanel>(treeView);
            foreach (object item in treeView.Items)
            {
                var treeViewItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                CheckItemsContainerGeneration(treeViewItem);
            }
        }

        /// <summary>
        /// Generates containers for one item's children and then recurses into each generated
        /// child. Levels whose generator has already started are left alone.
        /// </summary>
        private static void CheckItemsContainerGeneration(TreeViewItem treeViewItem)
        {
            if (treeViewItem == null || treeViewItem.ItemContainerGenerator.Status != GeneratorStatus.NotStarted) return;

            IItemContainerGenerator containerGenerator = treeViewItem.ItemContainerGenerator;
            // Generation starts at index 0 and runs forward. The true argument allows starting on
            // an item that is already realized, and disposing the batch ends generation.
            var generatorPosition = containerGenerator.GeneratorPositionFromIndex(0);
            using (containerGenerator.StartAt(generatorPosition, GeneratorDirection.Forward, true))
            {
                foreach (object item in treeViewItem.Items)
                {
                    // Each container must be prepared after it is generated so that it receives
                    // its item and styles before its own children are generated.
                    DependencyObject treeViewItemInside = containerGenerator.GenerateNext();
                    containerGenerator.PrepareItemContainer(treeViewItemInside);

                    var treeViewItemContainer1 = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                    CheckItemsContainerGeneration(treeViewItemContainer1);
                }
            }
        }
    }
}
