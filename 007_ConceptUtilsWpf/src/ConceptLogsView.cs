/*
 * Shows the log files of a DataLoggingService bound through DataLoggerProvider. Logs lists the
 * service's loggers, SelectedLog falls back to the first of them, and SelectedLogsFile scans the
 * service's log directory for the selected logger's files. CommandOpenLog opens a chosen file. A
 * new service raises Logs and LogsFolderPath, and a new selection raises SelectedLog and
 * SelectedLogsFile, so bindings re-query these computed values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
  public class ConceptLogsView : NavigationControlItem
	{
    /// <summary>
    /// These names are passed to DoPropertyChanged and must equal the property names for bindings
    /// to refresh.
    /// </summary>
    public const string LogsFolderPathPropertyName = "LogsFolderPath";
    public const string LogsPropertyName = "Logs";
    public const string SelectedLogPropertyName = "SelectedLog";
    private InternalDataLogger _selectedLog;
    public const string SelectedLogsFilePropertyName = "SelectedLogsFile";

    static ConceptLogsView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLogsView), new FrameworkPropertyMetadata(typeof(ConceptLogsView)));
    }

	  /// <summary>
	  /// Reuses LogsPropertyName as the fallback title text.
	  /// </summary>
	  public override IntlText NavigationMenuTitle => new IntlText("Concept.Utils.Wpf.ConceptLogsView.NavigationControl.MenuTitle", LogsPropertyName);

	  public override IntlText NavigationMenuCategory => NavigationControl.CategoryGeneral;

    /// <summary>
    /// Empty string while no service is bound.
    /// </summary>
    public string LogsFolderPath => DataLoggerProvider == null ? "" : DataLoggerProvider.LogDirectory;

    public IEnumerable<InternalDataLogger> Logs
    {
      get
      {
        if (DataLoggerProvider != null)
        {
          // The iterator reads the service again on every enumeration; nothing is cached.
          foreach (InternalDataLogger logger in DataLoggerProvider.DataLoggers)
            yield return logger;
        }
      }
    }

    public InternalDataLogger SelectedLog
    {
      // The first get picks the first logger through the setter, so change notifications fire.
      // With no loggers the value stays null, and the check repeats on every get.
      get{ if (_selectedLog == null)
          SelectedLog = Logs.Count() > 0 ? Logs.First() : null;
        return _selectedLog;}
      // Only a real change raises events. SelectedLogsFile is raised too because its list depends
      // on the selection.
      set { if (_selectedLog != value)
        {
          _selectedLog = value;
          DoPropertyChanged(SelectedLogPropertyName);
          DoPropertyChanged(SelectedLogsFilePropertyName);
        }}
    }

    public IEnumerable<string> SelectedLogsFile
    {
	    get
	  {
	    // With a selection, a new list is built on each get.
	    if (SelectedLog == null) return Enumerable.Empty<string>();
	    List<string> list = new List<string>();
	    foreach (var file in Directory.GetFiles(LogsFolderPath))
	    {
	      // Files with the .csum extension are never listed.
	      if (Path.GetExtension(file) == ".csum") continue;
	      var name = Path.GetFileNameWithoutExtension(file);
	      // For a logger named Pump, Pump.log and Pump_2.log match, but PumpB.log does not.
	      if (name == SelectedLog.Name || name.StartsWith(SelectedLog.Name+"_"))
	        list.Add(file);
	    }
	    return list;
	  }
	}

    private WpfCommand _commandOpenLog;

    public WpfCommand CommandOpenLog
    {
      get
      {
        if (_commandOpenLog == null)
        { _commandOpenLog = new WpfCommand();
          // The parameter must be an existing file path; otherwise nothing happens.
          _commandOpenLog.Executed += (sender, e) =>
          {
            var filePath = e.Value as string;
            if (File.Exists(filePath))
              Process.Start(filePath);
          };
        }
        return _commandOpenLog;
      }
    }


		/// <summary>
    /// The dependency property for the data logger to visualise.
    /// </summary>
    public static readonly DependencyProperty DataLoggerProviderProperty
       = DependencyProperty.Register("DataLoggerProvider",
                                     typeof(DataLoggingService),
                                     typeof(ConceptLogsView),
                                     new PropertyMetadata(OnServiceChanged));

    /// <summary>
    /// Getter/Setter for the service dependency property.
    /// </summary>
    public DataLoggingService DataLoggerProvider
    {
      get { return (DataLoggingService)GetValue(DataLoggerProviderProperty); }
      set { SetValue(DataLoggerProviderProperty, value); }
    }

    /// <summary>Handles changes to the Service property.</summary>
    /// <param name="dependencyObject">The view whose service changed.</param>
    /// <param name="dependencyPropertyChangedEventArgs">Not used.</param>
    private static void OnServiceChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
	    // The callback is registered only for ConceptLogsView, so the cast yields this view.
	    var tankFileContainer = dependencyObject as ConceptLogsView;
	    tankFileContainer.DoPropertyChanged(LogsPropertyName);
	    tankFileContainer.DoPropertyChanged(LogsFolderPathPropertyName);
	}
	}
}
