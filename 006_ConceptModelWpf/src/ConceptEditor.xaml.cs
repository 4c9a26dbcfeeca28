/*
 * Hosts a concept editing control that shows an editor view for the selected element and watches
 * that element for changes on a background loop. Setting SelectedElement or CurrentSubject asks
 * ConceptModelWpfUtils.GetView for a view, which is published through EditControl with a
 * PropertyChanged notification. Loading starts a BackgroundWorker that polls every 200 ms. Each
 * pass compares a hash string of the element against a baseline taken by ResetHasChanged, and a
 * difference sets HasChanged and calls DoChange on the element. Clearing _isalive ends the loop
 * and the completion handler restarts it with the current element and subject, while Unloaded and
 * Dispose detach the handlers so no restart follows.
 */
namespace Concept.Model.Wpf
{
  #region UsingDirectives

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.IO;

  using Concept.Utils;
  using Concept.Utils.Wpf;
  using static Concept.Utils.UserPreference;

  #endregion

  /// <summary>
  /// Interaction logic for ConceptEditor.xaml
  /// </summary>
  public partial class ConceptEditor : UserControl, INotifyPropertyChanged, IDisposable
  {
    #region Static Fields

    public static readonly DependencyProperty ElementProperty =
        DependencyProperty.Register("Element", typeof(ConceptElement), typeof(ConceptEditor));

    /// <summary>
    /// Two-way binding is the default, so a selection made in the control writes back to the bound
    /// source. Every change reloads the edit control and restarts change tracking.
    /// </summary>
    public static readonly DependencyProperty SelectedElementProperty =
      DependencyProperty.Register("SelectedElement",
      typeof(ConceptElement),
      typeof(ConceptEditor),
      new FrameworkPropertyMetadata(
        (s, e) => ((ConceptEditor)s).OnSelectedElementChanged())
        { BindsTwoWayByDefault = true });

    public static readonly DependencyProperty IsExpandedProperty =
      DependencyProperty.Register("IsExpanded",
      typeof(bool),
      typeof(ConceptEditor),
      new UIPropertyMetadata(false));

    public static readonly DependencyProperty ExpandLevelProperty =
      DependencyProperty.Register("ExpandLevel",
      typeof(UInt32),
      typeof(ConceptEditor),
      new UIPropertyMetadata(UInt32.MaxValue));

    public static readonly DependencyProperty CollapseLevelProperty =
      DependencyProperty.Register("CollapseLevel",
      typeof(UInt32),
      typeof(ConceptEditor),
      new UIPropertyMetadata((UInt32)0));

    /// <summary>
    /// Nullable so that the default null leaves the editors' read-only state untouched; only a true
    /// or false value is applied.
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty =
      DependencyProperty.Register("IsReadOnly",
      typeof(bool?),
      typeof(ConceptEditor),
      new UIPropertyMetadata(null, (s, e) => ((ConceptEditor)s).OnIsReadOnlyChanged()));

    public static readonly DependencyProperty ShowRootContainerProperty =
      DependencyProperty.Register("ShowRootContainer",
      typeof(bool),
      typeof(ConceptEditor),
      new UIPropertyMetadata(true));

    public static readonly DependencyProperty ShowToolBarProperty =
      DependencyProperty.Register("ShowToolBar",
      typeof(bool),
      typeof(ConceptEditor),
      new UIPropertyMetadata(true));

    public static readonly DependencyProperty ShowContextMenuProperty =
      DependencyProperty.Register("ShowContextMenu",
      typeof(bool),
      typeof(ConceptEditor),
      new UIPropertyMetadata(true));

    public static readonly DependencyProperty AutoSelectFirstElementProperty =
      DependencyProperty.Register("AutoSelectFirstElement",
      typeof(bool),
      typeof(ConceptEditor),
      new UIPropertyMetadata(true));

