/*
 * Hosts a stack of elements in the template's PART_Grid, showing only the newest, with OK and
 * Cancel commands that close it. Show hides existing children and adds the element. For an
 * INotifiableEditor it first sends Show, then Init, and either can veto by setting result to
 * false. OK sends ValidateBegin and ValidateEnd, and Cancel sends CloseBegin and CloseEnd, in the
 * same way. Without a veto, HideLastItem removes the top element, reveals the one beneath and
 * fires OkCallBack or CancelCallBack. OnApplyTemplate must run before Show or the commands because
 * they use _grid.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
  /// <summary>
  /// The NotifiableContentControl implements INotifiableEditor.
  /// It has a Title property that automacically appear in the Control is any parameter object implements INotifiableEditor.
  /// This control is typically used to show a FrameworkElement as result of any program change which triggers
  /// the OnNotifiableEvent for any object in the Notifiable chain to call Show(Element).
  /// </summary>
  public class NotifiableContentControl : ContentControl, INotifyPropertyChanged
  {
		/// <summary>
		/// No default is given, so the value is false.
		/// </summary>
		public static readonly DependencyProperty SingleCloseButtonProperty
				= DependencyProperty.Register("SingleCloseButton", typeof(bool), typeof(NotifiableContentControl));

		/// <summary>
		/// Shared by both commands as the ref argument and reset to true before each chain.
		/// </summary>
		private bool _notifiableResult = true;

    public static readonly DependencyProperty TitleProperty
        = DependencyProperty.Register("Title", typeof(string), typeof(NotifiableContentControl));

    static NotifiableContentControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(NotifiableContentControl), new FrameworkPropertyMetadata(typeof(NotifiableContentControl)));
    }

    /// <summary>
    /// Set by Show to the element just added, and cleared after every OK or Cancel run.
    /// </summary>
    private FrameworkElement _element;

    private const string PartGridName = "PART_Grid";
    private Grid _grid;

	  public event EventHandler OkCallBack;
	  public event EventHandler CancelCallBack;

    public void Show(FrameworkElement element, bool showButtons = true, bool showTitle = true)
    {
      // For editors, showButtons and showTitle are ignored and both become true. On a veto nothing
      // is added and _element keeps its previous value.
      if (element is INotifiableEditor)
      {
        // Init is sent only if the Show notification left result true.
        bool result = true;
        ((INotifiableEditor)element).Notification(EditorNotification.Show, ref result); // forcé .Show au cas où
        if (result)
        {
          ((INotifiableEditor)element).Notification(EditorNotification.Init, ref result);
        }
        if (result)
        {
          // Hides every child, including those from the template, so only the new element is
          // visible.
          foreach (var item in _grid.Children)
          (item as FrameworkElement).Visibility = Visibility.Collapsed;
        _grid.Children.Add(element);
        ShowTitle = true;
        ShowButtons = true;
        _element = element;
      }
    }
      else
      {
        foreach (var item in _grid.Children)
          (item as FrameworkElement).Visibility = Visibility.Collapsed;
        _grid.Children.Add(element);
        ShowTitle = showTitle;
        ShowButtons = showButtons;
        _element = element;
      }
	  }

    /// <summary>
    /// The number of children the template itself places in the grid. HideLastItem never removes
    /// below it and uses it to decide whether buttons stay visible.
    /// </summary>
    private int _gridChildrenCount=0;
    // Called by the engine after everything is loaded: overriding this is abolutely needed for those kind of things
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      _grid = GetTemplateChild(PartGridName) as Grid; // checks if type
      // A template without the grid fails here at once instead of at the first Show.
      if (_grid == null) throw new NotSupportedException("The NotifiableContentControl needs a Grid PART named \"PART_Grid\" to work correctly");
      _gridChildrenCount = _grid.Children.Count;
    }

		public bool SingleCloseButton
		{
			get { return (bool)GetValue(SingleCloseButtonProperty); }
			set { SetValue(SingleCloseButtonProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

    private void ShowLast()
    {
      // Reveals the topmost child, which may be a template child once every shown element is gone.
      if (_grid.Children.Count > 0)
        _grid.Children[_grid.Children.Count - 1].Visibility = Visibility.Visible;
    }

    private WpfCommand _commandOK;

    public WpfCommand CommandOK
    {
      get
      {
        if (_commandOK == null)
        { _commandOK = new WpfCommand();
          _commandOK.Executed += (sender, e) =>
          {
            // If ValidateBegin sets the result to false, ValidateEnd is not sent, the element
            // stays and OkCallBack does not fire.
            if (_element is INotifiableEditor)
            {
              _notifiableResult = true;
              ((INotifiableEditor)_element).Notification(EditorNotification.ValidateBegin, ref _notifiableResult);
              if (_notifiableResult)
              {
                ((INotifiableEditor)_element).Notification(EditorNotification.ValidateEnd, ref _notifiableResult);
              }
              if (_notifiableResult)
              {
                HideLastItem();
                if (OkCallBack != null)
                  OkCallBack(this, e);
              }
            }
            else
            {
              HideLastItem();
              if (OkCallBack != null)
                OkCallBack(this, e);
            }
            _element = null;
          };

          // Cancel is cleared on every check, so no state of this control affects this command.
          _commandOK.CanExecuteChecking += (sender, e) =>
          {
            e.Cancel = false;
          };
        }
        return _commandOK;
      }
    }

    private WpfCommand _commandCancel;

    public WpfCommand CommandCancel
    {
      get
      {
        if (_commandCancel == null)
        {
          _commandCancel = new WpfCommand();
          _commandCancel.Executed += (sender, e) =>
          {
            // Same veto chain as OK, using the close notifications and CancelCallBack.
            if (_element is INotifiableEditor)
            {
              _notifiableResult = true;
              ((INotifiableEditor)_element).Notification(EditorNotification.CloseBegin, ref _notifiableResult);
              if (_notifiableResult)
              {
                ((INotifiableEditor)_element).Notification(EditorNotification.CloseEnd, ref _notifiableResult);
              }
              if (_notifiableResult)
              {
                HideLastItem();
                if (CancelCallBack != null)
                  CancelCallBack(this, e);
              }
            }
            else
            {
              HideLastItem();
              if (CancelCallBack != null)
                CancelCallBack(this, e);
            }
            _element = null;
          };

          _commandCancel.CanExecuteChecking += (sender, e) =>
          {
            e.Cancel = false;
          };
        }
        return _commandCancel;
      }
    }

    public void HideLastItem()
    {
      // Example: a template with 1 child and two shown elements gives 3 children. The first call
      // leaves 2, reveals the first element and keeps the buttons. The second leaves 1 and sets
      // ShowButtons to false. A third call removes nothing.
      if (_grid.Children.Count > _gridChildrenCount) _grid.Children.RemoveAt(_grid.Children.Count - 1);
      ShowLast();
      ShowButtons = _grid.Children.Count > _gridChildrenCount;
    }

    public const string ShowButtonsPropertyName = "ShowButtons";
    private bool _showButtons=false;

    /// <summary>
    /// A plain property that raises PropertyChanged only when the value really changes.
    /// </summary>
    public bool ShowButtons
    {
      get { return _showButtons; }
      set
      {
        if (_showButtons != value)
        {
          _showButtons = value;
          DoPropertyChanged(ShowButtonsPropertyName);
        }
      }
    }

    public const string ShowTitlePropertyName = "ShowTitle";
    private bool _showTitle=false;

    public bool ShowTitle
    {
      get { return _showTitle; }
      set
      {
        if (_showTitle != value)
        {
          _showTitle = value;
          DoPropertyChanged(ShowTitlePropertyName);
        }
      }
    }


    #region General implementation of INotifyPropertyChanged interface:
    public event PropertyChangedEventHandler PropertyChanged;

    private void DoPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
  }


}
