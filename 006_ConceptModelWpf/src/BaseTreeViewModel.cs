/*
 * Abstract node of a view-model tree that mirrors a model for a WPF tree view. Each node holds an
 * arbitrary model object, an observable child collection, and selection and expansion flags, and
 * each change is announced through PropertyChanged for bindings. When a node becomes selected it
 * registers itself with its owning ConceptTreeView2013, and the tree deselects the previous node
 * and publishes the new model. Subclasses react through the three virtual hooks, which run before
 * the notification is raised, and they implement the search, expand and collapse walks over the
 * children.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace Concept.Model.Wpf
{
    public abstract class BaseTreeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The owning tree, stored once by the constructor. IsSelected dereferences it whenever a
        /// node becomes selected, so it must be non-null before that happens.
        /// </summary>
        protected ConceptTreeView2013 _parentConceptTreeView;

        #region Children property
        public const string ChildrenPropertyName = "Children";
        private ObservableCollection<BaseTreeViewModel> _children;
        public ObservableCollection<BaseTreeViewModel> Children
        {
            get { return _children; }

            // Only the constructor assigns this collection, so the instance that views bind to
            // stays the same for the node's lifetime. Changes in membership arrive through the
            // collection's own notifications.
            private set
            {
                if (_children != value)
                {
                    _children = value;
                    DoPropertyChanged(ChildrenPropertyName);
                }
            }
        }
        #endregion

        #region Parent
        public BaseTreeViewModel Parent { get; private set; }

        /// <summary>
        /// The tree the node belongs to (its context menu reads the tree's IsReadOnly).
        /// </summary>
        public ConceptTreeView2013 ConceptTreeView
        {
            get { return _parentConceptTreeView; }
        }
        #endregion

        #region ConceptElement property
        public const string ModelPropertyName = "Model";
        private object _model;
        public object Model
        {
            get { return _model; }

            set
            {
                // This is a reference comparison on object. A distinct but equal instance, or a
                // freshly boxed value, still counts as a change and runs the hook.
                if (_model != value)
                {
                    object oldValue = _model;
                    _model = value;
                    // The hook runs before PropertyChanged, so a subclass can rebuild its state
                    // from the new model before bindings read Model again.
                    OnModelChanged(oldValue, _model);
                    DoPropertyChanged(ModelPropertyName);
                }
            }
        }

        protected virtual void OnModelChanged(object oldValue, object newValue)
        {
        }
        #endregion

        #region IsSelected property
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Only the switch to true is reported to the tree. The tree's setter then
                    // clears the previously selected node, and that node's switch to false stays
                    // local.
                    if (_isSelected)
                    {
                        _parentConceptTreeView.SelectedTreeViewModel = this;
                    }
                    OnIsSelectedChanged();
                    DoPropertyChanged(IsSelectedPropertyName);
                }
            }
        }

        protected virtual void OnIsSelectedChanged()
        {
        }
        #endregion

        #region IsExpanded property
        public const string IsExpandedPropertyName = "IsExpanded";
        private bool _isExpanded;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnIsExpandedChanged();
                    DoPropertyChanged(IsExpandedPropertyName);
                }
            }
        }

        protected virtual void OnIsExpandedChanged()
        {
        }
        #endregion

        #region .ctor
        public BaseTreeViewModel(ConceptTreeView2013 conceptTreeView)
        {
            Children = new ObservableCollection<BaseTreeViewModel>();
            _parentConceptTreeView = conceptTreeView;
        }
        #endregion

        public abstract bool ExpandToModel(object model);

        /// <summary>
        /// The tree passes its ExpandLevel here, which defaults to UInt32.MaxValue, and passes its
        /// CollapseLevel to CollapseAll, which defaults to 0.
        /// </summary>
        public abstract bool ExpandAll(uint expandLevel);

        public abstract bool CollapseAll(uint collapseLevel);

        #region << INotifyPropertyChanged Members >>

        public event PropertyChangedEventHandler PropertyChanged;

        protected void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