    /// <summary>
    /// A new subject reloads the edit control for the same selected element, because GetView takes
    /// the subject as input.
    /// </summary>
    public static readonly DependencyProperty CurrentSubjectProperty =
        DependencyProperty.Register("CurrentSubject",
        typeof(string),
        typeof(ConceptEditor),
        new PropertyMetadata(string.Empty, CurrentSubjectChanged));

    #endregion

    #region Fields

    public const string EditControlPropertyName = "EditControl";

    /// <summary>
    /// Runs the polling loop in WorkerDoWork. While its handlers are attached, it is restarted from
    /// WorkerOnRunWorkerCompleted each time the loop exits.
    /// </summary>
    private readonly BackgroundWorker _worker = new BackgroundWorker();

    /// <summary>
    /// Hash string of the selected element taken at the last reset, which the worker compares
    /// against. It is shared with the worker thread under lock(this).
    /// </summary>
    private string _modelBase;
    /// <summary>
    /// Set by the worker once a difference is seen. While it is true the worker stops comparing,
    /// until ResetHasChanged clears it.
    /// </summary>
    private bool _lastHasChanged = false;

    public const string TreeColumnWidthPropertyName = "TreeColumnWidth";

    private FrameworkElement _editControl;
    /// <summary>
    /// The last view returned by GetView, which may be null; EditControl is only updated when it is
    /// not.
    /// </summary>
    private FrameworkElement _frameworkElement;
    /// <summary>
    /// Keeps the worker loop running; setting it to false ends the loop and, through the completion
    /// handler, triggers a restart.
    /// </summary>
    private bool _isalive = false;
    private bool _hasChanged = false;

    #endregion

    #region Constructor

    public ConceptEditor()
    {
      InitializeComponent();

      InitializeModification();

      this.DataContextChanged += ConceptEditor_DataContextChanged;
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
    }

    #endregion

    #region Dependency Properties

    public ConceptElement Element
    {
      get { return (ConceptElement)GetValue(ElementProperty); }
      set { SetValue(ElementProperty, value); }
    }

    public ConceptElement SelectedElement
    {
      get { return (ConceptElement)GetValue(SelectedElementProperty); }
      set { SetValue(SelectedElementProperty, value); }
    }

    public bool IsExpanded
    {
      get { return (bool)GetValue(IsExpandedProperty); }
      set { SetValue(IsExpandedProperty, value); }
    }

    public UInt32 ExpandLevel
    {
      get { return (UInt32)GetValue(ExpandLevelProperty); }
      set { SetValue(ExpandLevelProperty, value); }
    }

    public UInt32 CollapseLevel
    {
      get { return (UInt32)GetValue(CollapseLevelProperty); }
      set { SetValue(CollapseLevelProperty, value); }
    }

