using System;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Adorners an <see cref="IDropTarget"/> can choose in DragOver (DropInfo.DropTargetAdorner).
    /// </summary>
    public static class DropTargetAdorners
    {
        /// <summary>Outlines the item under the cursor.</summary>
        public static Type Highlight
        {
            get { return typeof(DropTargetHighlightAdorner); }
        }
    }
}
