/*
 * Two attached bool properties, both true by default, decide whether a window's title bar shows
 * its minimize and maximize buttons. A change to either one goes through OnButtonPropertyChanged,
 * which rewrites the style at once if the window has a handle, or else waits for the window's
 * SourceInitialized event. ApplyStyle always reads both properties, so each call sets both bits
 * together.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Attached HasMinimizeButton / HasMaximizeButton: show or hide a window's minimize and
    /// maximize buttons by setting the WS_MINIMIZEBOX / WS_MAXIMIZEBOX bits of its Win32 style.
    /// A window without a handle yet gets them when its handle is created.
    /// </summary>
    public static class ControlBox
    {
        #region Win32

        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x00010000;
        private const int WS_MINIMIZEBOX = 0x00020000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region Attached properties

        public static readonly DependencyProperty HasMinimizeButtonProperty =
            DependencyProperty.RegisterAttached("HasMinimizeButton", typeof(bool), typeof(ControlBox),
                new PropertyMetadata(true, OnButtonPropertyChanged));

        public static readonly DependencyProperty HasMaximizeButtonProperty =
            DependencyProperty.RegisterAttached("HasMaximizeButton", typeof(bool), typeof(ControlBox),
                new PropertyMetadata(true, OnButtonPropertyChanged));

        public static bool GetHasMinimizeButton(Window window)
        {
            return (bool)window.GetValue(HasMinimizeButtonProperty);
        }

        public static void SetHasMinimizeButton(Window window, bool value)
        {
            window.SetValue(HasMinimizeButtonProperty, value);
        }

        public static bool GetHasMaximizeButton(Window window)
        {
            return (bool)window.GetValue(HasMaximizeButtonProperty);
        }

        public static void SetHasMaximizeButton(Window window, bool value)
        {
            window.SetValue(HasMaximizeButtonProperty, value);
        }

        #endregion

        #region Methods

        private static void OnButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window window = d as Window;
            // Only a Window has a Win32 style to change, so the properties do nothing on any other
            // element.
            if (window == null)
            {
                return;
            }
            // Before SourceInitialized the window has no HWND, so there is no style yet to read or
            // write.
            if (new WindowInteropHelper(window).Handle == IntPtr.Zero)
            {
                // Subscribed once per window whatever the number of changes before the handle.
                window.SourceInitialized -= Window_SourceInitialized;
                window.SourceInitialized += Window_SourceInitialized;
            }
            else
            {
                ApplyStyle(window);
            }
        }

        private static void Window_SourceInitialized(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            // The handler removes itself, so it runs once; any later change finds the handle and
            // goes straight to ApplyStyle.
            window.SourceInitialized -= Window_SourceInitialized;
            ApplyStyle(window);
        }

        private static void ApplyStyle(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            // The style is read, changed and written back, so every other style bit is kept. For
            // example, HasMinimizeButton false turns off WS_MINIMIZEBOX with style &
            // ~WS_MINIMIZEBOX, while the maximize bit follows its own property.
            int style = GetWindowLong(handle, GWL_STYLE);
            style = GetHasMinimizeButton(window) ? style | WS_MINIMIZEBOX : style & ~WS_MINIMIZEBOX;
            style = GetHasMaximizeButton(window) ? style | WS_MAXIMIZEBOX : style & ~WS_MAXIMIZEBOX;
            SetWindowLong(handle, GWL_STYLE, style);
        }

        #endregion
    }
}