    public bool? IsReadOnly
    {
      get { return (bool?)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    public bool ShowRootContainer
    {
      get { return (bool)GetValue(ShowRootContainerProperty); }
      set { SetValue(ShowRootContainerProperty, value); }
    }

    public bool ShowToolBar
    {
      get { return (bool)GetValue(ShowToolBarProperty); }
      set { SetValue(ShowToolBarProperty, value); }
    }

    public bool ShowContextMenu
    {
      get { return (bool)GetValue(ShowContextMenuProperty); }
      set { SetValue(ShowContextMenuProperty, value); }
    }

    public bool AutoSelectFirstElement
    {
      get { return (bool)GetValue(AutoSelectFirstElementProperty); }
      set { SetValue(AutoSelectFirstElementProperty, value); }
    }

    public string CurrentSubject
    {
      get { return (string)GetValue(CurrentSubjectProperty); }
      set { SetValue(CurrentSubjectProperty, value); }
    }

    private static void CurrentSubjectChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs dpChangedEventArgs)
    {
      var editor = ((ConceptEditor)dobj);
      editor.LoadEditControl();
    }

    #endregion

    #region Properties

    /// <summary>
    /// When true, a later DataContext change does not replace an Element that is already set.
    /// </summary>
    public bool KeepFirstElement { get; set; }

    public FrameworkElement EditControl
    {
      get { return this._editControl; }
      set
      {
        if (this._editControl != value)
        {
          this._editControl = value;
          DoPropertyChanged(ConceptEditor.EditControlPropertyName);
        }
      }
    }

    /// <summary>
    /// Stored per root container path under the key TreeColumn_ plus that path. Without a root
    /// container, or before a value is stored, it falls back to the grid width divided by 3.333, so
    /// a 1000 px grid gives about 300 px.
    /// </summary>
    public double TreeColumnWidth
    {
      get 
      { 
        return ConceptTreeView == null 
          ||  ConceptTreeView.RootContainer == null
          ? this.GridEditor.ActualWidth / 3.333
          : UserOptions.ReadDouble("TreeColumn_" + ConceptTreeView.RootContainer.Path,
            this.GridEditor.ActualWidth / 3.333);
      }
      set
      {
        // Widths within 50 px of the grid width are ignored: with a 1000 px grid, 900 is stored
        // and raises PropertyChanged, while 960 is dropped.
        if (ConceptTreeView != null
          && ConceptTreeView.RootContainer != null
          && value < this.GridEditor.ActualWidth - 50)
        {
          UserOptions.WriteDouble("TreeColumn_" + ConceptTreeView.RootContainer.Path, value);
          DoPropertyChanged(ConceptEditor.TreeColumnWidthPropertyName);
        }
      }
    }

    public bool HasChanged { get { return this._hasChanged; } }
    /// <summary>
    /// Clears the change flag and takes a new baseline hash of the selected element for the current
    /// subject; with no selected element the baseline stays cleared.
    /// </summary>
    public void ResetHasChanged()
    {
      this._lastHasChanged = false;
      InitializeModification();

      if (SelectedElement != null)
      {
        _modelBase = SelectedElement.GetHashCode(false, new List<string>(){CurrentSubject});
      }
    }
    private void InitializeModification()
    {
      this._modelBase = string.Empty;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Polls every 200 ms while _isalive is true. When no change is pending it refreshes the
    /// baseline from _modelBase and hashes the element captured at start with the captured subject;
    /// on a mismatch it marks the change once and calls DoChange. The element and subject are fixed
    /// for one run, so following a new selection needs the loop to end and restart.
    /// </summary>
    private void WorkerDoWork(object sender, DoWorkEventArgs e)
    {
      var currentArgs = e.Argument as ConceptElementValidationEventArgs;
      ConceptElement dataChanged = currentArgs.Element;
      var modelBase = this._modelBase;
      var currentSubject = currentArgs.Subject;

      while (this._isalive)
      {
        lock (this)
        {
          if (!this._lastHasChanged)
          {
            modelBase = this._modelBase;
          }
          if (dataChanged != null && !_lastHasChanged)
          {

            string model = dataChanged.GetHashCode(false, new List<string>(){currentSubject});

            if (modelBase != model)
            {
              this._lastHasChanged = true;
              dataChanged.DoChange(currentArgs.Element);
            }
          }

          // Publishes the flag read by HasChanged on every pass, still inside the lock.
          this._hasChanged = this._lastHasChanged;
        }
        Thread.Sleep(200);
      }
    }

    /// <summary>
    /// Runs when the loop ends. It resets the flags and queues a new run on the dispatcher with the
    /// element and subject current at that moment, so the worker follows the latest selection.
    /// </summary>
    private void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
    {
      this._isalive = true;
      this._hasChanged = false;
      this._lastHasChanged = false;
      if (!_worker.IsBusy)
      {
        this.Dispatcher.BeginInvoke(
          new Action(() => _worker.RunWorkerAsync(new ConceptElementValidationEventArgs(SelectedElement, CurrentSubject))));
      }
    }

    private void OnIsReadOnlyChanged()
    {
      if (IsReadOnly.HasValue)
      {
        Editors.SetIsReadOnly(this, IsReadOnly.Value);
      }
    }
    /// <summary>
    /// Clearing _isalive ends the worker's current run, and the completion handler restarts it on
    /// the new element. The reset takes the new baseline under the same lock the worker uses.
    /// </summary>
    private void OnSelectedElementChanged()
    {
      LoadEditControl();

      lock (this)
      {
        this._isalive = false;
        ResetHasChanged();
      }
    }
    /// <summary>
    /// Sends LostFocus to the previous editor before it is replaced. If no element is selected
    /// nothing else happens, and EditControl keeps the old view.
    /// </summary>
    private void LoadEditControl()
    {
      bool unused = true;
      (this._frameworkElement as INotifiableEditor)?.Notification(EditorNotification.LostFocus, ref unused);

      if (SelectedElement != null)
      {
        this._frameworkElement = ConceptModelWpfUtils.GetView(SelectedElement, CurrentSubject);

        // List editors obtained here are switched to CanEdit false.
        if (this._frameworkElement is ConceptDynamicListEditor)
        {
          ((ConceptDynamicListEditor)this._frameworkElement).CanEdit = false;
        }
        else if (this._frameworkElement is ConceptStaticListEditor)
        {
          ((ConceptStaticListEditor)_frameworkElement).CanEdit = false;
        }

        if (this._frameworkElement != null)
        {
          // Only editors implementing INotifiableEditor receive the ChangeElement notification
          // before the view is published.
          if (this._frameworkElement is INotifiableEditor)
          {
            ((INotifiableEditor)this._frameworkElement).Notification(EditorNotification.ChangeElement, ref unused);
          }

          EditControl = this._frameworkElement;
        }
      }
    }

    private void IntilializeBackgroundWorker()
    {
      // Handlers are removed before being attached, so reloading does not subscribe them twice.
      // The worker is started only while idle; otherwise its completion handler restarts it.
      _worker.DoWork -= WorkerDoWork;
      _worker.DoWork += WorkerDoWork;
      _worker.RunWorkerCompleted -= WorkerOnRunWorkerCompleted;
      _worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
      if (!_worker.IsBusy)
      {
        _worker.WorkerSupportsCancellation = true;
        _worker.RunWorkerAsync(new ConceptElementValidationEventArgs(SelectedElement, CurrentSubject));
        this._isalive = true;
      }
    }
    /// <summary>
    /// Detaching the handlers before clearing _isalive keeps the completion handler from restarting
    /// the loop. The worker itself is disposed only when called from Dispose.
    /// </summary>
    private void CleanBackgroundWorker(bool isDisposing = false)
    {
      _worker.DoWork -= WorkerDoWork;
      _worker.RunWorkerCompleted -= WorkerOnRunWorkerCompleted;
      this._isalive = false;
      if (isDisposing)
      {
        _worker.Dispose();
      }
    }
    #endregion

    #region Listeners

    /// <summary>
    /// Raising TreeColumnWidth makes bindings read the stored width now that the grid has an actual
    /// width, and the worker is started afterwards.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
      // Read Width
      DoPropertyChanged("TreeColumnWidth");

      // launch worker
      IntilializeBackgroundWorker();
    }

    /// <summary>
    /// Stops the loop without disposing the worker, so a later Loaded can start it again.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
    {
      CleanBackgroundWorker(false);
    }

    /// <summary>
    /// Element follows the DataContext and becomes null when the new context is not a
    /// ConceptElement, unless KeepFirstElement is set and an element is already present.
    /// </summary>
    private void ConceptEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (Element == null || !KeepFirstElement)
      {
        Element = e.NewValue as ConceptElement;
      }
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Events methods

    /// <summary>
    /// Raised for EditControl and TreeColumnWidth, which are plain properties rather than
    /// dependency properties.
    /// </summary>
    private void DoPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion


    /// <summary>
    /// Detaches the handlers, stops the loop, disposes the worker and clears Element.
    /// </summary>
    public void Dispose()
    {
      this.CleanBackgroundWorker(isDisposing: true);
      this.Element = null;
    }
  }
}
