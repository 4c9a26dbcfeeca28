/*
 * Code-behind for a control that changes the password held in a two-way-bound HashPassword. The
 * user types into three string properties: ControlPassword for the current password, and
 * FirstPassword and SecondPassword for the new one. CommandUpdate runs Update, which calls
 * ChangePassword to check these values in a fixed order. On success, ChangePassword sets the new
 * password on the same HashPassword instance, shows a message and raises PasswordUpdated. Update
 * then empties all three fields.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for EditPasswordUserControl.xaml
	/// </summary>
	public partial class EditPasswordUserControl : UserControl
	{
		#region DependencyProperties

		/// <summary>
		/// Binds two-way by default. ChangePassword calls SetPassword on this instance rather than
		/// assigning a new one. If it is left null, every update attempt stops with an error.
		/// </summary>
		public static readonly DependencyProperty CurrentPasswordProperty = DependencyProperty.Register("CurrentPassword", 
			typeof(HashPassword), 
			typeof(EditPasswordUserControl), 
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public HashPassword CurrentPassword
		{
			get { return (HashPassword)GetValue(CurrentPasswordProperty); }
			set { SetValue(CurrentPasswordProperty, value); }
		}

		/// <summary>
		/// This is a plain bool, so it defaults to false. The current-password check and the
		/// same-password check run only when the host sets it to true.
		/// </summary>
		public static readonly DependencyProperty OldPasswordNeededProperty = DependencyProperty.Register("OldPasswordNeeded", typeof(bool), typeof(EditPasswordUserControl));
		public bool OldPasswordNeeded
		{
			get { return (bool)GetValue(OldPasswordNeededProperty); }
			set { SetValue(OldPasswordNeededProperty, value); }
		}

		/// <summary>
		/// The current password typed for verification. It is read only when OldPasswordNeeded is
		/// true.
		/// </summary>
		public static readonly DependencyProperty ControlPasswordProperty = DependencyProperty.Register("ControlPassword", typeof(string), typeof(EditPasswordUserControl), new PropertyMetadata(string.Empty));
		public string ControlPassword
		{
			get { return (string)GetValue(ControlPasswordProperty); }
			set { SetValue(ControlPasswordProperty, value); }
		}

		/// <summary>
		/// The first and second entries of the new password. ChangePassword rejects them unless
		/// they are equal.
		/// </summary>
		public static readonly DependencyProperty FirstPasswordProperty = DependencyProperty.Register("FirstPassword", typeof(string), typeof(EditPasswordUserControl), new PropertyMetadata(string.Empty));
		public string FirstPassword
		{
			get { return (string)GetValue(FirstPasswordProperty); }
			set { SetValue(FirstPasswordProperty, value); }
		}	

		public static readonly DependencyProperty SecondPasswordProperty = DependencyProperty.Register("SecondPassword", typeof(string), typeof(EditPasswordUserControl), new PropertyMetadata(string.Empty));
		public string SecondPassword
		{
			get { return (string)GetValue(SecondPasswordProperty); }
			set { SetValue(SecondPasswordProperty, value); }
		}

		#endregion // DependencyProperties

		#region RoutedEvents

		/// <summary>
		/// The event bubbles, so ancestor elements can handle a successful change without a
		/// reference to this control.
		/// </summary>
		public static readonly RoutedEvent PasswordUpdatedEvent = EventManager.RegisterRoutedEvent("PasswordUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditPasswordUserControl));

		public event RoutedEventHandler PasswordUpdated
		{
			add { AddHandler(PasswordUpdatedEvent, value); }
			remove { RemoveHandler(PasswordUpdatedEvent, value); }
		}

		#endregion RoutedEvents

		#region Commands
		
		private WpfCommand _commandUpdate;
		public WpfCommand CommandUpdate
		{
			get
			{
				// Created on first access, so the Executed and CanExecuteChecking handlers are
				// attached only once.
				if (_commandUpdate == null)
				{
					_commandUpdate = new WpfCommand();
					_commandUpdate.Executed += (sender, e) => Update();
					// Cancel is set whenever either new-password field is null or empty. The two
					// values are compared only later, in ChangePassword.
					_commandUpdate.CanExecuteChecking += (sender, e) => e.Cancel = string.IsNullOrEmpty(FirstPassword) || string.IsNullOrEmpty(SecondPassword);
				}

				return _commandUpdate;
			}
		}

		#endregion Commands

		public EditPasswordUserControl()
		{
			InitializeComponent();
		}

		private void Update()
		{
			// The fields are cleared only after a successful change, so after an error the user
			// can correct what was typed.
			if (ChangePassword())
			{
				ControlPassword = string.Empty;
				FirstPassword = string.Empty;
				SecondPassword = string.Empty;
			};
		}

		private bool ChangePassword()
		{
			if (CurrentPassword == null)
			{
				ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.CurrentPasswordHasToBeSet", "The current password has to be set when using this control."));
				return false;
			}

			if (FirstPassword != SecondPassword)
			{
				ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.NewNoMatch", "The new password you have entered do not match. Please try again."));
				return false;
			}

			if (OldPasswordNeeded)
			{
				// A false result from Check on the typed current password rejects the change
				// before anything else about the new password is checked.
				if (!CurrentPassword.Check(ControlPassword))
				{
					ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.CurrentNoMatch", "The current password you have provided in incorrect."));
					return false;
				}

				// A true result here means the new password matches the stored one, so it is
				// rejected.
				if (CurrentPassword.Check(FirstPassword))
				{
					ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.Same", "The new password has to be different from your current password."));
					return false;
				}
			}

			// This is reached only after every check has passed. The password is set before the
			// event is raised, so handlers already see the new password.
			CurrentPassword.SetPassword(FirstPassword);
			ConceptMessage.ShowInformation(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.Success", "Your password has been changed."));
			RaiseEvent(new RoutedEventArgs(PasswordUpdatedEvent));
			return true;
		}
	}
}
