using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Node of ConceptTreeView2013 for one ConceptElement. Its children are the elements of the
    /// container that the tree shows (visible and of a displayed subject); they follow the
    /// container's collection changes.
    /// </summary>
    public class TreeViewModelConceptElement : BaseTreeViewModel
    {
        public TreeViewModelConceptElement(ConceptTreeView2013 conceptTreeView)
            : base(conceptTreeView)
        {
        }

        /// <summary>
        /// The model as a ConceptElement (null for the unseen outer node).
        /// </summary>
        public ConceptElement ConceptElement
        {
            get { return Model as ConceptElement; }
        }

        protected override void OnModelChanged(object oldValue, object newValue)
        {
            INotifyCollectionChanged oldCollection = oldValue as INotifyCollectionChanged;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= ModelCollectionChanged;
            INotifyCollectionChanged newCollection = newValue as INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += ModelCollectionChanged;
            RefreshChildren();
        }

        /// <summary>
        /// Each change is applied to Children node by node (an element added, removed or moved),
        /// so the other nodes, and the TreeView's selection, stay; any other change rebuilds them.
        /// </summary>
        private void ModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ConceptElement element in e.NewItems)
                        AddChild(element);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ConceptElement element in e.OldItems)
                        RemoveChild(element);
                    break;
                case NotifyCollectionChangedAction.Move:
                    foreach (ConceptElement element in e.NewItems)
                        MoveChild(element);
                    break;
                default:
                    RefreshChildren();
                    break;
            }
        }

        private TreeViewModelConceptElement ChildOf(ConceptElement element)
        {
            return Children.OfType<TreeViewModelConceptElement>().FirstOrDefault(node => node.Model == element);
        }

        /// <summary>
        /// Index in Children of the element's node: the number of other nodes whose elements come
        /// before it in the container.
        /// </summary>
        private int ChildIndex(ConceptElement element)
        {
            ConceptContainer container = (ConceptContainer)Model;
            int index = container.IndexOf(element);
            return Children.OfType<TreeViewModelConceptElement>().Count(node => node.Model != element && container.IndexOf(node.ConceptElement) < index);
        }

        private void AddChild(ConceptElement element)
        {
            if (element == null || !_parentConceptTreeView.IsConceptVisible(element) || !_parentConceptTreeView.HasAnySubjectDisplayed(element))
                return;
            TreeViewModelConceptElement child = new TreeViewModelConceptElement(_parentConceptTreeView);
            child.Model = element;
            Children.Insert(ChildIndex(element), child);
        }

        private void RemoveChild(ConceptElement element)
        {
            TreeViewModelConceptElement child = ChildOf(element);
            if (child != null)
            {
                Children.Remove(child);
                child.Release();
            }
        }

        private void MoveChild(ConceptElement element)
        {
            TreeViewModelConceptElement child = ChildOf(element);
            if (child != null)
            {
                int oldIndex = Children.IndexOf(child);
                int newIndex = ChildIndex(element);
                if (oldIndex != newIndex)
                    Children.Move(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Lets go of the model and of every node below, so none of them follows a container's
        /// collection changes any more (a mirror the tree has replaced).
        /// </summary>
        internal void Release()
        {
            Model = null;
            foreach (TreeViewModelConceptElement child in Children.OfType<TreeViewModelConceptElement>().ToList())
                child.Release();
        }

        /// <summary>
        /// Rebuilds Children in the container's order, when the model is set and on a Reset. A
        /// child element already shown keeps its node, so its expansion survives; the TreeView
        /// still takes the Reset as a removal of its items, so a selection below moves to this
        /// node. Nodes of removed elements let go of their model.
        /// </summary>
        private void RefreshChildren()
        {
            List<TreeViewModelConceptElement> previous = Children.OfType<TreeViewModelConceptElement>().ToList();
            Children.Clear();

            ConceptContainer container = Model as ConceptContainer;
            if (container != null)
            {
                foreach (ConceptElement element in container.ToList())
                {
                    if (!_parentConceptTreeView.IsConceptVisible(element) || !_parentConceptTreeView.HasAnySubjectDisplayed(element))
                        continue;
                    TreeViewModelConceptElement child = previous.FirstOrDefault(node => node.Model == element);
                    if (child != null)
                    {
                        previous.Remove(child);
                    }
                    else
                    {
                        child = new TreeViewModelConceptElement(_parentConceptTreeView);
                        child.Model = element;
                    }
                    Children.Add(child);
                }
            }

            foreach (TreeViewModelConceptElement removed in previous)
                removed.Model = null;
        }

        /// <summary>
        /// Selects the node of the model and expands its ancestors; false when the model is not
        /// below this node.
        /// </summary>
        public override bool ExpandToModel(object model)
        {
            if (Model == model)
            {
                IsSelected = true;
                return true;
            }
            foreach (BaseTreeViewModel child in Children)
            {
                if (child.ExpandToModel(model))
                {
                    IsExpanded = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expands this node and its descendants down to expandLevel levels (0 expands nothing).
        /// </summary>
        public override bool ExpandAll(uint expandLevel)
        {
            if (expandLevel == 0)
                return false;
            IsExpanded = true;
            foreach (BaseTreeViewModel child in Children)
                child.ExpandAll(expandLevel - 1);
            return true;
        }

        /// <summary>
        /// Collapses the nodes below collapseLevel levels; the first collapseLevel levels keep
        /// their state (0 collapses everything).
        /// </summary>
        public override bool CollapseAll(uint collapseLevel)
        {
            foreach (BaseTreeViewModel child in Children)
                child.CollapseAll(collapseLevel == 0 ? 0 : collapseLevel - 1);
            if (collapseLevel == 0)
                IsExpanded = false;
            return true;
        }
    }
}
