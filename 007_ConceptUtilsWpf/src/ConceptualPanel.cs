using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Panel whose children get no logical parent from it: the children collection is created
    /// without one, and each child added or removed is handed to OnChildAdded / OnChildRemoved,
    /// where a derived panel decides how to own it.
    /// </summary>
    public abstract class ConceptualPanel : Panel
    {
        protected override UIElementCollection CreateUIElementCollection(FrameworkElement logicalParent)
        {
            return base.CreateUIElementCollection(null);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualAdded is UIElement)
            {
                OnChildAdded((UIElement)visualAdded);
            }
            if (visualRemoved is UIElement)
            {
                OnChildRemoved((UIElement)visualRemoved);
            }
        }

        protected virtual void OnChildAdded(UIElement child)
        {
        }

        protected virtual void OnChildRemoved(UIElement child)
        {
        }
    }
}
