/*
 * Provides named in-place dialog zones inside Grids, with nested content and optional modal
 * blocking. Setting the UniqueName attached property on a Grid creates one zone and registers it
 * in a static dictionary, and the static Show and ShowDialog look zones up by that name. Showing
 * puts the element into a ButtonWrappedContentControl, adds the zone to the Grid on first use and
 * stacks any content already shown; ShowDialog also runs a nested dispatcher frame until the
 * wrapper's Closed event drives Validate, which restores the previous content or removes the zone
 * and ends the innermost frame.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    //FlatModalZone e' di tipo content control in modo da avere le zone configurabili (Template xaml)
    public class FlatModalZone : ContentControl, IModalDialog
    {
        #region Private fields

        /// <summary>
        /// The zone on which Show was called most recently; the static Validate acts on this zone
        /// only.
        /// </summary>
        static private FlatModalZone _lastModalZone;
        /// <summary>
        /// Keyed by UniqueName and filled only by UniqueNamePropertyChanged; no entry is removed
        /// here.
        /// </summary>
        static private readonly Dictionary<string, FlatModalZone> UniqueNamedFlatModalZones = new Dictionary<string, FlatModalZone>();

        #endregion

        #region UniqueName Property

        /// <summary>
        /// Identifies the <see cref="UniqueName"/> WPF attached property
        /// </summary>
        public static readonly DependencyProperty UniqueNameProperty = DependencyProperty.RegisterAttached("UniqueName",
            typeof(string), typeof(FlatModalZone), new FrameworkPropertyMetadata(null, UniqueNamePropertyChanged)
        );

        #endregion

        #region Title Property

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FlatModalZone));

        #endregion

        private readonly ButtonWrappedContentControl _buttonWrappedContentControl;
        private bool? _showDialogResult;
        private bool _isShown;

        static FlatModalZone()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatModalZone), new FrameworkPropertyMetadata(typeof(FlatModalZone)));
        }

        #region Public method

        public static FlatModalZone Show(string zoneUniqueName, FrameworkElement element, string title)
        {
            // The dictionary indexer throws KeyNotFoundException when no Grid registered this
            // name.
            var zone = UniqueNamedFlatModalZones[zoneUniqueName];
            zone.Show(element, title);
            return zone;
        }

        public static bool? ShowDialog(string zoneUniqueName, FrameworkElement element, string title)
        {
            var zone = UniqueNamedFlatModalZones[zoneUniqueName];
            return zone.ShowDialog(element, title);
        }

        /// <summary>
        /// Closes the zone of the latest Show with an OK result; does nothing if no zone was ever
        /// shown.
        /// </summary>
        public static void Validate(FrameworkElement element)
        {
            if (_lastModalZone != null)
            {
                _lastModalZone.Validate(ModalDialogResult.OK);
            }

        }

        #endregion

        #region Constructors

        FlatModalZone(string uniqueName, System.Windows.Controls.Grid parent)
        {
            UniqueName = uniqueName;
            ZoneParent = parent;
            _stack = new Stack<PopupContent>();
            _stackDispatcherFrames = new Stack<DispatcherFrame>();

            _buttonWrappedContentControl = new ButtonWrappedContentControl();
            _buttonWrappedContentControl.Closed += ButtonWrappedContentControl_Closed;
            Content = _buttonWrappedContentControl;
        }



        #endregion

        #region Properties

        public string UniqueName { get; set; }

        public Grid ZoneParent { get; set; }

        public static string GetUniqueName(FrameworkElement target)
        {
            return (string)target.GetValue(UniqueNameProperty);
        }

        public static void SetUniqueName(FrameworkElement target, string value)
        {
            target.SetValue(UniqueNameProperty, value);
        }

        private static void UniqueNamePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (!(target is Grid grid))
                throw new InvalidOperationException("This attached property may only be set on Grid.");
            // GetUniqueName returns the value just assigned, because the callback runs after the
            // change. Example: setting UniqueName to Main on a Grid registers a zone Main with
            // that Grid as ZoneParent; doing the same on a second Grid throws, and so does setting
            // it back to null.
            string oldValue = GetUniqueName(grid);
            if (string.IsNullOrWhiteSpace(oldValue))
                throw new InvalidOperationException(string.Format("The '{0}' property cannot be null or empty.", UniqueNameProperty.Name));
            if (UniqueNamedFlatModalZones.ContainsKey(oldValue))
                throw new InvalidOperationException(String.Format("A FlatModaleZone with this name '{0}' already exists!", oldValue));
            UniqueNamedFlatModalZones.Add(oldValue, new FlatModalZone(oldValue, grid));
        }


        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }


        #endregion

        #region Popup standard methods

        public void Show(FrameworkElement element, string title)
        {
            _isShown = true;
            _lastModalZone = this;
            // ModalHelper.Notify decides whether to proceed; when it returns false nothing is
            // applied, although the zone is still marked shown and remembered as the last one.
            if (ModalHelper.Notify(element, EditorNotification.BeforeEditing))
            {
                ApplyContent(element, title);
            }
        }

        public bool? ShowDialog(FrameworkElement element, string title)
        {
            Show(element, title);
            // Content is still null when the element was not applied and nothing was shown before,
            // so there is nothing to wait for.
            if (_buttonWrappedContentControl.Content == null)
                return null;
            // Blocks here until a Validate ends this call's dispatcher frame; that Validate has
            // set _showDialogResult just before.
            ShowModal();
            return _showDialogResult;
        }

        #endregion

        #region Private methods

        public event EventHandler<ModalDialogEventArgs> ModalClosed;

        void RaiseClosedEvent(ModalDialogEventArgs e)
        {
            if (ModalClosed != null)
                ModalClosed(this, e);
        }
        #endregion

        #region Modal dispatcher method

        // It is essential to do the following for modal: each time recreate the dispatcherFrame
        // so we are never in a situation where a continue = false causes the next popup to be destroyed
        // This would lead to a behavior that the popup closes at some point without having the focus left with a "disabled" window!
        Stack<DispatcherFrame> _stackDispatcherFrames;
        /// <summary>
        /// Dispatcher.PushFrame runs a nested message loop that returns only once the frame's
        /// Continue is set to false; PushModal and PopModal bracket it, and the finally pops even
        /// if the loop throws.
        /// </summary>
        private void ShowModal()
        {
            try
            {
                var dispatcherFrame = new DispatcherFrame();
                _stackDispatcherFrames.Push(dispatcherFrame);
                ComponentDispatcher.PushModal();
                Dispatcher.PushFrame(dispatcherFrame);
            }
            finally
            {
                ComponentDispatcher.PopModal();
            }
        }

        /// <summary>
        /// Ends only the most recently pushed frame, so with nested ShowDialog calls the innermost
        /// returns first. After a plain Show the stack is empty and nothing happens.
        /// </summary>
        private void CloseModal()
        {
            if (_stackDispatcherFrames.Count > 0)
            {
                var dispatcherFrame = _stackDispatcherFrames.Pop();
                dispatcherFrame.Continue = false;
            }


        }
        #endregion

        #region Content management
        readonly Stack<PopupContent> _stack;

        internal class PopupContent
        {
            public PopupContent(string title, object content)
            {
                Title = title;
                Content = content;
            }

            public string Title { get; }

            public object Content { get; }
        }

        void ApplyContent(FrameworkElement element, string title)
        {
            if (ZoneParent != null)
            {
                // Only an empty string is replaced by the localized default; null is kept as is.
                var newTitle = title != string.Empty ?
                    title : Intl.Text("Concept.Utils.Wpf.FormEditSingleContent.Text", "Edit");

                //se il content non e' lo stesso si cambia e si dovra' inserire nello stack per ritornarci all'indietro dopo...
                if (_buttonWrappedContentControl.Content != null && !Equals(_buttonWrappedContentControl.Content, element))
                {
                    // The current Title is saved, not the new one, so closing restores the heading
                    // that belonged to the previous content.
                    _stack.Push(new PopupContent(Title, _buttonWrappedContentControl.Content));
                    Title = newTitle;
                    _buttonWrappedContentControl.Content = element;
                }
                else if (_buttonWrappedContentControl.Content == null)
                {
                    Title = newTitle;
                    _buttonWrappedContentControl.Content = element;
                    // The zone joins the Grid only for the first content; later contents replace
                    // it inside the same wrapper.
                    ZoneParent.Children.Add(this);
                }

                // Also sent when the element equals the content already shown, which leaves title
                // and content unchanged.
                ModalHelper.Notify(element, EditorNotification.AfterEditing);
            }
        }

        void ClearContent()
        {
            if (ZoneParent != null)
            {
                ZoneParent.Children.Remove(this);
                _buttonWrappedContentControl.Content = null;
            }
        }
        void Validate(ModalDialogResult result)
        {
            if (_isShown)
            {
                // Close counts as acceptance like OK; every other result, such as Cancel, gives
                // false.
                if (result == ModalDialogResult.OK || result == ModalDialogResult.Close)
                    _showDialogResult = true;

                else
                    _showDialogResult = false;


                // Example: ShowDialog(A) and then, from inside it, ShowDialog(B): the stack holds
                // A and two frames run. OK on B restores A and ends B's frame, so B's call returns
                // true; OK on A then finds the stack empty, removes the zone and ends A's frame.
                if (_stack.Count <= 0)
                {
                    _isShown = false;
                    ClearContent();
                }
                else
                {
                    var popContent = _stack.Pop();
                    Title = popContent.Title;
                    _buttonWrappedContentControl.Content = popContent.Content;
                }

                CloseModal();
            }
        }

        /// <summary>
        /// Validate runs before ModalClosed is raised, so handlers already see the restored or
        /// cleared zone.
        /// </summary>
        private void ButtonWrappedContentControl_Closed(object sender, ModalDialogEventArgs e)
        {
            Validate(e.Result);
            RaiseClosedEvent(e);
        }
        #endregion
    }
}
