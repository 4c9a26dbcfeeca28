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

        private void ModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshChildren();
        }

        /// <summary>
        /// Rebuilds Children in the container's order. A child element already shown keeps its
        /// node, so its expansion and selection survive a move; nodes of removed elements let go
        /// of their model.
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
