using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Item container and items panel look-ups that <see cref="DragInfo"/> and
    /// <see cref="DropInfo"/> use to find what is under the mouse.
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// The innermost item container (ListBoxItem, TreeViewItem...) of the control that holds
        /// child, or null when child is not inside one.
        /// </summary>
        public static UIElement GetItemContainer(this ItemsControl itemsControl, UIElement child)
        {
            return GetItemContainer(itemsControl, (DependencyObject)child);
        }

        /// <summary>
        /// The innermost item container under the position (relative to the control), or null.
        /// </summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position)
        {
            HitTestResult hit = VisualTreeHelper.HitTest(itemsControl, position);
            return hit != null ? GetItemContainer(itemsControl, hit.VisualHit) : null;
        }

        /// <summary>
        /// Orientation of the panel that hosts the items: that of a StackPanel,
        /// VirtualizingStackPanel or WrapPanel, Vertical for any other panel.
        /// </summary>
        public static Orientation GetItemsPanelOrientation(this ItemsControl itemsControl)
        {
            Panel itemsHost = FindItemsHost(itemsControl);
            if (itemsHost is StackPanel)
            {
                return ((StackPanel)itemsHost).Orientation;
            }
            if (itemsHost is VirtualizingStackPanel)
            {
                return ((VirtualizingStackPanel)itemsHost).Orientation;
            }
            if (itemsHost is WrapPanel)
            {
                return ((WrapPanel)itemsHost).Orientation;
            }
            return Orientation.Vertical;
        }

        private static UIElement GetItemContainer(ItemsControl itemsControl, DependencyObject element)
        {
            while (element != null && element != itemsControl)
            {
                if (element is UIElement && ItemsControl.ItemsControlFromItemContainer(element) != null)
                {
                    return (UIElement)element;
                }
                element = VisualTreeHelpers.GetVisualParent(element);
            }
            return null;
        }

        /// <summary>The first panel marked IsItemsHost below the control, breadth first.</summary>
        private static Panel FindItemsHost(DependencyObject root)
        {
            var pending = new System.Collections.Generic.Queue<DependencyObject>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                Panel panel = current as Panel;
                if (panel != null && panel.IsItemsHost)
                {
                    return panel;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    pending.Enqueue(VisualTreeHelper.GetChild(current, i));
                }
            }
            return null;
        }
    }
}
