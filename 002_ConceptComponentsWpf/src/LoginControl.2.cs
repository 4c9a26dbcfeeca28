/*
 * Lets a user log in and out of RightRepository.Instance, either by picking a visible user from a
 * list (graphical mode) or by typing a name (textual mode), with a password in both cases.
 * OnApplyTemplate finds the named template parts, and every later use checks them for null, so a
 * template lacking a part still works with less behavior. Username, Password and InformationText
 * are plain fields whose setters raise PropertyChanged, and the commands read and write them. The
 * list selection, the Loaded handler, logout and the Mode callback all feed Username through the
 * same selection helpers, and a successful login stores the user name in user options.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Allows textual or graphical connection.</summary>
    [TemplatePart(Name = PartUsernameEditorName, Type = typeof(StringEditor))]
    [TemplatePart(Name = PartGraphicalGridName, Type = typeof(Panel))]
    [TemplatePart(Name = PartTextualGridName, Type = typeof(Panel))]
    [TemplatePart(Name = PartPasswordEditorName, Type = typeof(PasswordEditor))]
    [TemplatePart(Name = PartUserListboxName, Type = typeof(Selector))]
    public class LoginControl : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Key under which the last successful user name is stored in user options; it is read back
        /// on Loaded and after logout to preselect that user.
        /// </summary>
        private const string LastUserLoggedNameEntry = "Concept.Components.Wpf.LoginControl.LastUserLogged";
        /// <summary>
        /// Template part names. OnApplyTemplate looks each one up and stores null when the part is
        /// missing or has another type.
        /// </summary>
        private const string PartUsernameEditorName = "UsernameEditor";
        private const string PartGraphicalGridName = "GraphicalGrid";
        private const string PartTextualGridName = "TextualGrid";
        private const string PartPasswordEditorName = "passwordEditor";
        private const string PartUserListboxName = "UserListbox";

        /// <summary>Identifies the <see cref="UsernamePropertyName"/> property name.</summary>
        public const string UsernamePropertyName = "Username";
        /// <summary>Identifies the <see cref="PasswordPropertyName"/> property name.</summary>
        public const string PasswordPropertyName = "Password";
        /// <summary>Identifies the <see cref="InformationTextPropertyName"/> property name.</summary>
        public const string InformationTextPropertyName = "InformationText";

        /// <summary>
        /// These backing fields raise PropertyChanged only through their property setters, so
        /// assigning a field directly notifies no binding.
        /// </summary>
        private string _username;
        private string _password;
        /// <summary>
        /// Commands are created on first get and cached, so each handler is attached once per
        /// instance.
        /// </summary>
        private WpfCommand _loginCommand;
        private WpfCommand _logoutCommand;
        /// <summary>
        /// Template parts stay null until OnApplyTemplate runs, or for good when the template does
        /// not provide them.
        /// </summary>
        private StringEditor _usernameEditor;
        private PasswordEditor _passwordEditor;
        private string _informationText;
        private WpfCommand _commandGoToTextualMode;
        private WpfCommand _commandGoToGraphicalMode;
        private Selector _userListbox;

        /// <summary>Identifies the <see cref="Mode"/> dependency property.</summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(LoginMode), typeof(LoginControl), new PropertyMetadata(LoginMode.Graphical,PropertyChangedCallback));

        /// <summary>Gets or sets the mode of the current control.</summary>
        public LoginMode Mode
        {
            get { return (LoginMode)GetValue(ModeProperty); }
            // PropertyChangedCallback runs only when the value actually changes. The default
            // Graphical value never triggers it, so this class does not set the grids' initial
            // visibility.
            set { SetValue(ModeProperty, value); }
        }
        
        /// <summary>
        /// Read by the static Mode callback to switch visibility. When the template lacks a panel
        /// the field is null and the switch skips it.
        /// </summary>
        internal Panel _graphicalGrid;
        internal Panel _textualGrid;

        /// <summary>Type initializer of the <see cref="LoginControl"/> class.</summary>
        static LoginControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoginControl), new FrameworkPropertyMetadata(typeof(LoginControl)));
        }

        /// <summary>Builds a login control.</summary>
        public LoginControl()
        {
            // Preselection waits for Loaded because it needs the list box found by
            // OnApplyTemplate. The last logged user wins if still present and visible; otherwise
            // the first visible user is chosen, but only when nothing is selected yet.
            Loaded += (sender, e) =>
                          {
                              if (!SelectLastUserLoggedIfVisible())
                                  SelectFirstUser();
                              // Username focus is requested after the selection, whose handler may
                              // already have focused the password editor.
                              if (_usernameEditor != null) _usernameEditor.FocusText();
                          };
        }
        
        /// <summary>Called when the template changed.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _usernameEditor =  GetTemplateChild(PartUsernameEditorName) as StringEditor;
            _passwordEditor = GetTemplateChild(PartPasswordEditorName) as PasswordEditor;
            _userListbox = GetTemplateChild(PartUserListboxName) as Selector;
            // In graphical mode this handler copies the picked user's name into Username and moves
            // focus to the password editor.
            if (_userListbox != null) _userListbox.SelectionChanged+=UserListbox_OnSelectionChanged;
            _graphicalGrid = GetTemplateChild(PartGraphicalGridName) as Panel;
            _textualGrid = GetTemplateChild(PartTextualGridName) as Panel;
        }
        /// <summary>Gets or sets the username.</summary>
        public string Username
        {
            get { return _username; }
            set
            {
                // Equal strings, including two nulls, raise no PropertyChanged.
                if (_username!=value)
                {
                    _username = value;
            DoPropertyChanged(UsernamePropertyName);
                }
            }
        }
        /// <summary>Gets the last loogged username.</summary>
        /// <see cref="Username"/>
        public static string LastUserLoggedName
        {
            // Static, so every LoginControl reads the same options entry. It returns an empty
            // string when nothing has been written.
            get { return UserOptions.ReadString(LastUserLoggedNameEntry, string.Empty); }
            // Private: only a successful login writes it.
            private set
            {
                UserOptions.WriteString(LastUserLoggedNameEntry, value);
            }
        }
        /// <summary>Gets or sets the password.</summary>
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password!=value)
                {
                    _password = value;
            DoPropertyChanged(PasswordPropertyName);
                }
            }
        }
        /// <summary>Gets or sets the information text displayed to the user.</summary>
        public string InformationText
        {
            get { return _informationText; }
            set
            {
                if (_informationText!=value)
                {
                    _informationText = value;
                    DoPropertyChanged(InformationTextPropertyName);
                }
            }
        }
        /// <summary>Gets the command that allows to login.</summary>
        public WpfCommand LoginCommand
        {
            get
            {
                if (_loginCommand==null)
                {
                    _loginCommand = new WpfCommand();
                    _loginCommand.Executed+= (sender,e) =>
                                                 {
                                                     // Username and Password go to the repository as they
                                                     // are; the result selects one of the three branches
                                                     // below.
                                                     var login = RightRepository.Instance.Login(Username, Password);
                                                     if (login==LoginResult.Success)
                                                     {
                                                         // The stored name comes from the repository's
                                                         // current user, not from Username, so it matches the
                                                         // User.Name that SelectLastUserLoggedIfVisible
                                                         // compares against.
                                                         LastUserLoggedName = RightRepository.Instance.CurrentUser.Name;
                                                         InformationText = string.Empty;
                                                     }
                                                     else if (login== LoginResult.BadPassword)
                                                     {
                                                         // A bad password keeps Username, so only the
                                                         // password has to be typed again.
                                                         InformationText = Intl.Text(
                                                             "Concept.Components.Wpf.LoginControlViewModel.BadPassword",
                                                             "Login failed : Bad password.");
                                                         Password = string.Empty;
                                                     }
                                                     else
                                                     {
                                                 // Any result other than Success or BadPassword is
                                                 // reported as a bad username.
                                                 InformationText = Intl.Text(
                                                     "Concept.Components.Wpf.LoginControlViewModel.BadUsername",
                                                     "Login failed : Bad username.");
                                                         Password = string.Empty;
                                                     }
                                                 };
                }
                return _loginCommand; 
            }
        }
        /// <summary>Gets the command that allows to logout.</summary>
        public WpfCommand LogoutCommand
        {
            get
            {
                if (_logoutCommand==null)
                {
                    _logoutCommand = new WpfCommand();
                    _logoutCommand.Executed+= (sender,e) =>
                                                  {
                                                      // After logout the list is reselected: the last
                                                      // logged user if visible, otherwise the first
                                                      // visible one, forced even when something is already
                                                      // selected.
                                                      RightRepository.Instance.Logout();
                                                      if (!SelectLastUserLoggedIfVisible()) SelectFirstUser(true);
                                                      InformationText = string.Empty;
                                                      Password = string.Empty;
                                                      // Username is copied from the selection here because
                                                      // the SelectionChanged handler ignores textual mode
                                                      // and is not raised when the selected item did not
                                                      // change.
                                                      if (_userListbox!=null && _userListbox.SelectedItem!=null)
                                                      Username = ((User)_userListbox.SelectedItem).Name;


                                                  };
                }
                return _logoutCommand;
            }
        }
        /// <summary>Gets the command to execute to return to textual mode.</summary>
        public WpfCommand CommandGoToTextualMode
        {
            get
            {
                if (_commandGoToTextualMode==null)
                {
                    _commandGoToTextualMode = new WpfCommand();
                    // Switching goes through the Mode property, so PropertyChangedCallback does
                    // the grid swap and the field reset.
                    _commandGoToTextualMode.Executed+= (sender,e) => Mode = LoginMode.Textual;
                    _commandGoToTextualMode.CanExecuteChecking+=(sender,e) =>
                                                                    {
                                                                        // Mode can be changed only while nobody is logged
                                                                        // in; the same rule guards the graphical command.
                                                                        e.CanExecute = RightRepository.Instance.CurrentUser==null;
                                                                    };
                }
                return _commandGoToTextualMode;
            }
        }
        /// <summary>Gets the command to execute to return to graphical mode.</summary>
        public WpfCommand CommandGoToGraphicalMode
        {
            get
            {
                if (_commandGoToGraphicalMode==null)
                {
                    _commandGoToGraphicalMode  = new WpfCommand();
                    _commandGoToGraphicalMode.Executed+= (sender,e) => Mode = LoginMode.Graphical;
                    _commandGoToGraphicalMode.CanExecuteChecking+=(sender,e) =>
                                                                    {
                                                                        e.CanExecute = RightRepository.Instance.CurrentUser==null;
                                                                    };
                }
                return _commandGoToGraphicalMode;
            }
        }
        /// <summary>Called when the mode changed to setup the validity of the form.</summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The cast holds because the callback is registered only on LoginControl's Mode
            // property.
            LoginControl loginControl = (LoginControl) dependencyObject;
            switch ((LoginMode) dependencyPropertyChangedEventArgs.NewValue)
            {
                case LoginMode.Graphical:
                    // Graphical mode shows the list and forces the first visible user into the
                    // selection, which in turn sets Username. Any password typed so far is kept.
                    if (loginControl._graphicalGrid!=null) loginControl._graphicalGrid.Visibility = Visibility.Visible;
                    if (loginControl._textualGrid!=null) loginControl._textualGrid.Visibility = Visibility.Collapsed;
                    loginControl.SelectFirstUser(true);
                    break;
                case LoginMode.Textual:
                    // Textual mode clears both credentials, so a name picked from the list does
                    // not carry over into typed input.
                    loginControl.Username = string.Empty;
                    loginControl.Password = string.Empty;
                    if (loginControl._graphicalGrid!=null) loginControl._graphicalGrid.Visibility = Visibility.Collapsed;
                    if (loginControl._textualGrid!=null) loginControl._textualGrid.Visibility = Visibility.Visible;
                    break;
                default:
                    // Reached only for a LoginMode value outside the two handled ones, such as an
                    // integer cast to the enum.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>Takes the selected user as username when in graphical mode.</summary>
        private void UserListbox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored in textual mode so list changes never overwrite a typed name. A cleared
            // selection with a null item is ignored too.
            if (Mode== LoginMode.Graphical && _userListbox!=null && _userListbox.SelectedItem!=null )
                {
                    Username = ((User) _userListbox.SelectedItem).Name;
                    if (_passwordEditor!=null) _passwordEditor.FocusText();
                }
        }


        /// <summary>Tries to select the item corresponding to the last login name.</summary>
        private bool SelectLastUserLoggedIfVisible()
        {
            // Walks the users in repository order. Example: users A (hidden) and B (visible) with
            // A last logged returns false, so the caller falls back to SelectFirstUser, which
            // picks B. It also returns false when there is no list box.
            foreach (User user in RightRepository.Instance.Users)
            {
                if (_userListbox != null && user.Name.Equals(LastUserLoggedName) && user.IsVisible)
                {
                    _userListbox.SelectedItem = user;
                    return true; 
                }
            }
            return false;
        }

        /// <summary>
        /// Logout and the switch to graphical mode pass force true to override an existing
        /// selection; Loaded passes nothing and keeps one.
        /// </summary>
        private void SelectFirstUser(bool force= false)
        {
            // List present and (nothing selected or force). If no user is visible, the selection
            // is left unchanged.
            if (_userListbox != null && (_userListbox.SelectedIndex == -1 || force))
            {
                foreach (User user in RightRepository.Instance.Users)
                {
                    if (user.IsVisible)
                    {
                        // Reselecting the selected user raises no SelectionChanged, so Username is
                        // set here.
                        if (_userListbox.SelectedItem != user) _userListbox.SelectedItem = user;
                        else Username = user.Name;
                        break;
                    }
                }
            }
        }
        
        /// <summary>Triggered when a property changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Events to all listeners.</summary>
        /// <param name="propertyName">Name of the changed property.</param>
        private void DoPropertyChanged(string propertyName)
        {
            // With no subscribers the delegate is null, and this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
