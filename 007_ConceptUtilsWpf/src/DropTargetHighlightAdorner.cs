/*
 * Outlines the item container under the cursor with a 2-pixel rounded rectangle in the system
 * highlight color, redrawn each time DragDrop hands it a new DropInfo.
 */
using System.Windows;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Draws a rectangle around the item under the cursor (DropInfo.VisualTargetItem).
    /// </summary>
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            UIElement item = DropInfo != null ? DropInfo.VisualTargetItem : null;
            // Hidden items and items outside the adorned element draw nothing; TransformToAncestor
            // throws for a non-ancestor.
            if (item != null && item.IsVisible && AdornedElement.IsAncestorOf(item))
            {
                // Maps the item's own rectangle into the adorned element's coordinates, where the
                // adorner draws.
                Rect bounds = item.TransformToAncestor(AdornedElement).TransformBounds(new Rect(item.RenderSize));
                drawingContext.DrawRoundedRectangle(null, new Pen(SystemColors.HighlightBrush, 2), bounds, 2, 2);
            }
        }
    }
}
