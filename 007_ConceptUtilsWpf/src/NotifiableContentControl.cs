/*
 * Hosts a stack of elements inside the templated grid named PART_Grid, showing only the newest one
 * and closing it through OK and Cancel commands. Show hides every current grid child and appends
 * the new element; HideLastItem removes the newest added element and reveals whatever is then
 * last. Elements implementing INotifiableEditor are asked through paired Before/After
 * notifications with a ref flag, and any step that leaves the flag false stops the open or close.
 * OnApplyTemplate must run before Show or the commands, because it finds the grid and records how
 * many children the template itself supplies.
 */
using Concept.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using System.ComponentModel;
using System.Resources;

namespace Concept.Utils.Wpf
{
    public class NotifiableContentControl : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The element most recently passed to Show; the OK and Cancel handlers notify it and then
        /// set it back to null.
        /// </summary>
        private FrameworkElement _element;
        private const string PartGridName = "PART_Grid";
        private Grid _grid;

        /// <summary>
        /// Registered with no metadata, so it defaults to false, and Title below defaults to null.
        /// </summary>
        public static readonly DependencyProperty SingleCloseButtonProperty =
            DependencyProperty.Register("SingleCloseButton", typeof(bool), typeof(NotifiableContentControl));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(NotifiableContentControl));

        /// <summary>
        /// Overriding the default style key makes WPF look up this control's template in the theme
        /// style keyed by this type, and that template must provide PART_Grid.
        /// </summary>
        static NotifiableContentControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NotifiableContentControl),
                     new FrameworkPropertyMetadata(typeof(NotifiableContentControl)));
        }

        /// <summary>
        /// The showButtons and showTitle arguments are used only for elements that are not
        /// INotifiableEditor; editors always get title and buttons shown. For an editor, BeforeOpen
        /// is sent with the flag set to true, AfterOpen only if the flag is still true, and the
        /// element is added only if both leave it true; otherwise nothing changes.
        /// </summary>
        public void Show(FrameworkElement element, bool showButtons = true, bool showTitle = true)
        {
            if (element is INotifiableEditor)
            {
                bool notifyResult = true;
                ((INotifiableEditor)element).Notification(EditorNotification.BeforeOpen, ref notifyResult);
                if (notifyResult)
                    ((INotifiableEditor)element).Notification(EditorNotification.AfterOpen, ref notifyResult);
                if (notifyResult)
                {
                    // Hides every existing child, template children included, so only the new
                    // element is visible.
                    foreach (FrameworkElement fe in _grid.Children)
                        fe.Visibility = Visibility.Hidden;
                    _grid.Children.Add(element);
                    ShowTitle = true;
                    ShowButtons = true;
                    _element = element;
                }
            }
            else
            {
                foreach (FrameworkElement fe in _grid.Children)
                    fe.Visibility = Visibility.Hidden;
                _grid.Children.Add(element);
                ShowTitle = showTitle;
                ShowButtons = showButtons;
                _element = element;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _grid = base.GetTemplateChild(PartGridName) as Grid;
            if (_grid == null)
                throw new NotSupportedException("The NotifiableContentControl needs a Grid PART named \"PART_Grid\" to work correctly");
            // Baseline count that HideLastItem never goes below: a template grid with 1 child that
            // gets two Show calls has 3 children, and two HideLastItem calls bring it back to 1.
            _gridChildrenCount = _grid.Children.Count;
        }

        private WpfCommand _commandOK;
        private WpfCommand _commandCancel;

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

        /// <summary>
        /// Reveals only the last child; earlier ones stay hidden.
        /// </summary>
        private void ShowLast()
        {
            if (_grid.Children.Count > 0)
                _grid.Children[_grid.Children.Count - 1].Visibility = Visibility.Visible;
        }

        public WpfCommand CommandOK
        {
            get
            {
                // Created on first access and then reused, so the Executed handler is attached
                // only once.
                if (_commandOK == null)
                {
                    _commandOK = new WpfCommand();
                    _commandOK.Executed += delegate(object sender, EventArgs<object> e)
                     {
                         // For an editor, BeforeValidation and then AfterValidation may veto
                         // through the shared flag; on a veto the element stays shown and
                         // OkCallBack is not raised.
                         if (_element is INotifiableEditor)
                         {
                             _notifiableResult = true;
                             ((INotifiableEditor)_element).Notification(EditorNotification.BeforeValidation, ref _notifiableResult);
                             if (_notifiableResult)
                                 ((INotifiableEditor)_element).Notification(EditorNotification.AfterValidation, ref _notifiableResult);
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
                    // Answers every CanExecute check with Cancel set to false.
                    _commandOK.CanExecuteChecking += (sender, e) => e.Cancel = false;
                }
                return _commandOK;
            }
        }

        public WpfCommand CommandCancel
        {
            get
            {
                if (_commandCancel == null)
                {
                    _commandCancel = new WpfCommand();
                    // Same sequence as CommandOK, but with BeforeClose/AfterClose notifications
                    // and CancelCallBack.
                    _commandCancel.Executed += delegate(object sender, EventArgs<object> e)
                     {
                         if (_element is INotifiableEditor)
                         {
                             _notifiableResult = true;
                             ((INotifiableEditor)_element).Notification(EditorNotification.BeforeClose, ref _notifiableResult);
                             if (_notifiableResult)
                                 ((INotifiableEditor)_element).Notification(EditorNotification.AfterClose, ref _notifiableResult);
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
                    _commandCancel.CanExecuteChecking += (sender, e) => e.Cancel = false;
                }
                return _commandCancel;
            }
        }

        /// <summary>
        /// With a baseline of 1 and 2 children, this removes index 1, makes child 0 visible and
        /// sets ShowButtons to 1 &gt; 1, which is false; at the baseline nothing is removed and the
        /// last template child is only made visible.
        /// </summary>
        public void HideLastItem()
        {
            //Remove the last added element
            if (_grid.Children.Count > _gridChildrenCount)
                _grid.Children.RemoveAt(_grid.Children.Count - 1);
            ShowLast();
            ShowButtons = _grid.Children.Count > _gridChildrenCount;
        }

        public event EventHandler OkCallBack;
        public event EventHandler CancelCallBack;

        public const string ShowButtonsPropertyName = "ShowButtons";
        private bool _showButtons = false;
        public const string ShowTitlePropertyName = "ShowTitle";
        private bool _showTitle = false;

        /// <summary>
        /// Plain CLR property rather than a dependency property; it raises PropertyChanged only
        /// when the value actually changes, which is how bindings in the template see updates.
        /// </summary>
        public bool ShowButtons
        {
            get
            {
                return _showButtons;
            }
            set
            {
                if (_showButtons != value)
                {
                    _showButtons = value;
                    DoPropertyChanged(ShowButtonsPropertyName);
                }
            }
        }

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

        #region Public Event

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion //Public Event 

        #region Private Methods

        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));        
        }

        /// <summary>
        /// Shared by both command handlers and reset to true before each notification sequence.
        /// </summary>
        private bool _notifiableResult = true;

        private int _gridChildrenCount;

        #endregion //Private Methods
    }
}
