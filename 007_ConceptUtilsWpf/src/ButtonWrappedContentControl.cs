/*
 * Hosts any content together with OK, Cancel and Close commands that a template can bind to.
 * Executing a command first asks the content, when it implements INotifiableEditor, whether
 * closing may go ahead; if so it raises Closed with the matching result and then sends the
 * matching After notification to that same content. A listener such as FlatModalZone reacts to
 * Closed by swapping or clearing Content, which is why each command captures the content before
 * raising the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Shows a ContentControl withe OK/CANCEL or OK Buttons
    /// </summary>
    public class ButtonWrappedContentControl : ContentControl
    {
        /// <summary>
        /// Registered without metadata, so it defaults to false; nothing in this class reads it, so
        /// only bindings act on it.
        /// </summary>
        public static readonly DependencyProperty SingleCloseButtonProperty =
            DependencyProperty.Register("SingleCloseButton", typeof(bool), typeof(ButtonWrappedContentControl));

        /// <summary>
        /// Defaults to true, unlike SingleCloseButton.
        /// </summary>
        public static readonly DependencyProperty ShowButtonsProperty =
            DependencyProperty.Register("ShowButtons", typeof(bool), typeof(ButtonWrappedContentControl),
            new PropertyMetadata(true));

        static ButtonWrappedContentControl()
        {
            // Makes the control look up a style keyed by its own type instead of using
            // ContentControl's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonWrappedContentControl),
                new FrameworkPropertyMetadata(typeof(ButtonWrappedContentControl)));
        }

        public ButtonWrappedContentControl()
        {
        }

        public ButtonWrappedContentControl(object content) : this()
        {
            Content = content;
        }

        public event EventHandler<ModalDialogEventArgs> Closed;

        void RaiseClosedEvent(ModalDialogEventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }

        #region Dependency Properties Getter and Setter

        public bool SingleCloseButton
        {
            get { return (bool)GetValue(SingleCloseButtonProperty); }
            set { SetValue(SingleCloseButtonProperty, value); }
        }

        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }

        #endregion

        /// <summary>
        /// Each command is built on the first read of its getter, so its Executed handler is
        /// attached exactly once.
        /// </summary>
        WpfCommand _commandOK;
        WpfCommand _commandCancel;
        WpfCommand _commandClose;

        public WpfCommand CommandOK
        {
            get
            {
                if (_commandOK == null)
                {
                    _commandOK = new WpfCommand();
                    _commandOK.Executed += (sender, e) =>
                    {
                        // The editor can set the ref flag to false while handling the Before
                        // notification to cancel; then no Closed event is raised.
                        if (TryNotify(EditorNotification.BeforeClosingOK))
                        {
                            // Captured before raising Closed because handlers may replace or clear
                            // Content; the After notification must reach the editor that was
                            // closed, not its successor.
                            var content = Content;
                            RaiseClosedEvent(new ModalDialogEventArgs(ModalDialogResult.OK));
                            TryNotify(EditorNotification.AfterClosingOK, content);
                        }
                    };
                }
                return _commandOK;
            }
        }

        public WpfCommand CommandCancel
        {
            get
            {
                if (_commandCancel == null)
                {
                    _commandCancel = new WpfCommand();
                    _commandCancel.Executed += (sender, e) =>
                    {
                        if (TryNotify(EditorNotification.BeforeClosingCancel))
                        {
                            var content = Content;
                            RaiseClosedEvent(new ModalDialogEventArgs(ModalDialogResult.Cancel));
                            TryNotify(EditorNotification.AfterClosingCancel, content);
                        }
                    };
                }
                return _commandCancel;
            }
        }

        public WpfCommand CommandClose
        {
            get
            {
                if (_commandClose == null)
                {
                    _commandClose = new WpfCommand();
                    _commandClose.Executed += (sender, e) =>
                    {
                        // Uses the same OK notifications as CommandOK and differs only in
                        // reporting ModalDialogResult.Close.
                        if (TryNotify(EditorNotification.BeforeClosingOK))
                        {
                            var content = Content;
                            RaiseClosedEvent(new ModalDialogEventArgs(ModalDialogResult.Close));
                            TryNotify(EditorNotification.AfterClosingOK, content);
                        }
                    };
                }
                return _commandClose;
            }
        }

        /// <summary>
        /// isValid starts true, so content that is null or not an INotifiableEditor never blocks
        /// closing. With no closedContent the current Content is asked.
        /// </summary>
        private bool TryNotify(EditorNotification notification, object closedContent = null)
        {
            bool isValid = true;
            ((closedContent ?? Content) as INotifiableEditor)?.Notification(notification, ref isValid);
            return isValid;
        }

    }
}
