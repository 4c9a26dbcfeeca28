/*
 * Attached properties that let XAML connect input events to ICommand objects, or attach small
 * selection behaviours to list and tree items. Each command property subscribes one shared static
 * handler when its value changes from null to a command, and removes it when it changes back to
 * null. The handler reads the current command from the sender when the event fires, so replacing
 * one command with another needs no resubscription. The last two regions keep their handlers in
 * step with Loaded and Unloaded, so they are detached while the element is out of the tree and
 * attached again when it returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Used only through its static members; no per-element state is kept outside the attached
    /// property values.
    /// </summary>
    public class InputBehaviors
    {
        #region DoubleClickCommand

        /// <summary>
        /// Attached command run on MouseDoubleClick of a Control; a value set on another kind of
        /// object is stored but has no effect.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("DoubleClickCommand", typeof(ICommand), typeof(InputBehaviors),
            new UIPropertyMetadata(null, DoubleClickCommandChanged));

        public static ICommand GetDoubleClickCommand(Control target)
        {
            return (ICommand)target.GetValue(DoubleClickCommandProperty);
        }

        public static void SetDoubleClickCommand(Control target, ICommand value)
        {
            target.SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>
        /// Only the null-to-command and command-to-null changes touch the event, so swapping one
        /// command for another keeps exactly one subscription.
        /// </summary>
        private static void DoubleClickCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is Control doubleClickControl)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    doubleClickControl.MouseDoubleClick += DoubleClickControl_MouseDoubleClick;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    doubleClickControl.MouseDoubleClick -= DoubleClickControl_MouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// The handler is attached only while a command is set, so the cast value is the command
        /// current at the time of the click; it is executed with a null parameter.
        /// </summary>
        private static void DoubleClickControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ICommand command = (ICommand)((Control)sender).GetValue(DoubleClickCommandProperty);
            command.Execute(null);
        }

        #endregion

        #region DeleteKeyDownCommand

        /// <summary>
        /// Attached command run when Delete is pressed while the element or one of its descendants
        /// has focus, since KeyDown bubbles.
        /// </summary>
        public static readonly DependencyProperty DeleteKeyDownCommandProperty =
            DependencyProperty.RegisterAttached("DeleteKeyDownCommand", typeof(ICommand), typeof(InputBehaviors),
            new UIPropertyMetadata(null, DeleteKeyDownCommandChanged));

        public static ICommand GetDeleteKeyDownCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(DeleteKeyDownCommandProperty);
        }

        public static void SetDeleteKeyDownCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(DeleteKeyDownCommandProperty, value);
        }

        /// <summary>
        /// Same subscribe-on-set and unsubscribe-on-clear rule as the double-click property,
        /// applied to KeyDown.
        /// </summary>
        private static void DeleteKeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is FrameworkElement keyDownElement)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    keyDownElement.KeyDown += DeleteKeyDownElement_KeyDown;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    keyDownElement.KeyDown -= DeleteKeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// Any other key is ignored, and the event is not marked handled, so it keeps routing after
        /// the command runs.
        /// </summary>
        private static void DeleteKeyDownElement_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                ICommand command = (ICommand)((FrameworkElement)sender).GetValue(DeleteKeyDownCommandProperty);
                command.Execute(null);
            }
        }

        #endregion

        #region F2KeyDownCommand

        /// <summary>
        /// Attached command run when F2 is pressed inside the element, following the same rules as
        /// the Delete command.
        /// </summary>
        public static readonly DependencyProperty F2KeyDownCommandProperty =
            DependencyProperty.RegisterAttached("F2KeyDownCommand", typeof(ICommand), typeof(InputBehaviors),
            new UIPropertyMetadata(null, F2KeyDownCommandChanged));

        public static ICommand GetF2KeyDownCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(F2KeyDownCommandProperty);
        }

        public static void SetF2KeyDownCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(F2KeyDownCommandProperty, value);
        }

        /// <summary>
        /// Attaches or detaches the F2 handler only on null-to-command and command-to-null changes.
        /// </summary>
        private static void F2KeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is FrameworkElement keyDownElement)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    keyDownElement.KeyDown += F2KeyDownElement_KeyDown;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    keyDownElement.KeyDown -= F2KeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// Any other key is ignored, and the event is not marked handled.
        /// </summary>
        private static void F2KeyDownElement_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                ICommand command = (ICommand)((FrameworkElement)sender).GetValue(F2KeyDownCommandProperty);
                command.Execute(null);
            }
        }

        #endregion

        #region CustomKeyDownCommand

        /// <summary>
        /// Attached command run when the key stored in CustomKey is pressed; the two properties
        /// must be set together.
        /// </summary>
        public static readonly DependencyProperty CustomKeyDownCommandProperty =
            DependencyProperty.RegisterAttached("CustomKeyDownCommand", typeof(ICommand), typeof(InputBehaviors),
            new UIPropertyMetadata(null, CustomKeyDownCommandChanged));

        public static ICommand GetCustomKeyDownCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(CustomKeyDownCommandProperty);
        }

        public static void SetCustomKeyDownCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(CustomKeyDownCommandProperty, value);
        }

        /// <summary>
        /// Nullable key with no change callback, read by the handler on every key press, so it may
        /// be set before or after the command.
        /// </summary>
        public static readonly DependencyProperty CustomKeyProperty =
            DependencyProperty.RegisterAttached("CustomKey", typeof(Key?), typeof(InputBehaviors));

        public static Key? GetCustomKey(FrameworkElement target)
        {
            return (Key?)target.GetValue(CustomKeyProperty);
        }

        public static void SetCustomKey(FrameworkElement target, Key? value)
        {
            target.SetValue(CustomKeyProperty, value);
        }

        /// <summary>
        /// Attaches or detaches the custom-key handler only on null-to-command and command-to-null
        /// changes.
        /// </summary>
        private static void CustomKeyDownCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is FrameworkElement keyDownElement)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    keyDownElement.KeyDown += CustomKeyDownElement_KeyDown;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    keyDownElement.KeyDown -= CustomKeyDownElement_KeyDown;
                }
            }
        }

        /// <summary>
        /// Runs on every KeyDown that reaches the element while a command is set.
        /// </summary>
        private static void CustomKeyDownElement_KeyDown(object sender, KeyEventArgs e)
        {
            Key? customKey = GetCustomKey((FrameworkElement)sender);
            // Once a command is set without CustomKey, any key press inside the element throws.
            if (customKey == null)
            {
                throw new NotSupportedException("CustomKeyDownCommand attached property only works in pair with the CustomKey attached property!");
            }
            // Compares the pressed key with the nullable key, which is known here to have a value,
            // and executes the command with a null parameter on a match.
            if (e.Key == customKey)
            {
                GetCustomKeyDownCommand((FrameworkElement)sender).Execute(null);
            }
        }

        #endregion

        #region LostFocusCommand

        /// <summary>
        /// Attached command run on LostKeyboardFocus of a Control; that event bubbles, so focus
        /// leaving a child of the control also runs it.
        /// </summary>
        public static readonly DependencyProperty LostFocusCommandProperty =
            DependencyProperty.RegisterAttached("LostFocusCommand", typeof(ICommand), typeof(InputBehaviors),
            new UIPropertyMetadata(null, LostFocusCommandChanged));

        public static ICommand GetLostFocusCommand(Control target)
        {
            return (ICommand)target.GetValue(LostFocusCommandProperty);
        }

        public static void SetLostFocusCommand(Control target, ICommand value)
        {
            target.SetValue(LostFocusCommandProperty, value);
        }

        /// <summary>
        /// Attaches or detaches the focus handler only on null-to-command and command-to-null
        /// changes.
        /// </summary>
        private static void LostFocusCommandChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is Control lostFocusControl)
            {
                if (e.NewValue != null && e.OldValue == null)
                {
                    lostFocusControl.LostKeyboardFocus += LostFocusControl_LostKeyboardFocus;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    lostFocusControl.LostKeyboardFocus -= LostFocusControl_LostKeyboardFocus;
                }
            }
        }

        /// <summary>
        /// Executes the sender's current command with a null parameter.
        /// </summary>
        private static void LostFocusControl_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ICommand command = (ICommand)((Control)sender).GetValue(LostFocusCommandProperty);
            command.Execute(null);
        }

        #endregion

        #region IsBroughtIntoViewWhenSelected

        /// <summary>
        /// When true on a ListBoxItem, including a ListViewItem, or on a TreeViewItem, the item
        /// scrolls itself into view each time it becomes selected.
        /// </summary>
        public static readonly DependencyProperty IsBroughtIntoViewWhenSelectedProperty =
            DependencyProperty.RegisterAttached("IsBroughtIntoViewWhenSelected", typeof(bool), typeof(InputBehaviors),
            new UIPropertyMetadata(false, IsBroughtIntoViewWhenSelectedChanged));

        public static bool GetIsBroughtIntoViewWhenSelected(FrameworkElement target)
        {
            return (bool)target.GetValue(IsBroughtIntoViewWhenSelectedProperty);
        }

        public static void SetIsBroughtIntoViewWhenSelected(FrameworkElement target, bool value)
        {
            target.SetValue(IsBroughtIntoViewWhenSelectedProperty, value);
        }

        /// <summary>
        /// Hooks Unloaded for any Control, then hooks Selected on the item itself. Targets that are
        /// neither ListBoxItem nor TreeViewItem throw NotSupportedException.
        /// </summary>
        private static void IsBroughtIntoViewWhenSelectedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The true/false change is tested with old and new values, so setting the same value
            // twice subscribes nothing more.
            Control item = target as Control;
            bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;
            if (newValue && !oldValue)
            {
                item.Unloaded += IsSelectedElement_Unloaded;
            }
            else if (!newValue && oldValue)
            {
                item.Unloaded -= IsSelectedElement_Unloaded;
            }

            // ListViewItem derives from ListBoxItem, so list view items take this branch too.
            ListBoxItem lbi = target as ListBoxItem;
            TreeViewItem tvi = target as TreeViewItem;
            if (lbi != null)
            {
                if (newValue && !oldValue)
                {
                    lbi.Selected += IsSelectedElement_Selected;
                }
                else if (!newValue && oldValue)
                {
                    lbi.Selected -= IsSelectedElement_Selected;
                }
            }
            else if (tvi != null)
            {
                if (newValue && !oldValue)
                {
                    tvi.Selected += IsSelectedElement_Selected;
                }
                else if (!newValue && oldValue)
                {
                    tvi.Selected -= IsSelectedElement_Selected;
                }
            }
            else
            {
                throw new NotSupportedException("IsBroughtIntoViewWhenSelected attached property can only be attached on ListBox, ListView & TreeView Items");
            }
        }

        /// <summary>
        /// On unload the Selected handler is removed, and Loaded is armed to put it back. Removing
        /// before adding keeps a single Loaded subscription even if Unloaded fires several times.
        /// </summary>
        private static void IsSelectedElement_Unloaded(object sender, RoutedEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;
            TreeViewItem tvi = sender as TreeViewItem;
            if (lbi != null)
            {
                lbi.Selected -= IsSelectedElement_Selected;
            }
            if (tvi != null)
            {
                tvi.Selected -= IsSelectedElement_Selected;
            }
            ((FrameworkElement)sender).Loaded -= IsSelectedElement_Loaded;
            ((FrameworkElement)sender).Loaded += IsSelectedElement_Loaded;
        }

        /// <summary>
        /// Runs once per unload and reload cycle: it detaches itself, does nothing if the property
        /// has since been cleared, and otherwise restores the Selected handler. Removing it first
        /// avoids a duplicate subscription.
        /// </summary>
        private static void IsSelectedElement_Loaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= IsSelectedElement_Loaded;
            if (!GetIsBroughtIntoViewWhenSelected((FrameworkElement)sender))
            {
                return;
            }
            if (sender is ListBoxItem lbi)
            {
                lbi.Selected -= IsSelectedElement_Selected;
                lbi.Selected += IsSelectedElement_Selected;
            }
            if (sender is TreeViewItem tvi)
            {
                tvi.Selected -= IsSelectedElement_Selected;
                tvi.Selected += IsSelectedElement_Selected;
            }
        }

        /// <summary>
        /// Runs on the item and on any ancestor item that carries the same handler.
        /// </summary>
        private static void IsSelectedElement_Selected(object sender, RoutedEventArgs e) //Selected is a bubbled event, we must ignore it
        {
            // A TreeViewItem also receives Selected bubbling up from nested items; only the item
            // that raised the event scrolls, so a parent does not jump into view for its child.
            if (sender != e.OriginalSource)
            {
                return;
            }
            ListBoxItem lbi = e.OriginalSource as ListBoxItem;
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            if (lbi != null)
            {
                lbi.BringIntoView();
            }
            if (tvi != null)
            {
                tvi.BringIntoView();
            }
        }

        #endregion

        #region SelectListBoxItemWhenClicked

        /// <summary>
        /// When set on a button inside a list item template, clicking the button also selects the
        /// ListBoxItem that contains it, which a ButtonBase would otherwise prevent by handling the
        /// mouse press.
        /// </summary>
        public static readonly DependencyProperty SelectListBoxItemWhenClickedProperty =
            DependencyProperty.RegisterAttached("SelectListBoxItemWhenClicked", typeof(bool), typeof(InputBehaviors),
            new UIPropertyMetadata(false, SelectListBoxItemWhenClickedChanged));

        public static bool GetSelectListBoxItemWhenClicked(ButtonBase target)
        {
            return (bool)target.GetValue(SelectListBoxItemWhenClickedProperty);
        }

        public static void SetSelectListBoxItemWhenClicked(ButtonBase target, bool value)
        {
            target.SetValue(SelectListBoxItemWhenClickedProperty, value);
        }

        /// <summary>
        /// Only a change from false to true on a ButtonBase arms the Loaded hook; the Click
        /// handling itself is attached once the button is loaded.
        /// </summary>
        private static void SelectListBoxItemWhenClickedChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ButtonBase item = target as ButtonBase;
            bool oldValue = (bool)e.OldValue, newValue = (bool)e.NewValue;
            if (item != null && newValue && !oldValue)
            {
                item.Loaded += SelectListBoxItemButton_Loaded;
            }
        }

        /// <summary>
        /// Swaps Loaded for Click and Unloaded, so Click is handled only while the button is in the
        /// tree.
        /// </summary>
        private static void SelectListBoxItemButton_Loaded(object sender, RoutedEventArgs e)
        {
            ((ButtonBase)sender).Loaded -= SelectListBoxItemButton_Loaded;
            ((ButtonBase)sender).Click += SelectListBoxItemButton_Click;
            ((ButtonBase)sender).Unloaded += SelectListBoxItemButton_Unloaded;
        }

        /// <summary>
        /// Reverses the Loaded step and arms Loaded again, so the handlers are restored if the
        /// button is loaded again, for example after item recycling.
        /// </summary>
        private static void SelectListBoxItemButton_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ButtonBase)sender).Click -= SelectListBoxItemButton_Click;
            ((ButtonBase)sender).Unloaded -= SelectListBoxItemButton_Unloaded;
            ((ButtonBase)sender).Loaded += SelectListBoxItemButton_Loaded;
        }

        /// <summary>
        /// Does nothing when no containing ListBoxItem is found.
        /// </summary>
        private static void SelectListBoxItemButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the ListBoxItem returned by VisualTreeHelpers.FindFirstAncestor for the clicked
            // button; setting IsSelected on it selects the row in the owning list.
            ListBoxItem item = VisualTreeHelpers.FindFirstAncestor<ListBoxItem>(sender as ButtonBase);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }


        #endregion
    }
}
