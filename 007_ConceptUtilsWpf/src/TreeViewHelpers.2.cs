using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Extends the TreeView behavior to select, expand and collapse its items.
	/// </summary>
	public static class TreeViewHelpers
	{
		/// <summary>
		/// Simply set the given item as selected in a TreeView
		/// </summary>
		/// <param name="treeView">The tree view to set the selection.</param>
		/// <param name="item">The item to select.</param>
		/// <returns></returns>
		public static bool SetSelectedItem(this TreeView treeView, object item)
		{
			// Returns true once a container holding the item is found and selected, false if none
			// is found.
			return TreeViewHelpers.SetSelected(treeView, item);
		}

		/// <summary>
		/// Sets the selected element of an ItemsControl if exists.
		/// </summary>
		/// <param name="itemsControl">The parent to check.</param>
		/// <param name="item">Selects the item to select in the whole ItemsControl which is a TreeView.</param>
		/// <returns></returns>
		private static bool SetSelected(ItemsControl itemsControl, object item)
		{
			if (itemsControl == null || item == null)
				return false;

			// ContainerFromItem gives null for items whose container has not been generated, so
			// only generated branches are searched.
			TreeViewItem viewItem = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			if (viewItem != null)
			{
				viewItem.Focus();
				// The assignment yields true, so a found container always reports success.
				return viewItem.IsSelected = true;
			}
			else
			{
				// Direct children are checked before descending, and the search stops at the first
				// match. An item present in several places is selected where it is first reached.
				if (itemsControl.Items.Count != 0)
					foreach (Object obj in itemsControl.Items)
					{
						ItemsControl itemsControlMore = itemsControl.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
						// Leaves and ungenerated containers are skipped before recursing.
						if (itemsControlMore != null && itemsControlMore.Items.Count > 0 && SetSelected(itemsControlMore, item))
							return true;
					}
				return false;
			}
		}

		/// <summary>
		/// Expand or collapse all items in the TreeView.
		/// </summary>
		/// <param name="treeView">The tree view to expand all items.</param>
		/// <param name="isExpanded">Allows to expand or collapse all items.</param>
		public static void ExpandCollapseAllItems(this TreeView treeView, bool isExpanded)
		{
			// A root item without a generated container is skipped together with its whole
			// subtree.
			foreach (object item in treeView.Items)
			{
				TreeViewItem treeViewItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

				if (treeViewItem != null)
				{
					// The item is expanded or collapsed before its children are visited.
					treeViewItem.IsExpanded = isExpanded;
					ExpandCollapseAllSubItems(treeViewItem, isExpanded);
				}
			}
		}

		/// <summary>
		/// Expand or collapse all subItems only (not the given item)
		/// </summary>
		/// <param name="treeViewItem">The treeViewItem to expand / collapse below.</param>
		/// <param name="isExpanded">Allows to expand or collapse all items.</param>
		private static void ExpandCollapseAllSubItems(TreeViewItem treeViewItem, bool isExpanded)
		{
			// Only containers already generated are changed. The given item's own IsExpanded is
			// left as it is.
			if (treeViewItem != null && treeViewItem.Items.Count != 0)
			{
				foreach (Object item in treeViewItem.Items)
				{
					TreeViewItem itemContainer = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
					if (itemContainer != null)
					{
						itemContainer.IsExpanded = isExpanded;
						ExpandCollapseAllSubItems(itemContainer, isExpanded);
					}
				}
			}
		}

		/// <summary>
		/// Expand an item in the TreeView only if it contains the selected item.
		/// When all items are loaded, all selected item is a leaf (no item below).
		/// </summary>
		/// <param name="treeView">The TreeView.</param>
		public static void ExpandSelectedTreeViewItemPathOnly(this TreeView treeView)
		{
			foreach (Object item in treeView.Items)
			{
				TreeViewItem treeViewItem = treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
				if (treeViewItem == null)
					continue;
				treeViewItem.IsExpanded = ExpandSubItemsSelectedTreeViewItemPathOnly(treeViewItem);
				// Stops at the first root branch holding the selection; later root items are left
				// as they are.
				if (treeViewItem.IsExpanded)
				{
					// There is only one item in the root of a TreeView
					break;
				}
			}
		}

		/// <summary>
		/// Expand an item in the TreeView only if it contains the selected item.
		/// When all items are loaded, all selected item is a leaf (no item below).
		/// This method is recursive!
		/// </summary>
		/// <param name="treeViewItem">The treeViewItem to expand / collapse below.</param>
		/// <returns></returns>
		private static bool ExpandSubItemsSelectedTreeViewItemPathOnly(TreeViewItem treeViewItem)
		{
			if (treeViewItem != null)
			{
				if (treeViewItem.Items.Count != 0)
				{
					bool isAnyItemSelected = false;
					TreeViewItem itemContainer;
					foreach (Object item in treeViewItem.Items)
					{
						itemContainer = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
						if (itemContainer != null)
						{
							// Depth first: a child is expanded only if its subtree holds the
							// selected leaf. Every other branch is collapsed.
							itemContainer.IsExpanded = ExpandSubItemsSelectedTreeViewItemPathOnly(itemContainer);
							// |= keeps scanning the remaining siblings, so branches after the
							// match are collapsed too.
							isAnyItemSelected |= itemContainer.IsExpanded;
						}
					}
					// A selected item that has children counts only through its children, not
					// through its own IsSelected.
					return treeViewItem.IsExpanded = isAnyItemSelected;
				}
				else
					return treeViewItem.IsSelected;
			}
			return false;
		}

		/// <summary>
		/// When ItemsSource is updated, then all ContainerItems must be correctly generated and commited in the VisualTree.
		/// So to check this, all containers should be explored. 
		/// </summary>
		/// <param name="treeView">The TreeView to check</param>
		public static void CheckAllContainerItemsGeneration(this TreeView treeView)
		{
			VirtualizingStackPanel virtualizingPanel = null;
			// Find the Virtualized StackPanel which containes the items. At this point, there should be items there...
			virtualizingPanel = VisualTreeHelpers.FindFirstChild<VirtualizingStackPanel>(treeView);
			// Each root item's container is checked, and generation descends from there.
			foreach (Object item in treeView.Items)
				CheckItemsContainerGeneration(treeView.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem);
		}

		/// <summary>
		/// Forces generation of child containers for an item whose generator has not started, then
		/// recurses into each new child. A subtree whose generator has already started is not
		/// descended into.
		/// </summary>
		private static void CheckItemsContainerGeneration(TreeViewItem treeViewItem)
		{
			if (treeViewItem != null && treeViewItem.ItemContainerGenerator.Status == GeneratorStatus.NotStarted)
			{
				IItemContainerGenerator generator = treeViewItem.ItemContainerGenerator;
				// Index 0 with Forward direction starts generation at the first child.
				GeneratorPosition position = generator.GeneratorPositionFromIndex(0);
				// StartAt returns a scope that must be disposed to end the generation batch, so
				// GenerateNext is only valid inside this using block.
				using (generator.StartAt(position, GeneratorDirection.Forward, true))
				{
					foreach (Object item in treeViewItem.Items)
					{
						DependencyObject o = generator.GenerateNext();
						// PrepareItemContainer applies the item's template and style to the new
						// container. The container is not added to any panel here.
						generator.PrepareItemContainer(o);
						// Looks up the container just generated by its item. It is null if
						// generation did not map it, and the recursive call then returns.
						CheckItemsContainerGeneration(treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem);
					}
				}
			}
		}
	}
}
