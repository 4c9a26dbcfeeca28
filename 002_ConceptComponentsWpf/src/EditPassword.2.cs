using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Provides editing capabilities for passwords.</summary>
    public class EditPassword : ContentControl
    {
        /// <summary>
        /// Created on first read so that bindings always get the same command instance.
        /// </summary>
        private WpfCommand _commandUpdate;

        /// <summary>Type initializer of the <see cref="EditPassword"/> class.</summary>
        static EditPassword()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EditPassword), new FrameworkPropertyMetadata(typeof(EditPassword)));
        }

        /// <summary>Gets the command that allows to update the current password.</summary>
        public WpfCommand CommandUpdate
        {
            get
            {
                if (_commandUpdate==null)
                {
                _commandUpdate = new WpfCommand();
                _commandUpdate.Executed+= (sender,e) => Update();
                // Setting Cancel disables the command while either new password field is empty.
                // The old password is only checked later, when the command runs.
                _commandUpdate.CanExecuteChecking+=(sender,e) => e.Cancel = string.IsNullOrEmpty( FirstPassword )|| string.IsNullOrEmpty( SecondPassword );
                }
    
                return _commandUpdate;
            }
        }
        /// <summary>Identifies the <see cref="CurrentPassword"/> dependency property.</summary>
        public static readonly DependencyProperty CurrentPasswordProperty =
            DependencyProperty.Register("CurrentPassword", typeof(HashPassword), typeof(EditPassword), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>Gets or sets the current associated password.</summary>
        public HashPassword CurrentPassword
        {
            get { return (HashPassword)GetValue(CurrentPasswordProperty); }
            set { SetValue(CurrentPasswordProperty, value); }
        }

        /// <summary>Identifies the <see cref="OldPasswordNeeded"/> property.</summary>
        public static readonly DependencyProperty OldPasswordNeededProperty =
            DependencyProperty.Register("OldPasswordNeeded", typeof (bool),typeof (EditPassword));
        /// <summary>Gets or sets the value indicating whether the old password is needed to update the password.</summary>
        public bool OldPasswordNeeded
        {
            get { return (bool) GetValue(OldPasswordNeededProperty); }
            set { SetValue(OldPasswordNeededProperty, value); }
        }

        /// <summary>Identifies the <see cref="ControlPassword"/> dependency property.</summary>
        public static readonly DependencyProperty ControlPasswordProperty =
            DependencyProperty.Register("ControlPassword", typeof(string),typeof(EditPassword),new PropertyMetadata(string.Empty));
        /// <summary>Gets or sets the value of the old password.</summary>
        public string ControlPassword
        {
            get { return (string)GetValue(ControlPasswordProperty); }
            set { SetValue(ControlPasswordProperty, value); }
        }
        /// <summary>Identifies the <see cref="FirstPassword"/> dependency property.</summary>
        public static readonly DependencyProperty FirstPasswordProperty =
            DependencyProperty.Register("FirstPassword", typeof(string),typeof(EditPassword),new PropertyMetadata(string.Empty));
        /// <summary>Gets or sets the value of the new password.</summary>
        public string FirstPassword
        {
            get { return (string)GetValue(FirstPasswordProperty); }
            set { SetValue(FirstPasswordProperty, value); }
        }

        /// <summary>Identifies the <see cref="SecondPassword"/> dependency property.</summary>
        public static readonly DependencyProperty SecondPasswordProperty =
            DependencyProperty.Register("SecondPassword", typeof(string),typeof(EditPassword),new PropertyMetadata(string.Empty));
        /// <summary>Gets or sets the value of the second new password.</summary>
        public string SecondPassword
        {
            get { return (string)GetValue(SecondPasswordProperty); }
            set { SetValue(SecondPasswordProperty, value); }
        }

        /// <summary>Password was updated, triggered by the update button.</summary>
        public static readonly RoutedEvent PasswordUpdatedEvent =
            EventManager.RegisterRoutedEvent("PasswordUpdated",RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(EditPassword));

        /// <summary>Password was updated, triggered by the update button.</summary>
        public event RoutedEventHandler PasswordUpdated
        {
            add { AddHandler(PasswordUpdatedEvent, value); }
            remove { RemoveHandler(PasswordUpdatedEvent, value); }
        }
        /// <summary>Executes <see cref="ChangePassword"/> and clean data.</summary>
        private void Update()
        {
            // Fields are cleared only on success. After a refusal the typed values stay so the
            // user can correct them.
            if (ChangePassword())
            {
                ControlPassword = string.Empty;
                FirstPassword = string.Empty;
                SecondPassword = string.Empty;
            }
        }

        private bool ChangePassword()
        {
            // Checks run in a fixed order: target set, new passwords equal, old password right,
            // new one different. The first failure shows its message and returns false before
            // anything changes.
            if (CurrentPassword==null)
            {
                ConceptMessage.ShowError(Intl.Text(
                    "Concept.Components.Wpf.EditPasswordViewModel.CurrentPasswordHasToBeSet",
                    "The current password has to be set when using this control."));
                return false;
            }

            // String inequality is ordinal, so a difference in case or whitespace alone counts as
            // a mismatch.
            if (FirstPassword != SecondPassword)
            {
                ConceptMessage.ShowError(Intl.Text(
                    "Concept.Components.Wpf.EditPasswordViewModel.NewNoMatch",
                    "The new password you have entered do not match. Please try again."));
                return false;
            }
            // When OldPasswordNeeded is false, neither the control password nor the sameness with
            // the current password is checked.
            if (OldPasswordNeeded)
            {
                if (!CurrentPassword.Check(ControlPassword))
                {
                    ConceptMessage.ShowError(
                        Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.CurrentNoMatch",
                        "The current password you have provided in incorrect."));
                    return false;
                }
                // A new password that passes Check against the current one is refused, but only in
                // this mode.
                if (CurrentPassword.Check(FirstPassword))
                {
                    ConceptMessage.ShowError(
                        Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.Same",
                        "The new password has to be different from your current password."));
                    return false;
                }
            }
            // The HashPassword object is changed in place. CurrentPassword is not reassigned, so
            // no change of that property is raised; listeners learn of the update from
            // PasswordUpdated.
            CurrentPassword.SetPassword(FirstPassword);
            ConceptMessage.ShowInformation(Intl.Text(
                "Concept.Components.Wpf.EditPasswordViewModel.Success",
                "Your password has been changed."));
            // Raised only after the change and the success message. It bubbles up to ancestor
            // elements.
            RaiseEvent(new RoutedEventArgs(PasswordUpdatedEvent));
            return true;
        }
    }
}
