/*
 * Hosts one FrameworkElement in a styled child window, shown either modally through ShowDialog or
 * without blocking through Show, and reports how the window ended. Every CreateExecute and
 * ShowModal overload funnels into CreateWindow, which builds and sizes the window, gives it the
 * active window as owner and records it in _lastWindow. BaseExecute then moves the control's
 * explicit size onto the window and sets focus. Button results from ButtonsContentControl go to
 * Validate or Cancel, which ask ModalHelper.Notify for permission, end the window, clear the
 * content and raise ModalClosed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Interaction logic for WindowEditSingleContent.xaml
    /// </summary>
    public partial class WindowEditSingleContent : Window, IModalDialog
    {
        public static readonly DependencyProperty IsMinimizableProperty =
            DependencyProperty.Register("IsMinimizable", typeof(bool), typeof(WindowEditSingleContent), new PropertyMetadata(false));
        public static readonly DependencyProperty IsMaximizableProperty =
            DependencyProperty.Register("IsMaximizable", typeof(bool), typeof(WindowEditSingleContent), new PropertyMetadata(false));

        #region members

        /// <summary>
        /// Window made by the latest CreateWindow; cleared when CreateExecute's dialog returns or
        /// right after ShowModal shows its window, so the static Validate reaches a window only
        /// while a blocking show is running.
        /// </summary>
        private static WindowEditSingleContent _lastWindow;
        private FrameworkElement _frameworkElement;
        private bool _minimize;
        private bool _maximize;
        /// <summary>
        /// Window sizes taken from the control's explicit Height and Width in ApplyContent; zero
        /// means none was set, and BaseExecute then leaves that window dimension alone.
        /// </summary>
        private double _preferedHeight;
        private double _preferedWidth;
        /// <summary>
        /// Set only by ShowBlocking; tells Validate and Cancel to end the window through
        /// DialogResult, which WPF accepts only on a window shown with ShowDialog, instead of
        /// through Close.
        /// </summary>
        private bool _shownBlocking;

        #endregion

        #region Static members

        /// <summary>
        /// Returns ShowDialog's result, which is true after an accepted OK or Close and false after
        /// an accepted Cancel; NaN height or width leaves the control's own size untouched.
        /// </summary>
        public static Boolean? CreateExecute(FrameworkElement control, String title, Boolean closeButton,
            Boolean sizeable, Boolean minimize, Boolean maximize, double height = Double.NaN, double width = Double.NaN)
        {
            var window = CreateWindow(control, title, closeButton, sizeable, minimize, maximize, height, width);
            // Execute
            var result = window.ShowBlocking(control);
            window.Close();
            // End of window
            WindowEditSingleContent._lastWindow = null;
            return result;

        }
        /// <summary>
        /// Shorter overloads fill in a sizeable window with no single close button and no minimize
        /// or maximize buttons; an empty title makes CreateWindow use the localized default.
        /// </summary>
        public static Boolean? CreateExecute(FrameworkElement control, String title, double height, double width)
        {
            return WindowEditSingleContent.CreateExecute(control, title, false, true,  false, false, height, width);
        }
        public static Boolean? CreateExecute(FrameworkElement control, String title, Boolean closeButton,
            Boolean sizeable)
        {
            return WindowEditSingleContent.CreateExecute(control, title, closeButton, sizeable, false, false, Double.NaN, Double.NaN);
        }
        public static Boolean? CreateExecute(FrameworkElement control, String title)
        {
            return WindowEditSingleContent.CreateExecute(control, title, false, true);
        }
        public static Boolean? CreateExecute(FrameworkElement control)
        {
            return WindowEditSingleContent.CreateExecute(control, String.Empty);
        }
        /// <summary>
        /// Returns at once with the shown window, so the caller learns the outcome only by
        /// subscribing to ModalClosed on the returned dialog.
        /// </summary>
        public static IModalDialog ShowModal(FrameworkElement control, String title, Boolean closeButton,
            Boolean sizeable, Boolean minimize, Boolean maximize, double height = Double.NaN, double width = Double.NaN)
        {
            var window = CreateWindow(control, title, closeButton, sizeable, minimize, maximize, height, width);
            // No blocking execute
            window.ShowUnblocking(control);
            // End of window
            WindowEditSingleContent._lastWindow = null;
            return window;

        }
        public static IModalDialog ShowModal(FrameworkElement control, String title, double height, double width)
        {
            return WindowEditSingleContent.ShowModal(control, title, false, true, false, false, height, width);
        }
        public static IModalDialog ShowModal(FrameworkElement control, String title, Boolean closeButton, Boolean sizeable)
        {
            return WindowEditSingleContent.ShowModal(control, title, closeButton, sizeable, false, false, Double.NaN, Double.NaN);
        }
        public static IModalDialog ShowModal(FrameworkElement control, String title)
        {
            return WindowEditSingleContent.ShowModal(control, title, false, true);
        }
        public static IModalDialog ShowModal(FrameworkElement control)
        {
            return WindowEditSingleContent.ShowModal(control, String.Empty);
        }

      

        /// <summary>
        /// Lets a hosted control accept its own dialog as OK; it does nothing unless the control is
        /// the content of _lastWindow, and Validate may still be vetoed by the Closing
        /// notification.
        /// </summary>
        public static void Validate(FrameworkElement control)
        {
            if (_lastWindow != null && _lastWindow._frameworkElement == control)
            {
                _lastWindow.Validate(ModalDialogResult.OK);
            }
        }

        private static WindowEditSingleContent CreateWindow(FrameworkElement control, String title, Boolean closeButton,
            Boolean sizeable, bool minimize, bool maximize, double height, double width)
        {
            // Create window for control
            var tmpTitle = title != String.Empty
                ? title
                : Intl.Text("Concept.Utils.Wpf.FormEditSingleContent.Text", "Edit");
            // The maximum size is the primary screen less the margin on both sides, e.g. a 1920
            // wide screen with a margin of 50 gives MaxWidth 1820.
            var window = new WindowEditSingleContent
            {
                _minimize = minimize,
                _maximize = maximize,
                MaxWidth = SystemParameters.PrimaryScreenWidth - (2 * ModalHelper.ModalWindowMinimumMarginFromMainWindow),
                MaxHeight = SystemParameters.PrimaryScreenHeight - (2 * ModalHelper.ModalWindowMinimumMarginFromMainWindow),
                Title = tmpTitle,
                SingleCloseButton = closeButton
            };
            window.SetResourceReference(StyleProperty, "ConceptChildWindowStyle");
            // The active window is looked up before the new window is shown; with no active window
            // the new window gets no owner or icon.
            if (ActiveWindow != null && ActiveWindow != window)
            {
                window.Owner = ActiveWindow;
                window.Icon = ActiveWindow.Icon;
            }
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (!double.IsNaN(height))
            {
                // Height and width are written on the control, not the window; ApplyContent later
                // turns them into window sizes.
                control.Height = height;
            }

            if (!double.IsNaN(width))
            {
                control.Width = width;
            }

            WindowEditSingleContent._lastWindow = window;

            if (!sizeable)
            {
                window.ResizeMode = ResizeMode.NoResize;
            }

            return window;
        }

        #endregion

        public WindowEditSingleContent()
        {
            InitializeComponent();
        }

        #region properties

        public Boolean SingleCloseButton { get; set; }

        public Boolean IsMinimizable
        {
            get { return (bool)this.GetValue(IsMinimizableProperty); }
            set { this.SetValue(IsMinimizableProperty, value); }
        }

        public Boolean IsMaximizable
        {
            get { return (bool)this.GetValue(IsMaximizableProperty); }
            set { this.SetValue(IsMaximizableProperty, value); }
        }

        #endregion

        #region events

        public event EventHandler<ModalDialogEventArgs> ModalClosed;

        private void RaiseClosedEvent(ModalDialogEventArgs e)
        {
            EventHandler<ModalDialogEventArgs> handler = ModalClosed;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region delegates

        /// <summary>
        /// BaseExecute must run first so content, size and focus are set before the dialog opens;
        /// the flag must be set before ShowDialog because Validate and Cancel run while it is still
        /// inside that call.
        /// </summary>
        public Boolean? ShowBlocking(FrameworkElement control)
        {
            this.BaseExecute(control);
            // Execute
            this._shownBlocking = true;
            return base.ShowDialog();
        }

        public void ShowUnblocking(FrameworkElement control)
        {
            this.BaseExecute(control);
            // Execute
            Show();
        }

        /// <summary>
        /// BaseExecute sends the Loaded notification again once the content has been applied.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ModalHelper.Notify(_frameworkElement, EditorNotification.Loaded);
        }

        /// <summary>
        /// Each visual child change queues an InvalidateMeasure on the dispatcher, so the window
        /// measures again after the change has been processed.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // Horrible hack to allow window change size to re-render all children
            Application.Current.Dispatcher.BeginInvoke(new Action(this.InvalidateMeasure));
        }

        #endregion

        #region private methods

        /// <summary>
        /// The Loaded notification and the focus move are queued on the dispatcher, so they run
        /// after this method returns and after the window starts showing; Focus is set right away.
        /// </summary>
        private void BaseExecute(FrameworkElement control)
        {
            ApplyContent(control);
            this.ButtonsContentControl.SingleCloseButton = this.SingleCloseButton;
            if (this._preferedHeight != 0)
            {
                this.Height = this._preferedHeight;
            }
            if (this._preferedWidth != 0)
            {
                this.Width = this._preferedWidth;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                ModalHelper.Notify(this._frameworkElement, EditorNotification.Loaded);
                this._frameworkElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }));
            this._frameworkElement.Focus();
            ControlBox.SetHasMinimizeButton(this, this._minimize);
            ControlBox.SetHasMaximizeButton(this, this._maximize);
        }

        /// <summary>
        /// A control with Height 300 gives a window Height of 380, while Width is copied without
        /// change; the control's size is reset to NaN so it stretches with the window, and
        /// SizeToContent is set to Manual so the window keeps the size it is given.
        /// </summary>
        private void ApplyContent(FrameworkElement control)
        {
            ClearContent();
            _frameworkElement = control;
            if (!double.IsNaN(control.Height))
            {
                this._preferedHeight = this._frameworkElement.Height + 80;
                this._frameworkElement.Height = double.NaN;
                this.SizeToContent = SizeToContent.Manual;
            }
            if (!double.IsNaN(control.Width))
            {
                this._preferedWidth = this._frameworkElement.Width;
                this._frameworkElement.Width = double.NaN;
                this.SizeToContent = SizeToContent.Manual;
            }
            ModalHelper.Notify(_frameworkElement, EditorNotification.Created);
            ButtonsContentControl.Content = control;
        }

        private void ClearContent()
        {
            ButtonsContentControl.Content = null;
            _frameworkElement = null;
        }

        private void Validate(ModalDialogResult result = ModalDialogResult.OK)
        {
            // A false answer from Notify vetoes the close and leaves the window open with its
            // content.
            if (ModalHelper.Notify(_frameworkElement, EditorNotification.Closing))
            {
                // OK and Close both end with DialogResult true when shown blocking (a window shown
                // with ShowModal is just closed); only the ModalDialogResult passed to ModalClosed
                // tells them apart.
                if (this._shownBlocking)
                {
                    DialogResult = true;
                }
                else
                {
                    Close();
                }
                // Closed is sent after the window has ended but before the content is cleared,
                // because ClearContent sets _frameworkElement to null.
                ModalHelper.Notify(_frameworkElement, EditorNotification.Closed);
                ClearContent();
                RaiseClosedEvent(new ModalDialogEventArgs(result));
            }
        }

        /// <summary>
        /// Mirrors Validate, but sets DialogResult to false and always reports Cancel to
        /// ModalClosed subscribers.
        /// </summary>
        private void Cancel()
        {
            if (ModalHelper.Notify(_frameworkElement, EditorNotification.Canceling))
            {
                if (this._shownBlocking)
                {
                    DialogResult = false;
                }
                else
                {
                    Close();
                }
                ModalHelper.Notify(_frameworkElement, EditorNotification.Canceled);
                ClearContent();
                RaiseClosedEvent(new ModalDialogEventArgs(ModalDialogResult.Cancel));
            }
        }

        private static Window ActiveWindow
        {
            // First window of the application whose IsActive is true, or null when no window is
            // active.
            get { return Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window.IsActive); }
        }

        #endregion

        #region Event processing

        private void ButtonsContentControl_OnClosed(object sender, ModalDialogEventArgs e)
        {
            switch (e.Result)
            {
                case ModalDialogResult.OK:
                case ModalDialogResult.Close:
                    Validate(e.Result);
                    break;
                case ModalDialogResult.Cancel:
                    Cancel();
                    break;
                // Any other result is ignored, and the window stays open.
                default:
                    break;
            }
        }

        #endregion
    }
}
