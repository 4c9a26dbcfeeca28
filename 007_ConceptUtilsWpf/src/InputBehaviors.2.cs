/*
 * Attached properties that let markup bind commands to input events: double click, the Delete key,
 * the F2 key, a chosen key and loss of keyboard focus. There are also two selection behaviors.
 * Each command property registers a change callback. The callback subscribes one shared static
 * handler when the value goes from null to non-null, and unsubscribes it when the value returns to
 * null. The handler reads the command back from the sender when the event fires and executes it
 * with a null parameter. IsBroughtIntoViewWhenSelected scrolls list or tree items into view on
 * selection and rewires itself across unload and reload. SelectListBoxItemWhenClicked wires a
 * button on load so a click selects its enclosing ListBoxItem.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace Concept.Utils.Wpf {
    /// <summary>
    /// Holds only static members, so no per-element state lives here. Everything is kept in the
    /// attached values on each element and in the event subscriptions made by the change callbacks.
    /// </summary>
    public class InputBehaviors {
        #region DoubleClickCommand

        /// <summary>
        /// Command run on MouseDoubleClick. The null default means no handler is subscribed until a
        /// command is set.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty
            .RegisterAttached("DoubleClickCommand", typeof (ICommand), typeof (InputBehaviors),
                new UIPropertyMetadata(null, DoubleClickCommandChanged));

        public static ICommand GetDoubleClickCommand(Control target) {
            return (ICommand) target.GetValue(DoubleClickCommandProperty);
        }

        public static void SetDoubleClickCommand(Control target, ICommand value) {
            target.SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>
        /// Only null-to-non-null and non-null-to-null changes touch the subscription. Replacing
        /// command A with command B matches neither branch and leaves the one subscription in
        /// place. This works because the handler reads the current value when the event fires.
        /// Targets that are not a Control are ignored.
        /// </summary>
        private static void DoubleClickCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var element = target as Control;
            if (element != null) {
                if ((e.NewValue != null) && (e.OldValue == null)) {
                    element.MouseDoubleClick += DoubleClickControl_MouseDoubleClick;
                } else if ((e.NewValue == null) && (e.OldValue != null)) {
                    element.MouseDoubleClick -= DoubleClickControl_MouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// The command is looked up on the sender at event time, so whatever the property holds at
        /// that moment is executed. The parameter is null, and CanExecute is not consulted here.
        /// </summary>
        private static void DoubleClickControl_MouseDoubleClick(Object sender, MouseButtonEventArgs e) {
            var uie = (UIElement) sender;
            var command = (ICommand) uie.GetValue(DoubleClickCommandProperty);
            command.Execute(null);
        }

        #endregion

        #region DeleteKeyDownCommand

        /// <summary>
        /// Accepts any FrameworkElement rather than only a Control, since KeyDown is available on
        /// every UIElement.
        /// </summary>
        public static readonly DependencyProperty DeleteKeyDownCommandProperty = DependencyProperty
            .RegisterAttached("DeleteKeyDownCommand", typeof (ICommand), typeof (InputBehaviors),
                new UIPropertyMetadata(null, DeleteKeyDownCommandChanged));

        public static ICommand GetDeleteKeyDownCommand(FrameworkElement target) {
            return (ICommand) target.GetValue(DeleteKeyDownCommandProperty);
        }

        public static void SetDeleteKeyDownCommand(FrameworkElement target, ICommand value) {
            target.SetValue(DeleteKeyDownCommandProperty, value);
        }

        private static void DeleteKeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var element = target as FrameworkElement;
            if (element != null) {
                if ((e.NewValue != null) && (e.OldValue == null)) {
                    element.KeyDown += DeleteKeyDownElement_KeyDown;
                } else if ((e.NewValue == null) && (e.OldValue != null)) {
                    element.KeyDown -= DeleteKeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// The Delete, F2 and custom-key handlers can all be subscribed to the same element's
        /// KeyDown at once. Each one filters on its own key, so they coexist. e.Handled is left
        /// unchanged, so the key event keeps routing after the command runs.
        /// </summary>
        private static void DeleteKeyDownElement_KeyDown(Object sender, KeyEventArgs e) {
            if (e.Key == Key.Delete) {
                var uie = (UIElement) sender;
                var command = (ICommand) uie.GetValue(DeleteKeyDownCommandProperty);
                command.Execute(null);
            }
        }

        #endregion

        #region F2KeyDownCommand

        public static readonly DependencyProperty F2KeyDownCommandProperty = DependencyProperty
            .RegisterAttached("F2KeyDownCommand", typeof (ICommand), typeof (InputBehaviors),
                new UIPropertyMetadata(null, F2KeyDownCommandChanged));

        public static ICommand GetF2KeyDownCommand(FrameworkElement target) {
            return (ICommand) target.GetValue(F2KeyDownCommandProperty);
        }

        public static void SetF2KeyDownCommand(FrameworkElement target, ICommand value) {
            target.SetValue(F2KeyDownCommandProperty, value);
        }

        private static void F2KeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var element = target as FrameworkElement;
            if (element != null) {
                if ((e.NewValue != null) && (e.OldValue == null)) {
                    element.KeyDown += F2KeyDownElement_KeyDown;
                } else if ((e.NewValue == null) && (e.OldValue != null)) {
                    element.KeyDown -= F2KeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// Same shape as the Delete handler, filtered on F2 instead.
        /// </summary>
        private static void F2KeyDownElement_KeyDown(Object sender, KeyEventArgs e) {
            if (e.Key == Key.F2) {
                var uie = (UIElement) sender;
                var command = (ICommand) uie.GetValue(F2KeyDownCommandProperty);
                command.Execute(null);
            }
        }

        #endregion

        #region CustomKeyDownCommand & CustomKey

        public static readonly DependencyProperty CustomKeyDownCommandProperty = DependencyProperty
            .RegisterAttached("CustomKeyDownCommand", typeof (ICommand), typeof (InputBehaviors),
                new UIPropertyMetadata(null, CustomKeyDownCommandChanged));

        /// <summary>
        /// Nullable key with no change callback and a null default. It is read only when KeyDown
        /// fires, so it can be set before or after the command and changed later without any
        /// resubscription.
        /// </summary>
        public static readonly DependencyProperty CustomKeyProperty = DependencyProperty
            .RegisterAttached("CustomKey", typeof (Key?), typeof (InputBehaviors));

        public static ICommand GetCustomKeyDownCommand(FrameworkElement target) {
            return (ICommand) target.GetValue(CustomKeyDownCommandProperty);
        }

        public static void SetCustomKeyDownCommand(FrameworkElement target, ICommand value) {
            target.SetValue(CustomKeyDownCommandProperty, value);
        }

        public static Key? GetCustomKey(FrameworkElement target) {
            return (Key?) target.GetValue(CustomKeyProperty);
        }

        public static void SetCustomKey(FrameworkElement target, Key? value) {
            target.SetValue(CustomKeyProperty, value);
        }

        /// <summary>
        /// The subscription depends on the command value alone; CustomKey is not checked when
        /// wiring.
        /// </summary>
        private static void CustomKeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var element = target as FrameworkElement;
            if (element != null) {
                if ((e.NewValue != null) && (e.OldValue == null)) {
                    element.KeyDown += CustomKeyDownElement_KeyDown;
                } else if ((e.NewValue == null) && (e.OldValue != null)) {
                    element.KeyDown -= CustomKeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// Example: with CustomKey set to Key.Enter, pressing Enter executes the command and any
        /// other key does nothing. With the command set but no CustomKey, the first key press of
        /// any kind throws from inside the event handler, not at setup time.
        /// </summary>
        private static void CustomKeyDownElement_KeyDown(Object sender, KeyEventArgs e) {
            Key? key = GetCustomKey((FrameworkElement) sender);
            if (key == null) {
                throw new NotSupportedException(
                    "CustomKeyDownCommand attached property only works in pair with the CustomKey attached property!");
            }

            // Compares a Key with a Key? using lifted equality; key is known non-null at this
            // point.
            if (e.Key == key) {
                ICommand command = GetCustomKeyDownCommand((FrameworkElement) sender);
                command.Execute(null);
            }
        }

        #endregion

        #region LostFocusCommandProperty

        /// <summary>
        /// Despite the name, this property listens to LostKeyboardFocus. That is a bubbling routed
        /// event, so the command also runs when a focused descendant of the control loses keyboard
        /// focus.
        /// </summary>
        public static readonly DependencyProperty LostFocusCommandProperty = DependencyProperty.RegisterAttached(
            "LostFocusCommand", typeof (ICommand),
            typeof (InputBehaviors), new UIPropertyMetadata(null, LostFocusCommandChanged));

        public static ICommand GetLostFocusCommand(Control target) {
            return (ICommand) target.GetValue(LostFocusCommandProperty);
        }

        public static void SetLostFocusCommand(Control target, ICommand value) {
            target.SetValue(LostFocusCommandProperty, value);
        }

        private static void LostFocusCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var element = target as Control;
            if (element != null) {
                if ((e.NewValue != null) && (e.OldValue == null)) {
                    element.LostKeyboardFocus += LostFocusControl_LostKeyboardFocus;
                } else if ((e.NewValue == null) && (e.OldValue != null)) {
                    element.LostKeyboardFocus -= LostFocusControl_LostKeyboardFocus;
                }
            }
        }

        /// <summary>
        /// Runs on every keyboard focus loss that reaches this control, with a null parameter.
        /// </summary>
        private static void LostFocusControl_LostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e) {
            var uie = (UIElement) sender;
            var command = (ICommand) uie.GetValue(LostFocusCommandProperty);
            command.Execute(null);
        }

        #endregion

        #region IsBroughtIntoViewWhenSelected

        /// <summary>
        ///     IsBroughtIntoViewWhenSelected Attached Dependency Property for a ListBoxItem or TreeViewItem
        /// </summary>
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty = DependencyProperty
            .RegisterAttached(
                "IsBroughtIntoViewWhenSelected", typeof (bool), typeof (InputBehaviors),
                new UIPropertyMetadata(false, IsBroughtIntoViewWhenSelectedChanged));

        public static bool GetIsBroughtIntoViewWhenSelected(FrameworkElement target) {
            return (bool) target.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        public static void SetIsBroughtIntoViewWhenSelected(FrameworkElement target, bool value) {
            target.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// A false-to-true change hooks Unloaded and then Selected; true-to-false unhooks both.
        /// Unloaded is handled before the type check, so the type check comes second. Any target
        /// other than a ListBoxItem or TreeViewItem ends in NotSupportedException.
        /// </summary>
        private static void IsBroughtIntoViewWhenSelectedChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e) {
            var element = target as Control;
            var oldValue = (bool) e.OldValue;
            var newValue = (bool) e.NewValue;

            if (newValue && !oldValue) {
                element.Unloaded += IsSelectedElement_Unloaded;
            } else if (!newValue & oldValue) {
                element.Unloaded -= IsSelectedElement_Unloaded;
            }

            // ListViewItem derives from ListBoxItem, so ListView items take the first branch.
            var item = target as ListBoxItem;
            var treeItem = target as TreeViewItem;
            if (item != null) {
                if (newValue && !oldValue) {
                    item.Selected += IsSelectedElement_Selected;
                } else if (!newValue & oldValue) {
                    item.Selected -= IsSelectedElement_Selected;
                }
            } else if (treeItem != null) {
                if (newValue && !oldValue) {
                    treeItem.Selected += IsSelectedElement_Selected;
                } else if (!newValue & oldValue) {
                    treeItem.Selected -= IsSelectedElement_Selected;
                }
            } else {
                throw new NotSupportedException(
                    "IsBroughtIntoViewWhenSelected attached property can only be attached on ListBox, ListView & TreeView Items");
            }
        }

        /// <summary>
        /// Unloaded detaches Selected but leaves the property set and this Unloaded handler
        /// attached; Selected is attached again when the item is loaded again, as recycled
        /// containers are.
        /// </summary>
        private static void IsSelectedElement_Unloaded(Object sender, RoutedEventArgs e) {
            // Both casts are tried without an else; at most one of them can succeed for a given
            // sender. The Loaded handler below is removed before it is added. That way, repeated
            // unloads before the next load leave a single Loaded subscription instead of stacking
            // copies.
            var item = sender as ListBoxItem;
            var treeItem = sender as TreeViewItem;

            if (item != null) {
                item.Selected -= IsSelectedElement_Selected;
            }

            if (treeItem != null) {
                treeItem.Selected -= IsSelectedElement_Selected;
            }

            ((FrameworkElement) sender).Loaded -= IsSelectedElement_Loaded;
            ((FrameworkElement) sender).Loaded += IsSelectedElement_Loaded;
        }

        /// <summary>
        /// One-shot: it detaches itself first, so it runs once per reload. If the property was
        /// cleared while the item was unloaded, the change callback already removed Unloaded and
        /// Selected, and this returns without rehooking.
        /// </summary>
        private static void IsSelectedElement_Loaded(Object sender, RoutedEventArgs e) {
            ((FrameworkElement) sender).Loaded -= IsSelectedElement_Loaded;
            if (!GetIsBroughtIntoViewWhenSelected((FrameworkElement) sender)) {
                return;
            }

            var item = sender as ListBoxItem;
            var treeItem = sender as TreeViewItem;

            // Removing before adding keeps exactly one Selected subscription even if the old one
            // survived, so BringIntoView is not run twice per selection.
            if (item != null) {
                item.Selected -= IsSelectedElement_Selected;
                item.Selected += IsSelectedElement_Selected;
            }

            if (treeItem != null) {
                treeItem.Selected -= IsSelectedElement_Selected;
                treeItem.Selected += IsSelectedElement_Selected;
            }
        }

        private static void IsSelectedElement_Selected(Object sender, RoutedEventArgs e) {
            // Selected bubbles. Selecting a nested TreeViewItem therefore also reaches every
            // ancestor item that has this handler. Only the item that was actually selected passes
            // this check, so its parents do not scroll themselves into view in its place.
            if (sender != e.OriginalSource) {
                return;
            }

            // BringIntoView raises RequestBringIntoView, which an enclosing ScrollViewer handles
            // by scrolling the item's bounds into view.
            var item = e.OriginalSource as ListBoxItem;
            var treeItem = e.OriginalSource as TreeViewItem;

            if (item != null) {
                item.BringIntoView();
            }
            if (treeItem != null) {
                treeItem.BringIntoView();
            }
        }

        #endregion

        #region SelectListBoxItemWhenClicked

        /// <summary>
        ///     Select the parent ListBoxItem when the ButtonBase is clicked.
        /// </summary>
        public static readonly DependencyProperty SelectListBoxItemWhenClickedProperty = DependencyProperty
            .RegisterAttached(
                "SelectListBoxItemWhenClicked", typeof (bool), typeof (InputBehaviors),
                new UIPropertyMetadata(false, SelectListBoxItemWhenClickedChanged));

        public static bool GetSelectListBoxItemWhenClicked(ButtonBase target) {
            return (bool) target.GetValue(SelectListBoxItemWhenClickedProperty);
        }

        public static void SetSelectListBoxItemWhenClicked(ButtonBase target, bool value) {
            target.SetValue(SelectListBoxItemWhenClickedProperty, value);
        }

        /// <summary>
        /// Only the false-to-true change is acted on. Wiring is deferred to Loaded, and targets
        /// that are not a ButtonBase are ignored.
        /// </summary>
        private static void SelectListBoxItemWhenClickedChanged(DependencyObject target,
            DependencyPropertyChangedEventArgs e) {
            var button = target as ButtonBase;
            var newValue = (bool) e.NewValue;
            var oldValue = (bool) e.OldValue;

            if ((button != null) && newValue && !oldValue) {
                button.Loaded += SelectListBoxItemButton_Loaded;
            }
        }

        /// <summary>
        /// Runs once per load: it removes itself and hooks Click and Unloaded. The Unloaded handler
        /// reverses both steps and re-adds Loaded. Across load cycles the button therefore carries
        /// either the Loaded handler or the Click and Unloaded pair.
        /// </summary>
        private static void SelectListBoxItemButton_Loaded(Object sender, RoutedEventArgs e) {
            ((ButtonBase) sender).Loaded -= SelectListBoxItemButton_Loaded;
            ((ButtonBase) sender).Click += SelectListBoxItemButton_Click;
            ((ButtonBase) sender).Unloaded += SelectListBoxItemButton_Unloaded;
        }

        /// <summary>
        /// After unloading, the Loaded handler is attached again so the button is rewired on a
        /// later load.
        /// </summary>
        private static void SelectListBoxItemButton_Unloaded(Object sender, RoutedEventArgs e) {
            ((ButtonBase) sender).Click -= SelectListBoxItemButton_Click;
            ((ButtonBase) sender).Unloaded -= SelectListBoxItemButton_Unloaded;
            ((ButtonBase) sender).Loaded += SelectListBoxItemButton_Loaded;
        }

        // When a button gets clicked, walk up the tree and try to find the first ListBoxItem, to mark as being selected.
        private static void SelectListBoxItemButton_Click(Object sender, RoutedEventArgs e) {
            // Walk up the tree and find the first parent ListBoxItem bound to this control.
            var listBoxItem = VisualTreeHelpers.FindFirstAncestor<ListBoxItem>(sender as ButtonBase);
            // A button with no ListBoxItem ancestor does nothing extra on click. In a
            // single-selection list, setting IsSelected on this item deselects the previously
            // selected one.
            if (listBoxItem != null) {
                listBoxItem.IsSelected = true;
            }
        }

        #endregion
    }
}
