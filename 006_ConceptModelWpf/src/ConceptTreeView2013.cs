/*
 * A WPF TreeView that shows a ConceptElement hierarchy through a mirror of BaseTreeViewModel nodes
 * whose root is RootViewModel. Changing RootContainer, SubjectsDisplayed or ShowRootContainer
 * rebuilds the mirror, rebinds ItemsSource to the root's children, applies the expand level and
 * can select the first node. Selection flows both ways. A node that becomes selected calls back
 * into SelectedTreeViewModel, which writes SelectedElement behind a guard flag, while an outside
 * write to SelectedElement asks the mirror to expand to the matching model. Drag and drop reorders
 * a concept within its own ConceptList or ConceptDynamicComponent, and a concept that implements
 * IDropTarget takes the drop over. Converters for the template and an F2 editing behaviour for
 * items complete the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    public class ConceptTreeView2013 : TreeView, INotifyPropertyChanged, IDropTarget, IDragSource
    {
        #region .ctor
        /// <summary>
        /// A resource dictionary path relative to this assembly. The instance constructor loads it
        /// into every tree it creates.
        /// </summary>
        private const string TreeViewRessourcePath = "TreeView/2013/ConceptTreeView2013Resources.xaml";

        static ConceptTreeView2013()
        {
            // The change callbacks all route to instance methods. Some registered names differ
            // from the field names: RootComponentProperty is registered as "RootContainer", and
            // SubjectDisplayedProperty is registered as "SubjectsDisplayed".
            RootComponentProperty = DependencyProperty.Register("RootContainer", typeof(ConceptElement), typeof(ConceptTreeView2013), new UIPropertyMetadata((s, e) => (s as ConceptTreeView2013).OnRootContainerChanged(e)));
            SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(object), typeof(ConceptTreeView2013), new FrameworkPropertyMetadata((s, e) => (s as ConceptTreeView2013).OnSelectedElementChanged(e)) { BindsTwoWayByDefault = true });
            SubjectDisplayedProperty = DependencyProperty.Register("SubjectsDisplayed", typeof(List<string>), typeof(ConceptTreeView2013), new UIPropertyMetadata((s, e) => (s as ConceptTreeView2013).OnSubjectDisplayedChanged(e)));
            ShowRootContainerProperty = DependencyProperty.Register("ShowRootContainer", typeof(bool), typeof(ConceptTreeView2013), new UIPropertyMetadata((s, e) => (s as ConceptTreeView2013).OnShowRootContainerChanged(e)));
            // This attached property defaults to true and is inherited, so a value set on the tree
            // reaches the items inside it unless an item overrides it.
            ShowContextMenuProperty = DependencyProperty.RegisterAttached("ShowContextMenu", typeof(bool), typeof(ConceptTreeView2013), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
            AutoSelectFirstElementProperty = DependencyProperty.Register("AutoSelectFirstElement", typeof(bool), typeof(ConceptTreeView2013), new UIPropertyMetadata(true));
            IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ConceptTreeView2013), new UIPropertyMetadata((s, e) => (s as ConceptTreeView2013).OnExpandPropertiesChanged(e)));
            // ExpandLevel defaults to UInt32.MaxValue and CollapseLevel defaults to 0. IsExpanded
            // has no explicit default, so it starts false.
            ExpandLevelProperty = DependencyProperty.Register("ExpandLevel", typeof(uint), typeof(ConceptTreeView2013), new UIPropertyMetadata(UInt32.MaxValue, (s, e) => (s as ConceptTreeView2013).OnExpandPropertiesChanged(e)));
            CollapseLevelProperty = DependencyProperty.Register("CollapseLevel", typeof(uint), typeof(ConceptTreeView2013), new UIPropertyMetadata((uint)0, (s, e) => (s as ConceptTreeView2013).OnExpandPropertiesChanged(e)));

            // IsReadOnly is a nullable bool that defaults to false. StartDrag treats null the same
            // as false.
            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool?), typeof(ConceptTreeView2013), new PropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptTreeView2013), new FrameworkPropertyMetadata(typeof(ConceptTreeView2013)));
        }

        public ConceptTreeView2013()
        {
            // The loaded dictionary replaces any Resources already set on the instance. The `as`
            // cast yields null if the loaded component is not a ResourceDictionary.
            this.Resources = Application.LoadComponent(ConceptUtilsWpfUtils.GetUri(typeof(ConceptTreeView2013), TreeViewRessourcePath, false)) as ResourceDictionary;
        }

        /// <summary>
        /// Climbs the visual tree from the element under the right-click to the nearest
        /// TreeViewItem and selects it before the click goes further. A click outside any item
        /// leaves the event unhandled.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // recherche du parent TreeViewItem pour sélectionner l'item parent
            DependencyObject p = e.OriginalSource as DependencyObject;
            while (p != null && !( p is TreeViewItem))
            {
                p = VisualTreeHelper.GetParent(p);
            }
            TreeViewItem tvi = p as TreeViewItem;
            if (tvi != null)
            {
                tvi.IsSelected = true;
                e.Handled = true;
            }
        }
        #endregion

        #region << Properties >>

        #region RootContainer property
        private BaseTreeViewModel _rootViewModel = null;
        public const string RootViewModelPropertyName = "RootViewModel";

        public static readonly DependencyProperty RootComponentProperty;

        public ConceptElement RootContainer
        {
            get { return (ConceptElement)GetValue(RootComponentProperty); }
            set { SetValue(RootComponentProperty, value); }
        }

        /// <summary>
        /// Every change calls the rebuild, including a change to null. Because of the guard in
        /// CreateRootViewModel, a null container leaves the previous mirror displayed.
        /// </summary>
        private void OnRootContainerChanged(DependencyPropertyChangedEventArgs e)
        {
            CreateRootViewModel();
        }

        public BaseTreeViewModel RootViewModel
        {
            get { return _rootViewModel; }

            private set
            {
                if (_rootViewModel != value)
                {
                    _rootViewModel = value;
                    DoPropertyChanged(RootViewModelPropertyName);
                }
            }
        }

        private void CreateRootViewModel()
        {
            // If the container is null, not visible, or matches no displayed subject, nothing
            // happens. The current RootViewModel and ItemsSource then stay as they were.
            if (RootContainer != null && IsConceptVisible(RootContainer) && HasAnySubjectDisplayed(RootContainer))
            {
                // The mirror replaced lets go of its models, so it no longer follows their
                // collection changes.
                TreeViewModelConceptElement previousRootViewModel = RootViewModel as TreeViewModelConceptElement;
                // The new, still empty root is published first, so PropertyChanged fires before
                // any children exist. The children appear afterwards as its Model is set.
                RootViewModel = new TreeViewModelConceptElement(this);
                if (previousRootViewModel != null)
                {
                    previousRootViewModel.Release();
                }

                // When ShowRootContainer is true, an extra node holding RootContainer becomes the
                // root's single child, so the container itself is the one top-level item. When it
                // is false, the root's own model is the container, and whatever children the root
                // builds for it sit at the top level.
                if (ShowRootContainer)
                {
                    TreeViewModelConceptElement conceptElementRootViewModel = new TreeViewModelConceptElement(this);
                    RootViewModel.Children.Add(conceptElementRootViewModel);

                    // The node is already attached under the root when its model is set, so
                    // whatever it builds in response lands in the displayed tree.
                    conceptElementRootViewModel.Model = RootContainer;
                }
                else
                {
                    RootViewModel.Model = RootContainer;
                }

                // Overide Children
                Binding bindingChildren = new Binding("RootViewModel.Children");
                // The path goes through this control's RootViewModel property. Because that setter
                // raises PropertyChanged, the binding follows the root to whichever instance is
                // current.
                bindingChildren.Source = this;
                this.SetBinding(ItemsControl.ItemsSourceProperty, bindingChildren);

                // A rebuild only expands. When IsExpanded is false, no collapse is applied and the
                // new nodes keep their own initial flags.
                if (IsExpanded)
                {
                    RootViewModel.ExpandAll(this.ExpandLevel);
                }

                // Selecting the first node runs through BaseTreeViewModel.IsSelected,
                // SelectedTreeViewModel and SelectedElement. With ShowRootContainer on, that first
                // node is the container itself.
                if (AutoSelectFirstElement && RootViewModel.Children.Count > 0)
                {
                    RootViewModel.Children[0].IsSelected = true;
                }
            }
        }
        #endregion

        #region SubjectDisplayed property
        public static readonly DependencyProperty SubjectDisplayedProperty;

        /// <summary>
        /// The converter lets XAML supply a comma-separated string, such as "A, B", in place of a
        /// list.
        /// </summary>
        [TypeConverter(typeof(StringToListConverter))]
        public List<string> SubjectsDisplayed
        {
            get { return (List<string>)GetValue(SubjectDisplayedProperty); }
            set { SetValue(SubjectDisplayedProperty, value); }
        }

        private void OnSubjectDisplayedChanged(DependencyPropertyChangedEventArgs e)
        {
            CreateRootViewModel();
        }

        /// <summary>
        /// Returns true when no filter is set (null). It also returns true on the first listed
        /// subject if the element has subjects disabled, or if the element has that specific
        /// subject. For example, with the list ["A","B"] and an element that has only "B", the loop
        /// returns true on "B". An element with neither subject returns false. An empty list
        /// returns false even for an element with subjects disabled, because the loop never runs.
        /// </summary>
        internal bool HasAnySubjectDisplayed(ConceptElement conceptElement)
        {
            if (SubjectsDisplayed != null)
            {
                foreach (string subject in SubjectsDisplayed)
                {
                    if (!conceptElement.IsSubjectEnabled || conceptElement.HasSpecificSubject(subject))
                    {
                        // prise en compte des sujets du modèle ou des sujets généraux
                        return true;
                    }
                }
            }
            return (SubjectsDisplayed == null);
        }
        #endregion

        #region ShowRootContainer property
        public static readonly DependencyProperty ShowRootContainerProperty;

        public bool ShowRootContainer
        {
            get { return (bool)GetValue(ShowRootContainerProperty); }
            set { SetValue(ShowRootContainerProperty, value); }
        }

        private void OnShowRootContainerChanged(DependencyPropertyChangedEventArgs e)
        {
            CreateRootViewModel();
        }
        #endregion

        #region ShowContextMenu property
        public static readonly DependencyProperty ShowContextMenuProperty;

        public static bool GetShowContextMenu(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowContextMenuProperty);
        }

        public static void SetShowContextMenu(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowContextMenuProperty, value);
        }
        #endregion

        #region AutoSelectFirstElement property
        public static readonly DependencyProperty AutoSelectFirstElementProperty;

        public bool AutoSelectFirstElement
        {
            get { return (bool)GetValue(AutoSelectFirstElementProperty); }
            set { SetValue(AutoSelectFirstElementProperty, value); }
        }
        #endregion

        #region SelectedElement property
        public static readonly DependencyProperty SelectedElementProperty;
        /// <summary>
        /// Raised while SelectedTreeViewModel writes SelectedElement, so OnSelectedElementChanged
        /// can tell internal writes from outside ones.
        /// </summary>
        private bool _selectedElementInternalModified = false;
        private BaseTreeViewModel _selectedTreeViewModel = null;

        public object SelectedElement
        {
            get { return (object)GetValue(SelectedElementProperty); }
            set { SetValue(SelectedElementProperty, value); }
        }

        /// <summary>
        /// Reacts only to outside writes, and only once a mirror exists. A null value just gives
        /// the tree focus, and any other value asks the mirror to expand to its node.
        /// </summary>
        private void OnSelectedElementChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_selectedElementInternalModified && RootViewModel != null)
            {
                // sélection du modele correspondant dans l'arborescence
                if (SelectedElement != null)
                {
                    RootViewModel.ExpandToModel(SelectedElement);
                }

                this.Focus();
            }
        }

        /// <summary>
        /// Setting a different node first deselects the old one. The old node's setter does not
        /// call back here for false. The new node's model is then written to SelectedElement. The
        /// value must be non-null, because its Model is read unconditionally.
        /// </summary>
        internal BaseTreeViewModel SelectedTreeViewModel
        {
            get { return _selectedTreeViewModel; }

            set
            {
                if (_selectedTreeViewModel != value)
                {
                    if (_selectedTreeViewModel != null)
                    {
                        _selectedTreeViewModel.IsSelected = false;
                    }
                    _selectedTreeViewModel = value;

                    // SetValue runs the change callback synchronously, so the flag is up exactly
                    // while OnSelectedElementChanged sees this write. This stops it from expanding
                    // back to the node that was just selected.
                    _selectedElementInternalModified = true;
                    SelectedElement = _selectedTreeViewModel.Model;
                    _selectedElementInternalModified = false;
                }
            }
        }
        #endregion

        #region IsExpanded / ExpandLevel / CollapseLevel property

        public static readonly DependencyProperty IsExpandedProperty;

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public static readonly DependencyProperty ExpandLevelProperty;
        public uint ExpandLevel
        {
            get { return (uint)GetValue(ExpandLevelProperty); }
            set { SetValue(ExpandLevelProperty, value); }
        }

        public static readonly DependencyProperty CollapseLevelProperty;
        public uint CollapseLevel
        {
            get { return (uint)GetValue(CollapseLevelProperty); }
            set { SetValue(CollapseLevelProperty, value); }
        }

        /// <summary>
        /// Any of the three properties re-applies the current combination. While IsExpanded is
        /// false, changing ExpandLevel from 2 to 5 still calls CollapseAll(CollapseLevel), and
        /// setting IsExpanded to true then calls ExpandAll(5).
        /// </summary>
        private void OnExpandPropertiesChanged(DependencyPropertyChangedEventArgs e)
        {
            if (RootViewModel != null)
            {
                if (this.IsExpanded)
                {
                    // ouverture des niveaux de noeud
                    RootViewModel.ExpandAll(this.ExpandLevel);
                }
                else
                {
                    // fermeture des niveaux de noeud
                    RootViewModel.CollapseAll(this.CollapseLevel);
                }
            }
        }
        #endregion

        #region IReadOnly property

        public static readonly DependencyProperty IsReadOnlyProperty;
        public bool? IsReadOnly
        {
            get { return (bool?)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion

        #region << Common Methods >>
        /// <summary>
        /// Returns false for null. When the element has a container and the container's type yields
        /// a property for it, that property's Visible attribute decides. Otherwise the element's
        /// own type decides.
        /// </summary>
        internal bool IsConceptVisible(ConceptElement conceptElement)
        {
            bool isVisible = false;

            if (conceptElement != null)
            {
                System.Reflection.PropertyInfo conceptPropertyInfo = null;
                if (conceptElement.Container != null)
                {
                    conceptPropertyInfo = ConceptContainer.GetPropertyInfo(conceptElement.Container.GetType(), conceptElement);
                }

                if (conceptPropertyInfo != null)
                {
                    isVisible = ConceptModelUtils.GetAttributeVisible(conceptPropertyInfo);
                }
                else
                {
                    isVisible = ConceptModelUtils.GetAttributeVisible(conceptElement.GetType());
                }
            }
            return isVisible;
        }
        #endregion

        #region << INotifyPropertyChanged Members >>

        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #endregion

        #region IDropTarget Members

        /// <summary>
        /// Effects is set only in the last step, so every early return leaves the drop effect
        /// untouched. The checks run in order: the drag must carry DragInfo, the target must be a
        /// node other than the source, and a concept that implements IDropTarget decides first.
        /// </summary>
        void IDropTarget.DragOver(DropInfo dropInfo)
        {
            TreeViewModelConceptElement targetItem = dropInfo.TargetItem as TreeViewModelConceptElement;
            TreeViewModelConceptElement sourceItem = dropInfo.Data as TreeViewModelConceptElement;

            if (dropInfo.DragInfo == null)
            {
                return;
            }

            if (targetItem == null || targetItem == sourceItem)
            {
                return;
            }

            // s'il y a un handler de dropping, il est prioritaire
            if (targetItem.ConceptElement is IDropTarget)
            {
                ((IDropTarget)targetItem.ConceptElement).DragOver(dropInfo);
                // Any effect chosen by the concept's own handler ends the check here. If its
                // answer is None, the generic reorder rules below still get a chance.
                if (dropInfo.Effects != DragDropEffects.None)
                {
                    return;
                }
            }

            if (sourceItem == null)
            {
                // on fait confiance au Drag&Drop natif Windows pour gérer les "files"
                return;
            }

            // The two collections are compared by reference, so a move is offered only among
            // siblings of the same node list.
            if (dropInfo.DragInfo.SourceCollection != dropInfo.TargetCollection)
            {
                // pour des collection de type différents, on s'attend à ce que les collections natives List soient «Droppable»
                return;
            }

            ConceptElement sourceConcept = sourceItem.ConceptElement;
            ConceptContainer targetContainer = targetItem.ConceptElement.Container;
            if (sourceConcept == null || targetContainer == null)
            {
                // Pas de Drag&Drop de l'objet racine (le dropping se fera sur ses propres fils)
                return;
            }

            // Only these two container kinds accept a reorder, signalled as a Move with a
            // highlight adorner. Other containers get no effect from this method.
            if (targetContainer is ConceptList || targetContainer is ConceptDynamicComponent)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
            }
        }

        void IDropTarget.DragLeave(DropInfo dropInfo)
        {
        }

        /// <summary>
        /// Unlike DragOver, a concept that implements IDropTarget owns the drop completely, and
        /// nothing runs after its handler. The container type is not checked here, so the move
        /// happens in whatever container holds the target's concept.
        /// </summary>
        void IDropTarget.Drop(DropInfo dropInfo)
        {
            TreeViewModelConceptElement targetItem = dropInfo.TargetItem as TreeViewModelConceptElement;
            if (targetItem == null)
            {
                return;
            }

            // s'il y a un handler de dropping, il est prioritaire
            if (targetItem.ConceptElement is IDropTarget)
            {
                ((IDropTarget)targetItem.ConceptElement).Drop(dropInfo);
                return;
            }

            TreeViewModelConceptElement sourceItem = dropInfo.Data as TreeViewModelConceptElement;
            if (sourceItem == null)
            {
                // Drag&Drop native Windows (file, directory, ...) ?
                return;
            }


            ConceptElement sourceConcept = sourceItem.ConceptElement;
            ConceptContainer targetContainer = targetItem.ConceptElement.Container;
            if (sourceConcept == null || targetContainer == null)
            {
                // Pas de Drag&Drop de l'objet racine (le dropping se fera sur ses propres fils)
                return;
            }

            if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection)
            {
                // The tree-side InsertIndex is used directly as a container index. For example, a
                // source at index 1 with InsertIndex 3 calls Move(1, 3), and equal indices do
                // nothing.
                int sourceIndex = targetContainer.IndexOf(sourceConcept);
                if (sourceIndex != dropInfo.InsertIndex)
                {
                    targetContainer.Move(sourceIndex, dropInfo.InsertIndex);
                }
            }
        }
        #endregion

        #region IDragSource Members

        /// <summary>
        /// A drag starts only for a node whose concept sits in a ConceptList or
        /// ConceptDynamicComponent, and only while IsReadOnly is null or false. Otherwise dragInfo
        /// is left untouched.
        /// </summary>
        void IDragSource.StartDrag(DragInfo dragInfo)
        {
            TreeViewModelConceptElement item = dragInfo.SourceItem as TreeViewModelConceptElement;
            if (item != null)
            {
                ConceptContainer parentContainerItem = item.ConceptElement.Container;

                if ((IsReadOnly == null || !IsReadOnly.Value)
                    && (parentContainerItem is ConceptList || parentContainerItem is ConceptDynamicComponent))
                {
                    dragInfo.Data = dragInfo.SourceItem as TreeViewModelConceptElement;
                    dragInfo.Effects = DragDropEffects.Move;
                }
            }
        }

        void IDragSource.Dropped(DropInfo dropInfo)
        {
        }
        #endregion
    }

    /// <summary>
    /// For string conversion, ConvertFrom removes every space and splits on commas, so "A, B ,C"
    /// becomes ["A","B","C"] and "A," becomes ["A",""].
    /// </summary>
    public class StringToListConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return (true);
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                return ((string)value).Replace(" ", string.Empty).Split(',').ToList<string>();
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (true);
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Each item is followed by a comma, so ["A","B"] becomes "A,B,". The destinationType is
        /// not checked on this path.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is IEnumerable<string>)
            {
                string valueTo = string.Empty;
                foreach (string item in (IEnumerable<string>)value)
                {
                    valueTo += item + ",";
                }
                return valueTo;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// The value is cast to Int32. Only 0 collapses, and any other count, negative ones included,
    /// is Visible.
    /// </summary>
    [ValueConversion(typeof(int), typeof(Visibility))]
    public class EmptyListToCollapsedVisibilityConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            if ((Int32)value == 0)
            {
                return Visibility.Collapsed;
            }
            return (Visibility.Visible);
        }
    }

    /// <summary>
    /// Only Visible maps to Collapsed. Both Hidden and Collapsed map to Visible.
    /// </summary>
    [ValueConversion(typeof(Visibility), typeof(Visibility))]
    public class VisibilityInverterConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            if (((Visibility)value) == Visibility.Visible)
            {
                return (Visibility.Collapsed);
            }
            return (Visibility.Visible);
        }
    }

    public class ItemsCountReadOnlyAndShowToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With (count, forceReadOnly, show), the result is collapsed when hidden, read-only or
            // empty. For example (3, true, true) collapses. Every other case falls through to the
            // count test: (3, false, true) shows, and a non-int first value shows. An unset (null)
            // read-only value counts as false.
            if (values.Count() == 3 && values[0] is Int32 && (values[1] == null || values[1] is bool) && values[2] is bool)
            {
                Int32 count = (Int32)values[0];
                bool forceReadOnly = values[1] as bool? ?? false;
                bool show = (bool)values[2];
                if (!show || forceReadOnly || count == 0)
                {
                    return (Visibility.Collapsed);
                }
            }

            // This fallback decides whenever the three-value pattern did not collapse. With an int
            // first value, only the count matters, so (0) collapses and (2, "x") shows.
            if (values[0] is Int32)
            {
                return ((Int32)values[0]) > 0 ? Visibility.Visible : Visibility.Collapsed;;
            }
            return (Visibility.Visible);
        }

        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws NotImplementedException, so bindings that use this
            // converter cannot push values back to their sources.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// An attached behaviour that, while IsF2KeyHitSensitive is true on a TreeViewItem, switches
    /// the item's in-place editor into edit mode when F2 is pressed.
    /// </summary>
    internal class TreeViewItemAttachedBehavior
    {
        public static readonly DependencyProperty IsF2KeyHitSensitiveProperty = DependencyProperty.RegisterAttached(
            "IsF2KeyHitSensitive", typeof(bool), typeof(TreeViewItemAttachedBehavior), new UIPropertyMetadata(false, OnIsF2KeyHitSensitiveChanged));

        public static bool GetIsF2KeyHitSensitive(TreeViewItem treeViewItem)
        {
            return (bool)treeViewItem.GetValue(IsF2KeyHitSensitiveProperty);
        }

        public static void SetIsF2KeyHitSensitive(TreeViewItem treeViewItem, bool value)
        {
            treeViewItem.SetValue(IsF2KeyHitSensitiveProperty, value);
        }

        private static void OnIsF2KeyHitSensitiveChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TreeViewItem treeViewItem = depObj as TreeViewItem;
            if (treeViewItem == null)
            {
                return;
            }

            if (!(e.NewValue is bool))
            {
                return;
            }

            // Turning the property on subscribes the handler and turning it off unsubscribes it.
            // Removing a new delegate instance works because delegates for the same static method
            // compare equal.
            if ((bool)e.NewValue)
            {
                treeViewItem.KeyDown += new KeyEventHandler(OnTreeViewItemKeyDown);
            }
            else
            {
                treeViewItem.KeyDown -= new KeyEventHandler(OnTreeViewItemKeyDown);
            }
        }

        /// <summary>
        /// F2 is marked handled even when no editable editor is found. This stops the key from
        /// bubbling to ancestor items that carry the same handler.
        /// </summary>
        private static void OnTreeViewItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                // The editor is looked up in the visual tree of the item that raised the event,
                // and edit mode is switched on only when the editor reports IsEditable.
                InPlaceEditor inPlaceEditor = VisualTreeHelpers.FindFirstChildDownVisualTree<InPlaceEditor>((TreeViewItem)sender);
                if (inPlaceEditor != null && inPlaceEditor.IsEditable)
                {
                    inPlaceEditor.IsInEditionMode = true;
                }
                e.Handled = true;
            }
        }
    }
}
