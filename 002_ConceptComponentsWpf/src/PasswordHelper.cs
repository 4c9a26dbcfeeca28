/*
 * Attached properties that make a PasswordBox's text bindable. Setting Attach to true subscribes
 * PasswordChanged, which copies each edit into the attached Password property. While copying, an
 * IsUpdating flag is set so the change callback does not write the same text back into the box.
 * When the binding source changes Password instead, the callback writes the value into the box
 * with its handler detached.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Must be used in order to be able to bind the password boxes if needed.
	/// Please read this article: <see href="http://www.wpftutorial.net/PasswordBox.html"/>
	/// </summary>
	public static class PasswordHelper
	{
		/// <summary>
		/// The boolean property to attach.
		/// </summary>
		public static readonly DependencyProperty AttachProperty =
			DependencyProperty.RegisterAttached(
			"Attach",
			typeof(bool),
			typeof(PasswordHelper),
			new PropertyMetadata(false, Attach));

		public static void SetAttach(DependencyObject dp, bool value)
		{
			dp.SetValue(AttachProperty, value);
		}

		public static bool GetAttach(DependencyObject dp)
		{
			return (bool)dp.GetValue(AttachProperty);
		}

		/// <summary>
		/// Defaults to an empty string. Every change runs OnPasswordPropertyChanged, whatever the
		/// source of the change.
		/// </summary>
		public static readonly DependencyProperty PasswordProperty =
			DependencyProperty.RegisterAttached(
			"Password",
			typeof(string),
			typeof(PasswordHelper),
			new FrameworkPropertyMetadata(
				string.Empty, new PropertyChangedCallback(OnPasswordPropertyChanged)));

		public static string GetPassword(DependencyObject dp)
		{
			return (string)dp.GetValue(PasswordProperty);
		}

		public static void SetPassword(DependencyObject dp, string value)
		{
			dp.SetValue(PasswordProperty, value);
		}

		/// <summary>
		/// A private per-box flag that is true only while PasswordChanged is pushing the box's own
		/// text into Password.
		/// </summary>
		private static readonly DependencyProperty IsUpdatingProperty =
			DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

		private static bool GetIsUpdating(DependencyObject dp)
		{
			return (bool)dp.GetValue(IsUpdatingProperty);
		}

		private static void SetIsUpdating(DependencyObject dp, bool value)
		{
			dp.SetValue(IsUpdatingProperty, value);
		}

		private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			PasswordBox passwordBox = sender as PasswordBox;
			// The handler is removed before assigning Password and added back afterwards. This
			// keeps the assignment from triggering PasswordChanged, and leaves the box with one
			// subscription whether or not Attach was set.
			passwordBox.PasswordChanged -= PasswordChanged;

			if (!(bool)GetIsUpdating(passwordBox))
			{
				passwordBox.Password = (string)e.NewValue;
			}
			passwordBox.PasswordChanged += PasswordChanged;
		}

		private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			PasswordBox passwordBox = sender as PasswordBox;

			if (passwordBox == null)
				return;

			// Going from true to false unsubscribes the handler; going from false to true
			// subscribes it. Targets that are not a PasswordBox are ignored.
			if ((bool)e.OldValue)
			{
				passwordBox.PasswordChanged -= PasswordChanged;
			}
			if ((bool)e.NewValue)
			{
				passwordBox.PasswordChanged += PasswordChanged;
			}
		}

		private static void PasswordChanged(object sender, RoutedEventArgs e)
		{
			PasswordBox passwordBox = sender as PasswordBox;
			// SetPassword runs the change callback synchronously. The flag makes that callback
			// skip assigning the box's Password.
			SetIsUpdating(passwordBox, true);
			SetPassword(passwordBox, passwordBox.Password);
			SetIsUpdating(passwordBox, false);
		}
	}
}
