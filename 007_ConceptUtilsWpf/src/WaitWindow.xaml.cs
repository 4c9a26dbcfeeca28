/*
 * Shows a modal message window whose OK button is enabled only after a countdown. On load a
 * DownTimer is built from Duration and a one-second DispatcherTimer refreshes the button text
 * until the DownTimer reports Elapsed, then enables the button; until then OnClosing cancels every
 * close request. The static Show blocks the caller through ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public partial class WaitWindow
    {
        #region Private fields

        private DownTimer _downTimer;
        private DispatcherTimer _timer;
        #endregion

        #region public static member
        public static void Show(string title, string message, TimeSpan duration)
        {
            new WaitWindow
            {
                Title = title,
                Message = message,
                Duration = duration
            }
            .ShowDialog();
        }
        #endregion

        public WaitWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        #region Dependency Properties

        #region Message Property

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(WaitWindow), new PropertyMetadata());

        #endregion



        #region Duration property
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Defaults to five seconds; the callback does not run for the default, so the button text
        /// is first set only when Duration is assigned.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(WaitWindow),
            new PropertyMetadata(TimeSpan.FromSeconds(5), OnDurationChanged));

        private static void OnDurationChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var waitWindow = dependencyObject as WaitWindow;
            // TimeSpan.Seconds is the seconds component, 0 to 59, so a Duration of 90 seconds
            // shows 30.
            waitWindow.ButtonOk.Content = Intl.Format(
                "Concept.Utils.Wpf.WaitWindow.Ok",
                "Ok ({0}s)", waitWindow.Duration.Seconds);
        }
        #endregion

        #endregion

        #region Private methods

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _timer.Stop();
            _timer = null;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _downTimer = new DownTimer(Duration);
            // This DispatcherTimer constructor starts the timer at once, ticking every second on
            // the window's dispatcher.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                    DispatcherPriority.Normal, OnTick, Dispatcher);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Before Loaded there is no DownTimer, so closing is allowed; afterwards every close,
            // including from the title bar, is cancelled until Elapsed.
            if (_downTimer != null && !_downTimer.Elapsed)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
        private void OnTick(object sender, EventArgs eventArgs)
        {
            var ts = TimeSpan.FromMilliseconds(_downTimer.Time);
            // Example: a Time of 4300 gives ts.Seconds 4, shown as 5.
            ButtonOk.Content = Intl.Format("Concept.Utils.Wpf.WaitWindow.Ok", "Ok ({0}s)", ts.Seconds + 1);
            if (_downTimer.Elapsed)
            {
                // The localized OK text replaces the countdown, and the button becomes clickable.
                ButtonOk.Content = Intl.OK;
                ButtonOk.IsEnabled = true;
            }
        }

        #endregion

        #region Events and callback related to Button OK

        private void OnButtonOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

    }
}
