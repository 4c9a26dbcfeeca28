using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Concept.Utils.Wpf
{
    public partial class ExceptionDisplayer : UserControl
    {
        public ExceptionDisplayer()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Retourne l'exception à afficher.
        /// </summary>
        public Exception Exception
        {
            // Anything in DataContext that is not an Exception reads as null, so Message and
            // StackTrace fall back to the custom values or to an empty string.
            get { return DataContext as Exception; }
        }

        /// <summary>
        /// Retourne ou fixe le message personnalisé d'erreur.
        /// </summary>
        public string CustomMessage
        {
            // These properties raise no change notification, so the OneWay bindings only pick up
            // values set before the control is displayed.
            get;
            set;
        }

        /// <summary>
        /// Retourne le message d'erreur.
        /// </summary>
        public string Message
        {
            get
            {
                // An empty custom message counts as unset, so the exception's own message is used.
                if (!string.IsNullOrEmpty(CustomMessage))
                    return CustomMessage;
                else if (Exception != null)
                    return ConceptUtilsUtils.GetMessageOf(Exception);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Retourne ou fixe le StackTrace personnalisé.
        /// </summary>
        public string CustomStackTrace
        {
            get;
            set;
        }
        /// <summary>
        /// Retourne le StackTrace.
        /// </summary>
        public string StackTrace
        {
            get
            {
                // An exception that was never thrown has a null StackTrace, which the bound text
                // box shows as empty.
                if (!string.IsNullOrEmpty(CustomStackTrace))
                    return CustomStackTrace;
                else if (Exception != null)
                    return Exception.StackTrace;
                else
                    return string.Empty;
            }
        }

        #endregion

        #region Methods

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Affiche le fichier de log des erreurs
            string logFileName = Path.Combine(ConceptUtilsUtils.ApplicationDataPath, Path.ChangeExtension(ConceptUtilsUtils.ApplicationName, "error"));
            // The log name keeps the application name and replaces its extension, e.g. "App.exe"
            // becomes "App.error". Nothing opens until a log file exists.
            if (File.Exists(logFileName))
                Process.Start(logFileName);
        }

        #endregion
    }
}
