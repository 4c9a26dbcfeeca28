/*
 * Code-behind that shows an exception taken from its DataContext and lets explicit message and
 * stack-trace strings override it. A button opens the application's error file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public partial class ExceptionDisplayer
    {
        public ExceptionDisplayer()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #region Properties

        public Exception Exception
        {
            get { return DataContext as Exception; }
        }

        public string CustomMessage { get; set; }

        public string Message
        {
            get
            {
                // A custom value wins when it is set; otherwise the exception supplies the text,
                // and with no exception the result is an empty string.
                if (string.IsNullOrEmpty(CustomMessage))
                {
                    return Exception != null ? Exception.GetMessageOf() : string.Empty;
                }

                return CustomMessage;
            }
        }

        public string CustomStackTrace { get; set; }

        public string StackTrace
        {
            get
            {
                if (string.IsNullOrEmpty(CustomStackTrace))
                {
                    return Exception != null ? Exception.StackTrace : string.Empty;
                }

                return CustomStackTrace;
            }
        }

        #endregion

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The file lies in the application data folder and takes the application name with its
            // extension replaced by "error"; nothing happens if the file is absent.
            var file = Path.Combine(ConceptUtilsUtils.ApplicationDataPath,
                Path.ChangeExtension(ConceptUtilsUtils.ApplicationName, "error"));

            if (File.Exists(file))
            {
                Process.Start(file);
            }
        }
    }
}
