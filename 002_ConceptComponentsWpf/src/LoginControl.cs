/*
 * Implements a templated login control with three mutually exclusive panels: a graphical user
 * list, a textual username entry, and a set-new-password panel. OnApplyTemplate captures the named
 * parts, and each of them may be absent, so every use checks for null. On Loaded, and after
 * logout, the list selects the last user who logged in, or else the first visible user, and a list
 * selection copies that user's name into Username. LoginCommand either diverts a first-login user
 * to the new-password panel or delegates to RightRepository, then records the successful name in
 * user options. Username, Password, ConfirmPassword and InformationText notify through
 * INotifyPropertyChanged, while Mode and IsCaseSensitive are dependency properties.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Concept.Utils;
using static Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
  /// <summary>
  /// Names the template parts the control looks up in OnApplyTemplate; a template may omit any of
  /// them.
  /// </summary>
  [TemplatePart(Name = PartUsernameEditorName, Type = typeof(StringEditor))]
  [TemplatePart(Name = PartGraphicalGridName, Type = typeof(Panel))]
  [TemplatePart(Name = PartTextualGridName, Type = typeof(Panel))]
  [TemplatePart(Name = PartPasswordEditorName, Type = typeof(PasswordEditor))]
  [TemplatePart(Name = PartUserListboxName, Type = typeof(Selector))]
  [TemplatePart(Name = PartSetNewPasswordPanel, Type = typeof(Panel))]
  public class LoginControl : ContentControl, INotifyPropertyChanged
  {
    #region Constants

    /// <summary>
    /// Is the user-options key under which the last successful login name is persisted between
    /// sessions.
    /// </summary>
    private const string LastUserLoggedNameEntry = "Concept.Components.Wpf.LoginControl.LastUserLogged";

    #endregion

    #region TemplatePart

    private const string PartUsernameEditorName = "UsernameEditor";
    private const string PartGraphicalGridName = "GraphicalGrid";
    private const string PartTextualGridName = "TextualGrid";
    private const string PartPasswordEditorName = "PasswordEditor";
    private const string PartUserListboxName = "UserListbox";
    private const string PartSetNewPasswordPanel = "SetNewPasswordPanel";

    #endregion

    #region Properties

    #region Username

    public const string UsernamePropertyName = "Username";

    private string _username;

    public string Username
    {
      get
      {
        return _username;
      }
      set
      {
        if (_username != value)
        {
          _username = value;
          DoPropertyChanged(UsernamePropertyName);
        }
      }
    }

    /// <summary>
    /// Is static and backed by user options rather than the instance, so every LoginControl shares
    /// it; it reads as an empty string when nothing has been stored.
    /// </summary>
    public static string LastUserLoggedName
    {
      get
      {
        return UserOptions.ReadString(LastUserLoggedNameEntry, string.Empty);
      }
      private set
      {
        UserOptions.WriteString(LastUserLoggedNameEntry, value);
      }
    }

    #endregion

    #region Password

    public const string PasswordPropertyName = "Password";

    /// <summary>
    /// Is reused by the set-new-password panel as the first entry of the new password, alongside
    /// ConfirmPassword.
    /// </summary>
    private string _password;

    public string Password
    {
      get
      {
        return _password;
      }
      set
      {
        if (_password != value)
        {
          _password = value;
          DoPropertyChanged(PasswordPropertyName);
        }
      }
    }

    #endregion

    #region Confirm Password

    public const string ConfirmPasswordPropertyName = "ConfirmPassword";

    private string _confirmPassword;

    public string ConfirmPassword
    {
      get
      {
        return _confirmPassword;
      }
      set
      {
        if (_confirmPassword != value)
        {
          _confirmPassword = value;
          DoPropertyChanged(ConfirmPasswordPropertyName);
        }
      }
    }

    #endregion

    #region InformationText

    public const string InformationTextPropertyName = "InformationText";

    private string _informationText;

    public string InformationText
    {
      get
      {
        return _informationText;
      }
      set
      {
        if (_informationText != value)
        {
          _informationText = value;
          DoPropertyChanged(InformationTextPropertyName);
        }
      }
    }

    #endregion

    #region Mode

    /// <summary>
    /// Defaults to Graphical; the callback runs only on an actual change, so the initial view comes
    /// from the template and not from this metadata.
    /// </summary>
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
      "Mode", typeof (LoginMode), typeof (LoginControl), new PropertyMetadata(LoginMode.Graphical, PropertyChangedCallback));

    public LoginMode Mode
    {
      get
      {
        return (LoginMode)GetValue(ModeProperty);
      }
      set
      {
        SetValue(ModeProperty, value);
      }
    }

    private static void PropertyChangedCallback (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
    {
      var loginView = (LoginControl) dependencyObject;
      var newLoginMode = (LoginMode) dependencyPropertyChangedEventArgs.NewValue;

      // Passes force = true, so switching to Graphical re-selects the first visible user even when
      // a user is already selected.
      loginView.SelectViewFromMode(newLoginMode, true);
    }

    #endregion

    #region IsCaseSensitive

    public static readonly DependencyProperty IsCaseSensitiveProperty = DependencyProperty.Register(
      "IsCaseSensitive", typeof (bool), typeof (LoginControl), new PropertyMetadata(true));

    public bool IsCaseSensitive
    {
      get
      {
        return (bool)GetValue(IsCaseSensitiveProperty);
      }
      set
      {
        SetValue(IsCaseSensitiveProperty, value);
      }
    }

    #endregion

    #endregion

    #region Commands

    #region Login

    private WpfCommand _loginCommand;

    public WpfCommand LoginCommand
    {
      get
      {
        if (_loginCommand == null)
        {
          _loginCommand = new WpfCommand();
          _loginCommand.Executed += (sender, e) =>
          {
            // Keeps the first user whose name matches; with IsCaseSensitive false, "Admin" matches
            // "admin" under the current culture, otherwise an invariant, case-sensitive compare is
            // used.
            _user = RightRepository.Instance.Users.OfType<BaseUser>().AsEnumerable().FirstOrDefault(
              u => !IsCaseSensitive ? string.Compare(u.Name, Username, StringComparison.CurrentCultureIgnoreCase) == 0 : string.Compare(u.Name, Username, StringComparison.InvariantCulture) == 0);

            // A first-login user who types the correct current password is sent to the
            // new-password panel without logging in; the stored _user is what CommandSetPassword
            // later updates.
            if (_user!=null && _user.SetPasswordOnFirstLogin && _user.Password != null && _user.Password.Check(Password ?? string.Empty))
            {
              InformationText = string.Empty;
              ClearPasswords();
              ShowSetNewPasswordView();
              return;
            }


            // The repository performs the real authentication using the same case-sensitivity
            // setting as the lookup above.
            LoginResult result = RightRepository.Instance.Login(Username, Password, IsCaseSensitive);

            // Clears the password fields before the result is examined, so they end up empty on
            // success and on failure alike.
            ClearPasswords();

            if (result == LoginResult.Success)
            {
              InformationText = string.Empty;
              // Stores the repository's user name rather than the typed Username, so the stored
              // casing is what gets remembered.
              LastUserLoggedName = RightRepository.Instance.CurrentUser.Name;
              return;
            }

            // Any result other than Success or BadPassword is reported as a bad username.
            if (result == LoginResult.BadPassword)
            {
              InformationText =
                Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadPassword",
                          "Login failed : Bad password.");
            }
            else
            {
              InformationText =
                Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadUsername",
                          "Login failed : Bad username.");
            }
          };

        }
        return _loginCommand;
      }
    }

    #endregion

    #region Logout

    private WpfCommand _logoutCommand;

    public WpfCommand LogoutCommand
    {
      get
      {
        if (_logoutCommand == null)
        {
          _logoutCommand = new WpfCommand();
          _logoutCommand.Executed += (sender, e) =>
          {
            RightRepository.Instance.Logout();
            // Falls back to forcing the first visible user when the last logged-in user is not
            // visible or not in the list.
            if (!SelectLastUserLoggedIfVisible())
            {
              SelectFirstUser(true);
            }
            ClearPasswords();
            // Copies the selected name directly because the list's selection handler only fills
            // Username in graphical mode.
            if (_userListbox!=null && _userListbox.SelectedItem != null)
            {
              Username = ((BaseUser)_userListbox.SelectedItem).Name;
            }
          };

        }
        return _logoutCommand;
      }
    }

    #endregion

    #region GoToTextualMode

    private WpfCommand _commandGoToTextualMode;

    public WpfCommand CommandGoToTextualMode
    {
      get
      {
        if (_commandGoToTextualMode == null)
        {
          _commandGoToTextualMode = new WpfCommand();
          _commandGoToTextualMode.Executed += (sender, e) => { Mode = LoginMode.Textual; };
          // Both mode switches are enabled only while nobody is logged in.
          _commandGoToTextualMode.CanExecuteChecking += (sender, e) => e.CanExecute = RightRepository.Instance.CurrentUser == null;

        }
        return _commandGoToTextualMode;
      }
    }

    #endregion

    #region GoToGraphicalMode

    private WpfCommand _commandGoToGraphicalMode;

    public WpfCommand CommandGoToGraphicalMode
    {
      get
      {
        if (_commandGoToGraphicalMode == null)
        {
          _commandGoToGraphicalMode = new WpfCommand();
          _commandGoToGraphicalMode.Executed += (sender, e) => { Mode = LoginMode.Graphical; };
          _commandGoToGraphicalMode.CanExecuteChecking += (sender, e) => e.CanExecute = RightRepository.Instance.CurrentUser == null;
        }
        return _commandGoToGraphicalMode;
      }
    }

    #endregion

    #region Back

    private WpfCommand _commandBack;

    public WpfCommand CommandBack
    {
      get
      {
        if (_commandBack == null)
        {
          _commandBack = new WpfCommand();
          // Re-applies the current mode without forcing, which hides the new-password panel and
          // keeps an existing list selection.
          _commandBack.Executed += (sender, e) => SelectViewFromMode(Mode);
          _commandBack.CanExecuteChecking += (sender, e) => e.CanExecute = true;
        }
        return _commandBack;
      }
    }

    #endregion

    #region SetPassword

    private WpfCommand _commandSetPassword;

    public WpfCommand CommandSetPassword
    {
      get
      {
        if (_commandSetPassword == null)
        {
          _commandSetPassword = new WpfCommand();
          _commandSetPassword.Executed += (sender, e) =>
          {
            // Set the new password
            _user.Password.SetPassword(ConfirmPassword);
            // Clears the first-login flag before saving, so the next login follows the normal
            // repository path.
            _user.SetPasswordOnFirstLogin = false;
            RightRepository.Instance.Save();

            //Log on with the new password
            RightRepository.Instance.Login(_user.Name, ConfirmPassword);
            LastUserLoggedName = RightRepository.Instance.CurrentUser.Name;
            SelectViewFromMode(Mode);
          };

          // Requires both entries to be non-blank and ordinally equal, and requires a user from
          // the last login attempt; "new1" and "New1" keep the command disabled.
          _commandSetPassword.CanExecuteChecking += (sender, e) =>
            e.CanExecute = !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(ConfirmPassword) && string.Equals(Password, ConfirmPassword) && _user!=null;

        }
        return _commandSetPassword;
      }
    }
    #endregion

    #endregion Command

    #region Private methods

    /// <summary>
    /// Dispatches on the mode: Graphical clears the passwords, shows the user list and selects the
    /// first user (unconditionally only when forced), while Textual clears the passwords and shows
    /// the text grid.
    /// </summary>
    private void SelectViewFromMode (LoginMode mode, bool force = false)
    {
      switch (mode)
      {
        case LoginMode.Graphical:
          ClearPasswords();
          ShowGraphicalGridView();
          SelectFirstUser(force);
          break;
        case LoginMode.Textual:
          ClearPasswords();
          ShowTextualGridView();
          break;
        default:
          // Reached only for a LoginMode value that is neither Graphical nor Textual.
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Each Show method makes exactly one of the three panels visible and collapses the other two,
    /// skipping any part the template lacks.
    /// </summary>
    private void ShowSetNewPasswordView()
    {
      if (_setNewPasswordPanel!=null)
      {
        _setNewPasswordPanel.Visibility = Visibility.Visible;
      }
      if (_graphicalGrid != null)
      {
        _graphicalGrid.Visibility = Visibility.Collapsed;
      }
      if (_textualGrid != null)
      {
        _textualGrid.Visibility = Visibility.Collapsed;
      }

    }

    private void ShowGraphicalGridView()
    {
      if (_setNewPasswordPanel != null)
      {
        _setNewPasswordPanel.Visibility = Visibility.Collapsed;
      }
      if (_graphicalGrid != null)
      {
        _graphicalGrid.Visibility = Visibility.Visible;
      }
      if (_textualGrid != null)
      {
        _textualGrid.Visibility = Visibility.Collapsed;
      }
    }

    private void ShowTextualGridView ()
    {
      if (_setNewPasswordPanel != null)
      {
        _setNewPasswordPanel.Visibility = Visibility.Collapsed;
      }
      if (_graphicalGrid != null)
      {
        _graphicalGrid.Visibility = Visibility.Collapsed;
      }
      if (_textualGrid != null)
      {
        _textualGrid.Visibility = Visibility.Visible;
      }
    }

    private void ClearPasswords ()
    {
      Password = string.Empty;
      ConfirmPassword = string.Empty;
    }

    /// <summary>
    /// Uses an exact, case-sensitive Equals against the stored name and returns false when there is
    /// no list or no visible match; setting SelectedItem then fills Username through the selection
    /// handler.
    /// </summary>
    private bool SelectLastUserLoggedIfVisible()
    {
      //Select the last user who logged in if visible
      foreach (var user in RightRepository.Instance.Users )
      {
        if ( (_userListbox != null) && user.Name.Equals(LastUserLoggedName) && user.IsVisible)
        {
          _userListbox.SelectedItem = user;
          return true;
        }
      }
      return false;
    }

    private void SelectFirstUser(bool force = false)
    {
      // Here & binds tighter than &&, so the body runs when a list exists and either nothing is
      // selected or force is set.
      if (_userListbox != null && (_userListbox.SelectedIndex == -1) | force)
      {
        foreach (var user in RightRepository.Instance.Users)
        {
          //Search for the first visible user if there is no user selected
          if (user.IsVisible)
          {
            // Assigning an item that is already selected raises no SelectionChanged, so the else
            // branch fills Username and moves focus itself.
            if (_userListbox.SelectedItem != user)
            {
              _userListbox.SelectedItem = user;
            }
            else
            {
              Username = user.Name;
              if (_passwordEditor != null)
              {
                _passwordEditor.FocusText();
              }
            }
            break;
          }
        }
      }
    }

    #endregion

    #region Event Handler

    #region PropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Skips raising the event when no handler is attached.
    /// </summary>
    private void DoPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion

    #region UserListboxOnSelectionChanged

    private void UserListboxOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // In textual mode the typed username is left untouched by list selection changes.
      if (Mode != LoginMode.Graphical)
      {
        return;
      }
      if (_userListbox != null && _userListbox.SelectedItem != null)
      {
        Username = ((BaseUser)_userListbox.SelectedItem).Name;
        if (_passwordEditor!=null)
        {
          _passwordEditor.FocusText();
        }
      }
    }

    #endregion

    #endregion

    #region Constructor

    public LoginControl()
    {
      // Selection is deferred to Loaded so that the template parts fetched in OnApplyTemplate are
      // normally in place; focus goes to the username editor if the template provides one.
      Loaded += (sender, e) =>
      {
        if (!SelectLastUserLoggedIfVisible())
        {
          SelectFirstUser();
        }
        if ( _usernameEditor != null )
        {
          _usernameEditor.FocusText();
        }
      };
    }

    #endregion
    static LoginControl()
    {
      // Makes the theme style keyed by LoginControl provide the template that contains the named
      // parts.
      DefaultStyleKeyProperty.OverrideMetadata (typeof(LoginControl),
                                                            new FrameworkPropertyMetadata(typeof(LoginControl)));
    }

    #region View

    private StringEditor _usernameEditor;
    private PasswordEditor _passwordEditor;
    private Selector _userListbox;
    private Panel _graphicalGrid;
    private Panel _textualGrid;
    private Panel _setNewPasswordPanel;

    public override void OnApplyTemplate ()
    {
      base.OnApplyTemplate();

      // The as casts leave a field null when a part is missing or has another type, which is why
      // every later use checks for null.
      _usernameEditor = GetTemplateChild (PartUsernameEditorName) as StringEditor;
      _passwordEditor = GetTemplateChild (PartPasswordEditorName) as PasswordEditor;

      _userListbox = GetTemplateChild (PartUserListboxName) as Selector;

      if (_userListbox != null)
      {
        // Subscribes to the list so that picking a user fills Username and focuses the password
        // box.
        _userListbox.SelectionChanged += UserListboxOnSelectionChanged;      
      }

      _graphicalGrid = GetTemplateChild (PartGraphicalGridName) as Panel;
      _textualGrid = GetTemplateChild (PartTextualGridName) as Panel;
      _setNewPasswordPanel = GetTemplateChild (PartSetNewPasswordPanel) as Panel;
    }
    #endregion

    /// <summary>
    /// Holds the user found by the last LoginCommand run; it stays null when no name matched.
    /// </summary>
    private BaseUser _user;

  }
}
