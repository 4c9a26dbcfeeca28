/*
 * Makes a PasswordBox bindable through the attached Password property, which binds two-way by
 * default. Setting Attach to true subscribes to PasswordChanged, so typed text is copied into
 * Password. A change that comes from the binding is written into the box. The private per-box
 * IsUpdating flag is raised around the copy so that this write-back does not reset the box while
 * the user types.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public static class PasswordBindingHelper
    {
        #region Constants

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBindingHelper),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordBindingHelper), new PropertyMetadata(false, OnAttachedPropertyChanged));
        /// <summary>
        /// Private, so only this class can mark a box as pushing its own text.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBindingHelper));

        #endregion

        #region PasswordProperty

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        #endregion

        #region AttachProperty

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        #endregion

        #region IsUpdatingProperty

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        #endregion

        #region Methods

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Unsubscribing while Password is assigned keeps the assignment from re-entering
            // OnPasswordChanged. The handler is added back afterwards, also on boxes whose Attach
            // is false.
            passwordBox.PasswordChanged -= OnPasswordChanged;

            // When the flag is set, the new value came from this box, so writing it back is
            // skipped.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += OnPasswordChanged;
        }

        private static void OnAttachedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            // Removing on an old true and adding on a new true keeps at most one subscription from
            // Attach toggles.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= OnPasswordChanged;
            }
            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += OnPasswordChanged;
            }
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // The flag stays raised only for the SetPassword call, so the resulting
            // OnPasswordPropertyChanged leaves the box's text alone.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }

        #endregion
    }
}
