/*
 * Provides a templated password-change control that binds to a HashPassword and takes three text
 * inputs: the old password and the new one entered twice. CommandUpdate runs ChangePassword, which
 * checks in a fixed order and shows an error at the first failed check. On success it writes the
 * new password into the bound HashPassword object, raises the bubbling PasswordUpdated event, and
 * then Update clears the three inputs.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
  public class EditPassword : ContentControl
  {
    static EditPassword()
    {
      DefaultStyleKeyProperty.OverrideMetadata (typeof(EditPassword),
                                                            new FrameworkPropertyMetadata(typeof(EditPassword)));
    }

    private WpfCommand _commandUpdate;

    public WpfCommand CommandUpdate
    {
      get
      {
        if (_commandUpdate == null)
        {
          _commandUpdate = new WpfCommand();
          _commandUpdate.Executed += (sender, e) => Update();
          // Cancels the command whenever either new-password field is null or empty, so an update
          // is only attempted once both have content.
          _commandUpdate.CanExecuteChecking += (sender, e) => e.Cancel = string.IsNullOrEmpty(FirstPassword) || string.IsNullOrEmpty(SecondPassword);
        }
        return _commandUpdate;
      }
    }


    /// <summary>
    /// Binds two-way by default, so binding to a view-model property needs no explicit Mode; the
    /// control changes the object's contents but never replaces the reference.
    /// </summary>
    public static readonly DependencyProperty CurrentPasswordProperty = DependencyProperty.Register(
      "CurrentPassword", typeof (HashPassword), typeof (EditPassword),new FrameworkPropertyMetadata(null , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    public HashPassword CurrentPassword
    {
      get
      {
        return (HashPassword) GetValue(CurrentPasswordProperty);
      }

      set
      {
        SetValue(CurrentPasswordProperty, value);
      }
    }

    /// <summary>
    /// Has no metadata, so it starts at false and the old-password checks are skipped unless it is
    /// enabled.
    /// </summary>
    public static readonly DependencyProperty OldPasswordNeededProperty = DependencyProperty.Register(
      "OldPasswordNeeded", typeof (bool), typeof (EditPassword));
    public bool OldPasswordNeeded
    {
      get
      {
        return (bool) GetValue(OldPasswordNeededProperty);
      }

      set
      {
        SetValue(OldPasswordNeededProperty, value);
      }
    }

    /// <summary>
    /// Holds the old password the user typed; it is checked against CurrentPassword only when
    /// OldPasswordNeeded is true.
    /// </summary>
    public static readonly DependencyProperty ControlPasswordProperty = DependencyProperty.Register(
      "ControlPassword", typeof (string), typeof (EditPassword),new PropertyMetadata(string.Empty));

    public string ControlPassword
    {
      get
      {
        return (string) GetValue(ControlPasswordProperty);
      }

      set
      {
        SetValue(ControlPasswordProperty, value);
      }
    }

    public static readonly DependencyProperty FirstPasswordProperty = DependencyProperty.Register(
      "FirstPassword", typeof (string), typeof (EditPassword), new PropertyMetadata(string.Empty));

    public string FirstPassword
    {
      get
      {
        return (string) GetValue(FirstPasswordProperty);
      }

      set
      {
        SetValue(FirstPasswordProperty, value);
      }
    }

    public static readonly DependencyProperty SecondPasswordProperty = DependencyProperty.Register(
      "SecondPassword", typeof (string), typeof (EditPassword), new PropertyMetadata(string.Empty));

    public string SecondPassword
    {
      get
      {
        return (string) GetValue(SecondPasswordProperty);
      }

      set
      {
        SetValue(SecondPasswordProperty, value);
      }
    }

    /// <summary>
    /// Bubbles up the element tree, so an ancestor can react to a successful change without a
    /// handler on this control.
    /// </summary>
    public static readonly RoutedEvent PasswordUpdatedEvent = EventManager.RegisterRoutedEvent(
      "PasswordUpdated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditPassword));

    public event RoutedEventHandler PasswordUpdated
    {
      add
      {
        AddHandler(PasswordUpdatedEvent, value);
      }
      remove
      {
        RemoveHandler(PasswordUpdatedEvent, value);
      }
    }

    /// <summary>
    /// Clears the inputs only on success; after a failed check the typed values stay so the user
    /// can correct them.
    /// </summary>
    private void Update()
    {
      if (ChangePassword())
      {
        ControlPassword = string.Empty;
        FirstPassword = string.Empty;
        SecondPassword = string.Empty;
      }
    }

    /// <summary>
    /// Returns false after showing an error for the first failed check, and returns true only after
    /// the password has been set and the event raised.
    /// </summary>
    private bool ChangePassword()
    {
      if (CurrentPassword == null )
      {
        ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.CurrentPasswordHasToBeSet", "The current password has to be set when using this control."));
        return false;
      }

      // Compares the two new entries with ordinal equality, so "abc" and "abd" fail here, as do
      // "Abc" and "abc", before the old password is looked at.
      if (FirstPassword != SecondPassword)
      {
        ConceptMessage.ShowError(
          Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.NewNoMatch",
                    "The new password you have entered do not match. Please try again."));
        return false;
      }

      if (OldPasswordNeeded)
      {
        // Rejects the change when the typed old password does not verify against the stored hash.
        if (!CurrentPassword.Check(ControlPassword))
        {
          ConceptMessage.ShowError(
            Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.CurrentNoMatch",
                      "The current password you have provided in incorrect."));
          return false;
        }

        // Rejects a new password that already verifies against the stored hash, so re-entering the
        // current password is refused.
        if (CurrentPassword.Check(FirstPassword))
        {
          ConceptMessage.ShowError(Intl.Text("Concept.Components.Wpf.EditPasswordViewModel.Same",
                                             "The new password has to be different from your current password."));
          return false;
        }
      }
      // Mutates the bound HashPassword instance in place; the event is raised only after the new
      // value is stored.
      CurrentPassword.SetPassword(FirstPassword);
      RaiseEvent(new RoutedEventArgs(PasswordUpdatedEvent));
      return true;
    }
  }
}
