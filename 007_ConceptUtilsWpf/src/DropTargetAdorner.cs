using System.Windows;
using System.Windows.Documents;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Base of the adorners shown on a drop target while something is dragged over it. A derived
    /// adorner takes the same constructor arguments, since <see cref="DragDrop"/> creates it from
    /// its type.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }

        /// <summary>The drop the adorner shows; replaced on every DragOver.</summary>
        public DropInfo DropInfo { get; set; }
    }
}
