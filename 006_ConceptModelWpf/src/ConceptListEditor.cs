using System.Windows;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Base of the WPF controls that show the items of a ConceptList and add new ones. The derived
    /// class decides how an item is created (Add). It is the DragHandler of its items (template).
    /// </summary>
    public abstract class ConceptListEditor : ControlNotifyPropertyChanged, IDragSource
    {
        public const string ConceptListPropertyName = "ConceptList";
        /// <summary>
        /// ConceptList that is edited
        /// </summary>
        public static readonly DependencyProperty ConceptListProperty = DependencyProperty.Register(ConceptListPropertyName, typeof(ConceptList), typeof(ConceptListEditor), new UIPropertyMetadata(null));

        public ConceptList ConceptList
        {
            get { return (ConceptList)GetValue(ConceptListProperty); }
            set { SetValue(ConceptListProperty, value); }
        }

        public const string SelectedItemPropertyName = "SelectedItem";
        /// <summary>
        /// Item of the list selected in the control; two-way by default.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(SelectedItemPropertyName, typeof(ConceptElement), typeof(ConceptListEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ConceptElement SelectedItem
        {
            get { return (ConceptElement)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private bool _canEdit = true;
        public const string CanEditPropertyName = "CanEdit";
        /// <summary>
        /// When true, the properties of a new item are edited in a dialog before it is kept.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    DoPropertyChanged(CanEditPropertyName);
                }
            }
        }

        private WpfCommand _commandAdd;
        /// <summary>
        /// Command to run to add a new item to the list
        /// </summary>
        public WpfCommand CommandAdd
        {
            get
            {
                if (_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) => Add();
                    // Add is disabled while there is no list.
                    _commandAdd.CanExecuteChecking += (sender, e) => e.Cancel = ConceptList == null;
                }
                return _commandAdd;
            }
        }

        /// <summary>
        /// Creates a new item in ConceptList.
        /// </summary>
        protected abstract void Add();

        /// <summary>
        /// Selects the given item in the control.
        /// </summary>
        protected virtual void SelectItem(ConceptElement item)
        {
            SelectedItem = item;
        }

        #region IDragSource Members

        /// <summary>
        /// An item is dragged as its ConceptElement, to be moved or (with Ctrl) copied by the drop
        /// target, such as a ConceptDynamicComponentEditor.
        /// </summary>
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            if (dragInfo.SourceItem is ConceptElement)
            {
                dragInfo.Data = dragInfo.SourceItem;
                dragInfo.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
        }

        void IDragSource.Dropped(DropInfo dropInfo)
        {
        }
        #endregion
    }
}
