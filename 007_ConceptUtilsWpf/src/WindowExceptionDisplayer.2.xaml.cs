using System;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public partial class WindowExceptionDisplayer : Window
    {
        public WindowExceptionDisplayer()
        {
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// Affiche une exception via un nouveau <see cref="WindowExceptionDisplayer" />.
        /// </summary>
        /// <param name="e">Exception à afficher.</param>
        public static void CreateExecute(Exception e, bool useMainDispatcher = false)
        {
            // Enregistre l'exception
            ConceptUtilsUtils.LogException(e);

            // Logging runs first, so the error is recorded even when no dialog appears. With
            // useMainDispatcher the dialog is queued on the main window's thread and this call
            // returns at once. If there is no main window, nothing is shown.
            if (!useMainDispatcher)
                InternalCreateExecute(e);
            else if (ConceptUtilsWpfUtils.MainWindow != null)
                ConceptUtilsWpfUtils.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => InternalCreateExecute(e)));
        }

        /// <summary>
        /// Affiche une exception non system via un nouveau <see cref="WindowExceptionDisplayer" />.
        /// </summary>
        /// <param name="message">Message de l'erreur.</param>
        /// <param name="type">Type de l'erreur.</param>
        /// <param name="stackTrace">StackTrace de l'erreur.</param>
        public static void CreateExecute(string message, string type, string source, string stackTrace, bool useMainDispatcher = false)
        {
            // Enregistre l'exception
            ConceptUtilsUtils.LogException(message, type, source, stackTrace);

            // Same dispatch rule as the Exception overload: the log entry is always written before
            // the dialog is shown or queued.
            if (!useMainDispatcher)
                InternalCreateExecute(message, stackTrace);
            else if (ConceptUtilsWpfUtils.MainWindow != null)
                ConceptUtilsWpfUtils.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() => InternalCreateExecute(message, stackTrace)));
        }

        private static WindowExceptionDisplayer CreateWindowExceptionDisplayer()
        {
            WindowExceptionDisplayer window = new WindowExceptionDisplayer();

            // Fixe le parent
            if (ConceptUtilsWpfUtils.MainWindow != null && ConceptUtilsWpfUtils.MainWindow.IsLoaded)
            {
                // WPF refuses a window that has not been shown yet as Owner, so the main window
                // must be loaded before it can own and centre this dialog.
                window.Owner = ConceptUtilsWpfUtils.MainWindow;
                window.Icon = ConceptUtilsWpfUtils.MainWindow.Icon;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // The style is looked up by resource key, so it applies only where that key is
            // defined.
            window.SetResourceReference(StyleProperty, "ConceptChildWindowStyle");
            // Empêche la minimisation et rétablissment.
            ControlBox.SetHasMinimizeButton(window, false);
            ControlBox.SetHasMaximizeButton(window, false);

            return window;
        }

        /// <summary>
        /// Affiche une exception via un nouveau <see cref="WindowExceptionDisplayer" />.
        /// </summary>
        /// <param name="e">Exception à afficher.</param>
        private static void InternalCreateExecute(Exception e)
        {
            WindowExceptionDisplayer window = CreateWindowExceptionDisplayer();

            // ExceptionDisplayerInstance inherits this DataContext and reads the exception from
            // it.
            window.DataContext = e;
            window.ShowDialog();
        }

        /// <summary>
        /// Affiche une exception non system via un nouveau <see cref="WindowExceptionDisplayer" />.
        /// </summary>
        /// <param name="customMessage">Message de l'erreur.</param>
        /// <param name="customStackTrace">StackTrace de l'erreur.</param>
        private static void InternalCreateExecute(string customMessage, string customStackTrace)
        {
            WindowExceptionDisplayer window = CreateWindowExceptionDisplayer();

            // These are set before ShowDialog because ExceptionDisplayer does not report later
            // changes to its bindings.
            window.ExceptionDisplayerInstance.CustomMessage = customMessage;
            window.ExceptionDisplayerInstance.CustomStackTrace = customStackTrace;
            window.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        #endregion
    }
}
