/*
 * Keeps the logical tree in step with the panel's children and reports each change to the
 * OnLogicalChildrenChanged hook.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public abstract class LogicalPanel : ConceptualPanel
    {
        protected sealed override void OnChildAdded(UIElement child)
        {
            // A child is adopted only if it has no logical parent, because an element can have
            // just one; removal detaches only children this panel owns.
            if (LogicalTreeHelper.GetParent(child) == null)
                AddLogicalChild(child);
            OnLogicalChildrenChanged(child, null);
        }

        protected sealed override void OnChildRemoved(UIElement child)
        {
            if (LogicalTreeHelper.GetParent(child) == this)
                RemoveLogicalChild(child);
            OnLogicalChildrenChanged(null, child);
        }

        protected virtual void OnLogicalChildrenChanged(UIElement childAdded, UIElement childRemoved)
        {
        }
    }
}
