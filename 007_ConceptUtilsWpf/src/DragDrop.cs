/*
 * Ties attached properties to routed mouse and drag events. A press on a source records a
 * DragInfo. A move past the drag threshold asks the source handler for data and runs a blocking
 * WPF drag. The target handler is asked on each DragEnter and DragOver, and is called on Drop. All
 * state is static (the pending DragInfo, a running-drag flag and the single adorner shown), so one
 * drag at a time is tracked across every element. Each element's handler is its attached one, else
 * the element itself.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Drag and drop between elements and inside ItemsControls. IsDragSource makes an element start
    /// drags, which its DragHandler (or the element itself when it is an <see cref="IDragSource"/>)
    /// fills in; IsDropTarget makes it accept drops, decided by its DropHandler (or the element
    /// itself when it is an <see cref="IDropTarget"/>). The dragged data travels under DataFormat.
    /// </summary>
    public static class DragDrop
    {
        #region Fields

        /// <summary>
        /// Each drag's DataObject is keyed by this format's Name, so a target reading the data must
        /// ask for that same name.
        /// </summary>
        private static readonly DataFormat _dataFormat = DataFormats.GetDataFormat("Concept.Utils.Wpf.DragDrop");

        /// <summary>The drag started by a mouse press on a drag source, null between drags.</summary>
        private static DragInfo _dragInfo;
        /// <summary>
        /// True only while DoDragDrop runs; it keeps PreviewMouseMove from starting a second drag
        /// during the first.
        /// </summary>
        private static bool _dragInProgress;
        /// <summary>
        /// The single adorner currently shown on a drop target, or null; kept so DragOver can reuse
        /// it and DragLeave or Drop can remove it.
        /// </summary>
        private static DropTargetAdorner _dropTargetAdorner;

        #endregion

        #region Attached properties

        /// <summary>
        /// Setting true hooks the three mouse handlers; setting false unhooks them.
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        /// <summary>
        /// Also drives AllowDrop, so clearing it stops the element receiving drag events at all.
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDropTargetChanged));

        /// <summary>
        /// Optional; when unset, an element that itself implements IDragSource handles its own
        /// drags.
        /// </summary>
        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        /// <summary>
        /// Optional; when unset, an element that itself implements IDropTarget handles drops on it.
        /// </summary>
        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        #endregion

        #region Properties

        /// <summary>Format under which the dragged data is put in the IDataObject.</summary>
        public static DataFormat DataFormat
        {
            get { return _dataFormat; }
        }

        #endregion

        #region Property changes

        /// <summary>
        /// Unsubscribes in every case before subscribing, so an element never carries the handlers
        /// twice.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            // DragEnter and DragOver share one handler, so effects and adorner are set as soon as
            // the drag enters, not only on the next move.
            element.DragEnter -= DropTarget_DragOver;
            element.DragOver -= DropTarget_DragOver;
            element.DragLeave -= DropTarget_DragLeave;
            element.Drop -= DropTarget_Drop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.DragEnter += DropTarget_DragOver;
                element.DragOver += DropTarget_DragOver;
                element.DragLeave += DropTarget_DragLeave;
                element.Drop += DropTarget_Drop;
            }
        }

        #endregion

        #region Drag source

        /// <summary>
        /// Each press replaces any earlier DragInfo; its start position is what the move threshold
        /// is measured from.
        /// </summary>
        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = new DragInfo(sender, e);
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release before the threshold drops the pending drag, so a later move cannot start
            // one from a stale press.
            _dragInfo = null;
        }

        /// <summary>
        /// Once the mouse has moved past the system drag distance with the button down, the handler
        /// is asked for the data and the drag runs (DoDragDrop blocks until the drop or cancel).
        /// </summary>
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragInfo == null || _dragInProgress || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector move = e.GetPosition(null) - _dragInfo.DragStartPosition;
            // Both axes must stay within their minimum to wait; with both minimums at 4, a move of
            // (3, 3) returns here while (5, 0) goes on.
            if (Math.Abs(move.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(move.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            // Without a handler the press stays pending and each further move repeats this lookup.
            IDragSource handler = GetDragSourceHandler(_dragInfo.VisualSource);
            if (handler == null)
            {
                return;
            }
            handler.StartDrag(_dragInfo);
            // The handler refuses by leaving Effects at None or Data null; _dragInfo then stays
            // until the button is released.
            if (_dragInfo.Effects != DragDropEffects.None && _dragInfo.Data != null)
            {
                var data = new DataObject(DataFormat.Name, _dragInfo.Data);
                // Set before the blocking call and reset in finally, so an exception thrown during
                // the drag still clears the state.
                _dragInProgress = true;
                try
                {
                    System.Windows.DragDrop.DoDragDrop(_dragInfo.VisualSource, data, _dragInfo.Effects);
                }
                finally
                {
                    _dragInProgress = false;
                    // Drop handlers in this application run inside DoDragDrop and still see
                    // _dragInfo; it is cleared only once the call returns.
                    _dragInfo = null;
                }
            }
        }

        #endregion

        #region Drop target

        /// <summary>
        /// A fresh DropInfo is built per event; _dragInfo may be null when the drag did not start
        /// from one of these sources. The Effects written back decide the cursor and whether WPF
        /// raises Drop.
        /// </summary>
        private static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropTargetHandler(sender as UIElement);
            if (handler == null)
            {
                return;
            }
            var dropInfo = new DropInfo(sender, e, _dragInfo);
            handler.DragOver(dropInfo);
            // Runs after the handler so the adorner follows the Effects and adorner type the
            // handler just chose.
            UpdateAdorner(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// The adorner is removed even when the element has no handler.
        /// </summary>
        private static void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropTargetHandler(sender as UIElement);
            RemoveAdorner();
            if (handler != null)
            {
                handler.DragLeave(new DropInfo(sender, e, _dragInfo));
                e.Handled = true;
            }
        }

        private static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            IDropTarget handler = GetDropTargetHandler(sender as UIElement);
            if (handler == null)
            {
                return;
            }
            // WPF raises Drop only when the last DragOver accepted it.
            var dropInfo = new DropInfo(sender, e, _dragInfo);
            handler.Drop(dropInfo);
            // The source is told only when the drag began from a source with a handler, and it
            // gets the same DropInfo the target handled.
            IDragSource source = _dragInfo != null ? GetDragSourceHandler(_dragInfo.VisualSource) : null;
            if (source != null)
            {
                source.Dropped(dropInfo);
            }
            e.Handled = true;
        }

        #endregion

        #region Helpers

        private static IDragSource GetDragSourceHandler(UIElement element)
        {
            // The attached handler wins: an element implementing IDragSource with a DragHandler
            // set uses the DragHandler.
            return element == null ? null : (GetDragHandler(element) ?? element as IDragSource);
        }

        private static IDropTarget GetDropTargetHandler(UIElement element)
        {
            return element == null ? null : (GetDropHandler(element) ?? element as IDropTarget);
        }

        /// <summary>
        /// Shows the adorner the target chose on the target element, keeping the one shown when its
        /// type is the same; no choice or a refused drop removes it.
        /// </summary>
        private static void UpdateAdorner(DropInfo dropInfo)
        {
            // A refused drop (Effects None) shows no adorner even when the handler chose one.
            Type adornerType = dropInfo.Effects != DragDropEffects.None ? dropInfo.DropTargetAdorner : null;
            if (adornerType == null || dropInfo.VisualTarget == null)
            {
                RemoveAdorner();
                return;
            }
            // Replaced when the type changes or the drag moved to another target element;
            // otherwise the adorner shown is reused and only given the new DropInfo.
            if (_dropTargetAdorner != null && (_dropTargetAdorner.GetType() != adornerType || _dropTargetAdorner.AdornedElement != dropInfo.VisualTarget))
            {
                RemoveAdorner();
            }
            if (_dropTargetAdorner == null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                // No adorner layer means no adorner; the field stays null, so the next DragOver
                // tries again.
                if (layer == null)
                {
                    return;
                }
                // Built by reflection, so the type must derive from DropTargetAdorner and have a
                // public constructor taking the visual target and the DropInfo, or this throws.
                _dropTargetAdorner = (DropTargetAdorner)Activator.CreateInstance(adornerType, dropInfo.VisualTarget, dropInfo);
                layer.Add(_dropTargetAdorner);
            }
            _dropTargetAdorner.DropInfo = dropInfo;
            // Forces a redraw with the latest DropInfo even when the adorner was reused.
            _dropTargetAdorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (_dropTargetAdorner != null)
            {
                // The layer is looked up again from the adorned element; if none is found, the
                // adorner is just forgotten.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dropTargetAdorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(_dropTargetAdorner);
                }
                _dropTargetAdorner = null;
            }
        }

        #endregion
    }
}
