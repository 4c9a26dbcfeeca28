/*
 * Shows the loggers of a DataLoggingService and the files each one has written. Assigning the
 * DataLoggerProvider dependency property raises change notices for Logs and LogsFolderPath, which
 * the view binds to. SelectedLog picks a logger, falling back to the first one. SelectedLogsFile
 * then lists that logger's files from the log directory. CommandOpenLog opens a chosen file with
 * the program the system associates with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Interaction logic for ConceptLogsViewUserControl.xaml
    /// </summary>
    public partial class ConceptLogsViewUserControl : INotifyPropertyChanged
    {
        #region Members

        #region Dependency Properties

        /// <summary>
        /// Changes go through OnServiceChanged, so bindings on Logs and LogsFolderPath refresh
        /// whenever a new service is assigned.
        /// </summary>
        public static readonly DependencyProperty DataLoggerProviderProperty = DependencyProperty.Register("DataLoggerProvider", typeof(DataLoggingService), typeof(ConceptLogsViewUserControl), new PropertyMetadata(OnServiceChanged));

        #endregion

        #region SelectedLogPropertyName

        public const string SelectedLogPropertyName = "SelectedLog";
        private InternalDataLogger _selectedLog;

        #endregion

        #region SelectedLogsFilePropertyName

        public const string SelectedLogsFilePropertyName = "SelectedLogsFile";

        #endregion

        private WpfCommand _commandOpenLog;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of ConceptLogsViewUserControl 
        /// </summary>
        public ConceptLogsViewUserControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        #region LogsFolderPath

        public const string LogsFolderPathPropertyName = "LogsFolderPath";

        public string LogsFolderPath
        {
            // Empty string while no service is set.
            get { return DataLoggerProvider != null ? DataLoggerProvider.LogDirectory : ""; }
        }

        #endregion

        #region Logs

        public const string LogsPropertyName = "Logs";

        public IEnumerable<InternalDataLogger> Logs
        {
            get
            {
                // Yields nothing while no service is set; because this is an iterator, each
                // enumeration reads the service's current DataLoggers again.
                if (DataLoggerProvider != null)
                    foreach (InternalDataLogger logger in DataLoggerProvider.DataLoggers)
                        yield return logger;
            }
        }

        #endregion

        #region SelectedLog

        public InternalDataLogger SelectedLog
        {
            get
            {
                // On the first read, and whenever nothing is selected, the getter falls back to
                // the first logger through the setter, so the change notices fire. With no loggers
                // the field stays null and is retried on the next read.
                if (_selectedLog == null)
                    SelectedLog = Logs.Count() != 0 ? Logs.First() : null;
                return _selectedLog;
            }
            set
            {
                // Assigning the same logger again raises nothing; a new one also refreshes
                // SelectedLogsFile, whose contents depend on it.
                if (_selectedLog != value)
                {
                    _selectedLog = value;
                    DoPropertyChanged(SelectedLogPropertyName);
                    DoPropertyChanged(SelectedLogsFilePropertyName);
                }
            }
        }

        #endregion

        #region SelectedLogsFile

        public IEnumerable<string> SelectedLogsFile
        {
            get
            {
                // Reading SelectedLog here may itself trigger the default selection.
                if (SelectedLog == null)
                    return Enumerable.Empty<string>();
                var filePaths = new List<string>();
                // Files with the .csum extension are skipped. For a logger named Temp, Temp.log
                // and Temp_2.csv match, while Temperature.log and Temp_1.csum do not.
                foreach (var filePath in Directory.GetFiles(LogsFolderPath))
                    if (Path.GetExtension(filePath) != ".csum")
                    {
                        var fileName = Path.GetFileNameWithoutExtension(filePath);
                        if (fileName == SelectedLog.Name || fileName.StartsWith(SelectedLog.Name + "_"))
                            filePaths.Add(filePath);
                    }
                // The list is rebuilt from the directory on every read.
                return filePaths;
            }
        }

        #endregion

        #region CommandOpenLog

        public WpfCommand CommandOpenLog
        {
            get
            {
                // Created on first use and reused afterwards, so the Executed handler is attached
                // only once.
                if (_commandOpenLog == null)
                {
                    _commandOpenLog = new WpfCommand();
                    // File.Exists returns false for null, so a parameter that is not a string is
                    // ignored; Process.Start opens the file with its associated program.
                    _commandOpenLog.Executed += (sender, e) => { var filePath = e.Value as string; if (File.Exists(filePath)) System.Diagnostics.Process.Start(filePath); };
                }
                return _commandOpenLog;
            }
        }

        #endregion

        #region DataLoggerProvider

        public DataLoggingService DataLoggerProvider
        {
            get { return (DataLoggingService)GetValue(DataLoggerProviderProperty); }
            set { SetValue(DataLoggerProviderProperty, value); }
        }

        #endregion

        #endregion

        #region Event handlers

        /// <summary>
        /// Static callback for the dependency property; the object is the control whose
        /// DataLoggerProvider changed.
        /// </summary>
        private static void OnServiceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ConceptLogsViewUserControl).DoPropertyChanged(LogsPropertyName);
            (dependencyObject as ConceptLogsViewUserControl).DoPropertyChanged(LogsFolderPathPropertyName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
