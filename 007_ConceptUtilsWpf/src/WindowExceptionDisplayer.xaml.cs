/*
 * Shows a modal error dialog for an exception or for raw message and stack-trace strings, after
 * logging them. Each public CreateExecute logs first. It then either builds the dialog at once on
 * the calling thread or queues it on the main window's dispatcher. The private factory sets owner,
 * icon and style and disables minimize and maximize before the dialog is filled and shown.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Interaction logic for WindowExceptionDisplayer.xaml
    /// </summary>
    public partial class WindowExceptionDisplayer
    {
        public WindowExceptionDisplayer()
        {
            InitializeComponent();
        }

        #region Statics Methods

        public static void CreateExecute(Exception e, bool useMainDispatcher = false)
        {
            ConceptUtilsUtils.LogException(e);

            // When useMainDispatcher is set but there is no main window, the error is only logged
            // and no dialog appears.
            if (!useMainDispatcher)
            {
                InternalCreateExecute(e);
            }
            else if (ConceptUtilsWpfUtils.MainWindow != null)
            {
                // BeginInvoke queues the dialog and returns at once, so a caller on another thread
                // gets its window built on the main window's UI thread.
                ConceptUtilsWpfUtils.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() => InternalCreateExecute(e)));
            }
        }

        public static void CreateExecute(string message, string type, string source, string stackTrace,
            bool useMainDispatcher = false)
        {
            ConceptUtilsUtils.LogException(message, type, source, stackTrace);

            if (!useMainDispatcher)
            {
                InternalCreateExecute(message, stackTrace);
            }
            else if (ConceptUtilsWpfUtils.MainWindow != null)
            {
                ConceptUtilsWpfUtils.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new ThreadStart(() => InternalCreateExecute(message, stackTrace)));
            }
        }

        private static WindowExceptionDisplayer CreateWindowExceptionDisplayer()
        {
            var window = new WindowExceptionDisplayer();

            // Owner, icon and centering apply only once the main window is loaded; otherwise the
            // dialog opens unowned at its default position.
            if ((ConceptUtilsWpfUtils.MainWindow != null) && ConceptUtilsWpfUtils.MainWindow.IsLoaded)
            {
                window.Owner = ConceptUtilsWpfUtils.MainWindow;
                window.Icon = ConceptUtilsWpfUtils.MainWindow.Icon;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // A resource reference looks the style up by key, so the window follows later changes
            // to that resource.
            window.SetResourceReference(StyleProperty, "ConceptChildWindowStyle");
            SystemCommands.SetIsMinimizable(window, false);
            SystemCommands.SetIsMaximizable(window, false);

            return window;
        }

        private static void InternalCreateExecute(Exception e)
        {
            var window = CreateWindowExceptionDisplayer();

            window.DataContext = e;
            window.ShowDialog();
        }

        private static void InternalCreateExecute(string customMessage, string customStackTrace)
        {
            var window = CreateWindowExceptionDisplayer();

            // These strings take precedence over anything the inner displayer would read from a
            // DataContext exception.
            window.ExceptionDisplayerInstance.CustomMessage = customMessage;
            window.ExceptionDisplayerInstance.CustomStackTrace = customStackTrace;
            window.ShowDialog();
        }

        #endregion

        #region Evenements

        /// <summary>
        /// Gère le clic sur le bouton OK
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window opened by ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }

        #endregion

        
    }
}
