/*
 * A navigation page that lists the data loggers of a bound DataLoggingService and the files that
 * belong to the chosen logger. When DataLoggerProvider changes, OnServiceChanged raises change
 * notifications for Logs and LogsFolderPath. Setting SelectedLog raises notifications for both
 * SelectedLog and SelectedLogsFile, because the file list depends on the selection.
 * SelectedLogsFile is rebuilt from the folder contents on every read, so each notification
 * triggers a fresh directory scan. A lazily built command opens an existing file with the shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics;

namespace Concept.Utils.Wpf
{
    public class ConceptLogsView : NavigationControlItem
    {
        static ConceptLogsView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLogsView), new System.Windows.FrameworkPropertyMetadata(typeof(ConceptLogsView)));
        }

        #region NavigationItem Overrides

        public override IntlText NavigationMenuTitle
        {
            get
            {
                // LogsPropertyName, "Logs", serves as the fallback text when no translation exists
                // for the key.
                return new IntlText("Concept.Utils.Wpf.ConceptLogsView.NavigationControl.MenuTitle", LogsPropertyName);
            }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return NavigationControl.CategoryGeneral; }
        }
        #endregion

        #region Properties

        public string LogsFolderPath
        {
            get 
            {
                if (DataLoggerProvider != null)
                {
                    return DataLoggerProvider.LogDirectory;
                }
                // With no provider the folder path is the empty string, not null.
                return "";
            }
        }


        /// <summary>
        /// This is an iterator, so every enumeration reads the provider's current DataLoggers
        /// again. It yields nothing while no provider is set.
        /// </summary>
        public IEnumerable<InternalDataLogger> Logs
        {
            get
            {
                if (DataLoggerProvider != null)
                {
                    foreach (InternalDataLogger dataLogger in DataLoggerProvider.DataLoggers)
                        yield return dataLogger;
                }
            }
        }

        private InternalDataLogger _selectedLog;
        public InternalDataLogger SelectedLog
        {
            get
            {
                if(_selectedLog == null)
                {
                    // On first read the first logger is picked by default. The value goes through
                    // the setter, so bindings are notified. If there are no loggers, the field
                    // stays null and this check runs again on every read.
                    SelectedLog = Logs.Count() > 0 ? Logs.First() : null;
                }
                return _selectedLog;
            }
            set
            {
                if (_selectedLog != value)
                {
                    _selectedLog = value;
                    DoPropertyChanged(SelectedLogPropertyName);
                    DoPropertyChanged(SelectedLogsFilePropertyName);
                }
            }
        }

        public IEnumerable<String> SelectedLogsFile
        {
            get
            {
                if(SelectedLog == null)
                {
                    return Enumerable.Empty<String>();
                }

                var logsFile = new List<String>();
                foreach(var file in Directory.GetFiles(LogsFolderPath))
                {
                    // The extension comparison keeps the leading dot and is case-sensitive, so
                    // only files ending exactly in ".csum" are skipped.
                    if (Path.GetExtension(file) == ".csum") continue;
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file);
                    // A file matches on its exact name or on the name followed by an underscore.
                    // For a logger named "Temp", "Temp.log" and "Temp_2.log" match, but
                    // "Temperature.log" does not.
                    if (fileNameWithoutExtension == SelectedLog.Name || fileNameWithoutExtension.StartsWith(SelectedLog.Name + "_"))
                    {
                        logsFile.Add(file);
                    }
                }

                return logsFile;
            }
        }

        WpfCommand _commandOpenLog;
        public WpfCommand CommandOpenLog
        {
            get
            {
                if(_commandOpenLog == null)
                {
                    _commandOpenLog = new WpfCommand();
                    // Same pattern as in the language view: the parameter must be a string path to
                    // an existing file, or nothing happens.
                    _commandOpenLog.Executed += (object sender, EventArgs<object> e) => 
                    {
                        var path = e.Value as String;
                        if(File.Exists(path))
                        {
                            Process.Start(path);
                        }
                    };
                }
                return _commandOpenLog;
            }
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// Represents the <see cref="DependencyProperty"/> that stores the Service object.
        /// </summary>
        public static readonly DependencyProperty DataLoggerProviderProperty =
            DependencyProperty.Register("DataLoggerProvider", typeof(DataLoggingService), typeof(ConceptLogsView), new PropertyMetadata(OnServiceChanged));

        /// <summary>
        /// Gets/sets the Service stored in the <see cref="DataLoggerProviderProperty"/>
        /// DependencyProperty storage location.  This is a DependencyProperty.
        /// </summary>
        public DataLoggingService DataLoggerProvider
        {
            get { return (DataLoggingService)GetValue(DataLoggerProviderProperty); }
            set { SetValue(DataLoggerProviderProperty, value); }
        }

        /// <summary>
        /// Only Logs and LogsFolderPath are announced here. SelectedLog keeps its earlier value
        /// when the provider is replaced.
        /// </summary>
        private static void OnServiceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as ConceptLogsView).DoPropertyChanged(LogsPropertyName);
            (dependencyObject as ConceptLogsView).DoPropertyChanged(LogsFolderPathPropertyName);
        }

        #endregion

        /// <summary>
        /// These strings are passed to DoPropertyChanged, so they must stay equal to the property
        /// names that bindings use.
        /// </summary>
        public const string LogsFolderPathPropertyName = "LogsFolderPath";
        public const string LogsPropertyName = "Logs";
        public const string SelectedLogPropertyName = "SelectedLog";
        public const string SelectedLogsFilePropertyName = "SelectedLogsFile";
    }
}
