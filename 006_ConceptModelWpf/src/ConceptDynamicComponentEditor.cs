/*
 * Edits a ConceptDynamicComponent through the Define, Edit and Clear commands, which the control's
 * template binds to, and also accepts dropped ConceptElements. Define asks the user to pick a
 * factory from Factories, which is filled on first use with every factory the component accepts.
 * It then creates an object from that factory; when CanEdit is set, the object is assigned only if
 * the user confirms the property edit. Edit and Clear are disabled while Component is null or not
 * valid, and Edit, Define and Clear each throw ConceptException when Component is unset. Ctrl
 * chooses copy over move, both while dragging over and on drop.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// WPF control that allows editing a ConceptDynamicComponent or creating a new one
    /// </summary>
    [ConceptView(typeof(ConceptDynamicComponent), "Component")]
    public class ConceptDynamicComponentEditor : ControlNotifyPropertyChanged, IDropTarget, IDragSource
    {
        /// <summary>
        /// Registration name of ComponentProperty, which must match the Component CLR property so
        /// that bindings resolve.
        /// </summary>
        public const string ComponentPropertyName = "Component";
        /// <summary>
        /// Labels of the Define and Edit commands in the control's template.
        /// </summary>
        public static readonly IntlText DefineText = new IntlText("Concept.Model.Wpf.ConceptDynamicComponentEditor.Define", "Define");
        public static readonly IntlText EditText = new IntlText("Concept.Model.Wpf.ConceptDynamicComponentEditor.Edit", "Edit");
        /// <summary>
        /// ConceptDynamicComponent that is edited
        /// </summary>
        public static readonly DependencyProperty ComponentProperty = DependencyProperty.Register(ComponentPropertyName, typeof(ConceptDynamicComponent), typeof(ConceptDynamicComponentEditor), new UIPropertyMetadata(null));

        /// <summary>
        /// Factories offered by Define. When it is left null, the first Define stores the computed
        /// set here, and later calls reuse that set without recomputing it.
        /// </summary>
        public static readonly DependencyProperty FactoriesProperty = DependencyProperty.Register("Factories", typeof(ConceptFactories), typeof(ConceptDynamicComponentEditor), new UIPropertyMetadata(null));

        public ConceptDynamicComponent Component
        {
            get { return (ConceptDynamicComponent)GetValue(ComponentProperty); }
            set { SetValue(ComponentProperty, value); }
        }

        public ConceptFactories Factories
        {
            get { return (ConceptFactories)GetValue(FactoriesProperty); }
            set { SetValue(FactoriesProperty, value); }
        }

        /// <summary>
        /// Size passed to the factory selection view opened by Define, with defaults of 500 by 250.
        /// </summary>
        public static readonly DependencyProperty SelectionViewWidthProperty = DependencyProperty.Register("SelectionViewWidth", typeof(double), typeof(ConceptDynamicComponentEditor), new PropertyMetadata(500.0));
        public static readonly DependencyProperty SelectionViewHeightProperty = DependencyProperty.Register("SelectionViewHeight", typeof(double), typeof(ConceptDynamicComponentEditor), new PropertyMetadata(250.0));

        public double SelectionViewWidth
        {
            get { return (double)GetValue(SelectionViewWidthProperty); }
            set { SetValue(SelectionViewWidthProperty, value); }
        }

        public double SelectionViewHeight
        {
            get { return (double)GetValue(SelectionViewHeightProperty); }
            set { SetValue(SelectionViewHeightProperty, value); }
        }

        /// <summary>
        /// CanEdit is a plain field-backed property rather than a dependency property, and its
        /// change notification goes through DoPropertyChanged.
        /// </summary>
        private bool _canEdit;
        public const string CanEditPropertyName = "CanEdit";
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                // Notifies only on a real change, so assigning the same value raises nothing.
                if (_canEdit != value)
                {
                    _canEdit = value;
                    DoPropertyChanged(CanEditPropertyName);
                }
            }
        }

        /// <summary>
        /// Makes WPF look up the default style keyed by this type, so the control's template comes
        /// from that style.
        /// </summary>
        static ConceptDynamicComponentEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptDynamicComponentEditor), new FrameworkPropertyMetadata(typeof(ConceptDynamicComponentEditor)));
        }

        private WpfCommand _commandDefine;
        /// <summary>
        /// Command to run to define a new element to the Component property
        /// </summary>
        public WpfCommand CommandDefine
        {
            get
            {
                if (_commandDefine == null)
                {
                    _commandDefine = new WpfCommand();
                    // Created on first get. Unlike Edit and Clear, Define registers no
                    // CanExecuteChecking handler, so Component does not disable it.
                    _commandDefine.Executed += new System.EventHandler<EventArgs<object>>((sender, e) => Modify());
                }
                return _commandDefine;
            }
        }

        private WpfCommand _commandEdit;
        /// <summary>
        /// Command to run to edit the value of the Component property
        /// </summary>
        public WpfCommand CommandEdit
        {
            get
            {
                if (_commandEdit == null)
                {
                    _commandEdit = new WpfCommand();
                    _commandEdit.Executed += new System.EventHandler<EventArgs<object>>((sender, e) => Edit());
                    // Setting Cancel to true disables the command, so Edit is available only while
                    // Component is set and reports IsValid.
                    _commandEdit.CanExecuteChecking += new System.EventHandler<CancelEventArgs<object>>((sender, e) => e.Cancel = Component == null || !Component.IsValid());
                }
                return _commandEdit;
            }
        }

        private WpfCommand _commandClear;
        /// <summary>
        /// Command to run to clear the Component property
        /// </summary>
        public WpfCommand CommandClear
        {
            get
            {
                if (_commandClear == null)
                {
                    _commandClear = new WpfCommand();
                    _commandClear.Executed += new System.EventHandler<EventArgs<object>>((sender, e) => Clear());
                    _commandClear.CanExecuteChecking += new System.EventHandler<CancelEventArgs<object>>((sender, e) => e.Cancel = Component == null || !Component.IsValid());
                }
                return _commandClear;
            }
        }

        private void Edit()
        {
            // The guard comes first so that IsValid is never called on a null Component. IsValid
            // is checked again because the command state may be stale when Edit runs.
            CheckComponentIsValid();
            if (Component.IsValid())
                ConceptModelWpfUtils.EditProperties(Component.BaseComponent);
        }

        private ConceptFactories InternalFactories
        {
            // Component.ItemType dereferences Component, so this is only read after
            // CheckComponentIsValid. The result is written into the Factories dependency property
            // as a cache.
            get { return Factories ?? (Factories = ConceptModelUtils.AllAcceptedConceptFactories(Component, Component.ItemType)); }
        }

        private void Modify()
        {
            CheckComponentIsValid();
            // The current factory's Id is passed to the selection view. A null result means the
            // user chose nothing, and Component is then left unchanged.
            var factory = ConceptModelWpfUtils.ShowFactorySelectionView(InternalFactories, SelectionViewWidth, SelectionViewHeight, false, Component.Factory.Id);
            if (factory != null)
            {
                var element = factory.CreateObject();
                // With CanEdit set, the new element is assigned only if EditProperties returns
                // true; without it, the element is assigned right away.
                if (CanEdit)
                {
                    if (ConceptModelWpfUtils.EditProperties(element, true))
                        Component.BaseComponent = element;
                }
                else
                    Component.BaseComponent = element;
            }
        }

        private void Clear()
        {
            CheckComponentIsValid();
            Component.Clear();
        }

        private void CheckComponentIsValid()
        {
            // Shared guard for Edit, Modify and Clear. Drag and drop do not call it.
            if (Component == null)
                throw new ConceptException("The dynamic component is not specified!");
        }

        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            var element = dropInfo.Data as ConceptElement;
            // Effects is set only for ConceptElements whose factory the component accepts; other
            // data leaves it untouched. Ctrl gives Copy and anything else gives Move.
            if (element != null && Component.CanAccept(element.Factory))
                dropInfo.Effects = Keyboard.Modifiers == ModifierKeys.Control ? DragDropEffects.Copy : DragDropEffects.Move;
        }

        /// <summary>
        /// DragOver keeps no state, so there is nothing to undo when the drag leaves.
        /// </summary>
        void IDropTarget.DragLeave(DropInfo dropInfo)
        {
        }

        void IDropTarget.Drop(DropInfo dropInfo)
        {
            var element = dropInfo.Data as ConceptElement;
            // Ctrl decides as in DragOver. A copy builds a new element from the same factory and
            // name and leaves the source untouched. A move first takes the element out of its
            // source, when that is a ConceptContainer, without disposing it, then adds it here.
            if (Keyboard.Modifiers == ModifierKeys.Control)
                Component.AddNew(element.Factory, element.Name);
            else
            {
                (dropInfo.DragInfo.SourceCollection as ConceptContainer)?.Remove(element, false);
                // Removing the element first keeps it from sitting in both containers at once.
                Component.Add(element);
            }
        }

        /// <summary>
        /// The drag-source callbacks do no work, so nothing is prepared when a drag starts here or
        /// cleaned up after a drop elsewhere.
        /// </summary>
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
        }

        void IDragSource.Dropped(DropInfo dropInfo)
        {
        }
    }
}
