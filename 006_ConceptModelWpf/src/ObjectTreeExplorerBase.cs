using System.Collections.Generic;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Provide various involved functionnalies in a object explorer.
    /// </summary>
    public abstract class ObjectTreeExplorerBase : ControlNotifyPropertyChanged
    {
        public const string SelectedItemPropertyName = "SelectedItem";

        #region SelectedItem property

        /// <summary>
        /// The currently selected item.
        /// </summary>
        private ConceptElement _selectedItem = null;
        public ConceptElement SelectedItem
        {
            get { return _selectedItem; }
            // Records the item being left on the history stack, except during a back navigation. A
            // null previous item is never recorded, and setting the same item again neither
            // records nor raises a change.
            protected set
            {
                if (_selectedItem != value)
                {
                    if (null != _selectedItem)
                    {
                        // Record the elements in the previous items stack.
                        if (!this._isPrevious)
                            PreviousItems.Push(_selectedItem);
                    }
                    _selectedItem = value;
                    DoPropertyChanged(SelectedItemPropertyName);
                }
            }
        }
        #endregion SelectedItem property

        #region CommandSelectItem

        // Provides a command for selecting an item in the tree, hence navigating in the explorer.
        private WpfCommand _commandSelectItem = null;
        public WpfCommand CommandSelectItem
        {
            get
            {
                if (null == _commandSelectItem)
                {
                    _commandSelectItem = new WpfCommand();
                    // Execution: Set the selected item to current item selected in the "items" control.
                    _commandSelectItem.Executed += (sender, e) => SelectItem(e.Value as ConceptElement);
                    // Selection is refused when the derived class's CanSelectItem returns false.
                    _commandSelectItem.CanExecuteChecking += (sender, e) => e.Cancel = !CanSelectItem(e.Parameter as ConceptElement);
                }
                return _commandSelectItem;
            }
        }
        protected abstract bool CanSelectItem(ConceptElement item);
        protected abstract void SelectItem(ConceptElement item);

        #endregion CommandSelectItem

        #region CommandBrowseBack

        /// <summary>
        /// Provides a command for browse back, hence selecting the previously selected item.
        /// </summary>
        private WpfCommand _commandBrowseBack = null;
        // To ability to come back to previous item.
        protected Stack<ConceptElement> PreviousItems;
        // Indicate that item to set is a previous one.
        private bool _isPrevious = false;
        public WpfCommand CommandBrowseBack
        {
            get
            {
                if (null == _commandBrowseBack)
                {
                    _commandBrowseBack = new WpfCommand();
                    _commandBrowseBack.Executed += (sender, e) =>
                                                    {
                                                        // The flag stops the setter from pushing the item
                                                        // being left. Without it, Back would push the
                                                        // current item and the next Back would just return
                                                        // to it, so the history never shrinks.
                                                        _isPrevious = true;
                                                        if (this.PreviousItems.Count > 0)
                                                            SelectItem(this.PreviousItems.Pop());
                                                        // Cleared again so that ordinary selections record
                                                        // history once more.
                                                        _isPrevious = false;
                                                    };
                    // Back is disabled while the history is empty.
                    _commandBrowseBack.CanExecuteChecking += (sender, e) => e.Cancel = this.PreviousItems.Count == 0;
                }
                return _commandBrowseBack;
            }
        }

        #endregion CommandBrowseBack

        #region CommandBrowseHome

        /// <summary>
        /// Provides a command for browse home.
        /// </summary>
        private WpfCommand _commandBrowseHome = null;
        public WpfCommand CommandBrowseHome
        {
            get
            {
                if (null == _commandBrowseHome)
                {
                    _commandBrowseHome = new WpfCommand();
                    _commandBrowseHome.Executed += (sender, e) => BrowseHome();
                    _commandBrowseHome.CanExecuteChecking += (sender, e) => e.Cancel = !CanBrowseHome;
                }
                return _commandBrowseHome;
            }
        }
        protected abstract bool CanBrowseHome { get; }
        protected abstract void BrowseHome();

        #endregion CommandBrowseHome

        #region CommandBrowseUp

        // Provides a command for browse up, hence moving up in the tree depth.
        private WpfCommand _commandBrowseUp = null;
        public WpfCommand CommandBrowseUp
        {
            get
            {
                if (null == _commandBrowseUp)
                {
                    _commandBrowseUp = new WpfCommand();
                    _commandBrowseUp.Executed += (sender, e) => BrowseUp();
                    _commandBrowseUp.CanExecuteChecking += (sender, e) => e.Cancel = !CanBrowseUp;
                }
                return _commandBrowseUp;
            }
        }
        protected abstract bool CanBrowseUp { get; }
        protected abstract void BrowseUp();

        #endregion CommandBrowseUp

        #region constructors

        /// <summary>
        /// The history stack must exist before any command runs, because both Back and the
        /// SelectedItem setter use it.
        /// </summary>
        public ObjectTreeExplorerBase()
        {
            PreviousItems = new Stack<ConceptElement>();
        }

        #endregion constructors
    }
}
