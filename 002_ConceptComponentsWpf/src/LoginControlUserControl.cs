/*
 * Login panel with two modes: a graphical mode, where the user picks a name from a list and types
 * a password, and a textual mode, where both are typed. The Mode dependency property switches the
 * visible grid, and its change callback resets state for the new mode. Username, Password and
 * InformationText raise PropertyChanged for bindings. The lazily built commands call the shared
 * RightRepository to log in and out, then update these properties from the result. List selection
 * feeds Username, and SelectFirstUser picks the first visible user on load, on logout and when
 * returning to graphical mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    public partial class LoginControlUserControl : INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to Graphical. WPF runs the change callback only on a real value change, so the
        /// default alone never triggers it; the Loaded handler does the first user selection
        /// instead.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(LoginMode), typeof(LoginControlUserControl), new PropertyMetadata(LoginMode.Graphical, PropertyChangedCallback));

        /// <summary>
        /// Swaps the two grids and resets state for the new mode. Entering Graphical forces
        /// reselection of the first visible user. Entering Textual clears both credentials, so
        /// nothing picked in the list carries over. A value outside the enum throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var view = (LoginControlUserControl)dependencyObject;

            switch ((LoginMode)dependencyPropertyChangedEventArgs.NewValue)
            {
                case LoginMode.Graphical:
                    view.GraphicalGrid.Visibility = Visibility.Visible;
                    view.TextualGrid.Visibility = Visibility.Collapsed;
                    view.SelectFirstUser(true);
                    break;
                case LoginMode.Textual:
                    view.Username = string.Empty;
                    view.Password = string.Empty;
                    view.GraphicalGrid.Visibility = Visibility.Collapsed;
                    view.TextualGrid.Visibility = Visibility.Visible;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion Dependency Properties

        #region MVVM

        /// <summary>
        /// Names passed to PropertyChanged; they must match the property names exactly for bindings
        /// to refresh.
        /// </summary>
        public const string UsernamePropertyName = "Username";
        public const string PasswordPropertyName = "Password";
        public const string InformationTextPropertyName = "InformationText";
        private string _username;
        private string _password;
        private string _informationText;
        private WpfCommand _loginCommand;
        private WpfCommand _logoutCommand;
        private WpfCommand _commandGoToTextualMode;
        private WpfCommand _commandGoToGraphicalMode;

        public LoginControlUserControl()
        {
            InitializeComponent();
            // Once loaded, selects the first visible user only if the list has no selection yet
            // (no force), then puts keyboard focus in the username editor.
            Loaded += (sender, e) =>
                          {
                              SelectFirstUser();
                              UsernameEditor.FocusText();
                          };
        }

        #region public Properties

        public string Username
        {
            get { return _username; }
            set
            {
                // Equal values are skipped, so PropertyChanged fires only on a real change;
                // setting the same text twice raises it once.
                if (_username != value)
                {
                    _username = value;
                    DoPropertyChanged(UsernamePropertyName);
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    DoPropertyChanged(PasswordPropertyName);
                }
            }
        }

        public string InformationText
        {
            get { return _informationText; }
            set
            {
                if (_informationText != value)
                {
                    _informationText = value;
                    DoPropertyChanged(InformationTextPropertyName);
                }
            }
        }

        /// <summary>
        /// CLR wrapper over ModeProperty; values set here or through a binding both reach the
        /// change callback.
        /// </summary>
        public LoginMode Mode
        {
            get { return (LoginMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        #endregion public properties

        public WpfCommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    _loginCommand = new WpfCommand();
                    _loginCommand.Executed += (sender, e) =>
                                                  {
                                                      // Sends the current Username and Password to
                                                      // RightRepository.Login and turns the result into a
                                                      // message.
                                                      LoginResult result = RightRepository.Instance.Login(Username, Password);

                                                      // Success clears the message and BadPassword shows
                                                      // the password message; every other result is
                                                      // reported as a bad username. Both failures clear
                                                      // Password so it must be typed again, while Username
                                                      // is kept.
                                                      if (result.Equals(LoginResult.Success))
                                                      {
                                                          InformationText = string.Empty;
                                                      }
                                                      else if (result.Equals(LoginResult.BadPassword))
                                                      {
                                                          InformationText = Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadPassword", "Login failed : Bad password.");
                                                          Password = string.Empty;
                                                      }
                                                      else
                                                      {
                                                          InformationText = Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadUsername", "Login failed : Bad username.");
                                                          Password = string.Empty;
                                                      }
                                                  };
                }
                return _loginCommand;
            }
        }

        public WpfCommand LogoutCommand
        {
            get
            {
                if (_logoutCommand == null)
                {
                    _logoutCommand = new WpfCommand();

                    _logoutCommand.Executed += (sender, e) =>
                                                   {
                                                       // After logging out, SelectFirstUser reselects only
                                                       // when the list has no selection, so an existing
                                                       // choice stays. The name is then copied from the
                                                       // selected item directly, because keeping the same
                                                       // selection raises no SelectionChanged.
                                                       RightRepository.Instance.Logout();
                                                       SelectFirstUser();
                                                       InformationText = string.Empty;
                                                       Password = string.Empty;
                                                       if (UserListbox.SelectedItem != null)
                                                           Username = (UserListbox.SelectedItem as User).Name;
                                                   };
                }
                return _logoutCommand;
            }
        }

        /// <summary>
        /// Command to go to textual mode.
        /// </summary>
        public WpfCommand CommandGoToTextualMode
        {
            get
            {
                if (_commandGoToTextualMode == null)
                {
                    _commandGoToTextualMode = new WpfCommand();
                    _commandGoToTextualMode.Executed += (sender, e) =>
                                                          {
                                                              // Can go to textual mode only if there is no user logged in
                                                              Mode = LoginMode.Textual;
                                                          };
                    // This is where the no-user rule is enforced: CanExecute is true only while
                    // RightRepository.Instance.CurrentUser is null, so the command is disabled
                    // during a session.
                    _commandGoToTextualMode.CanExecuteChecking += (sender, e) => e.CanExecute = RightRepository.Instance.CurrentUser == null;
                }
                return _commandGoToTextualMode;
            }
        }

        /// <summary>
        /// Command to go to graphical mode.
        /// </summary>
        public WpfCommand CommandGoToGraphicalMode
        {
            get
            {
                if (_commandGoToGraphicalMode == null)
                {
                    _commandGoToGraphicalMode = new WpfCommand();
                    _commandGoToGraphicalMode.Executed += (sender, e) =>
                                                            {
                                                                // Can go to graphical mode only if there is no user logged in
                                                                Mode = LoginMode.Graphical;
                                                            };
                    // Same rule as the textual-mode command: the command is enabled only while
                    // CurrentUser is null.
                    _commandGoToGraphicalMode.CanExecuteChecking += (sender, e) => e.CanExecute = RightRepository.Instance.CurrentUser == null;
                }
                return _commandGoToGraphicalMode;
            }
        }
        #endregion /MVVM

        /// <summary>
        /// Acts only in graphical mode, so list changes made in textual mode do not overwrite a
        /// typed name, and a cleared selection (null) is ignored. After copying the name it moves
        /// focus to the password editor.
        /// </summary>
        private void UserListbox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Mode.Equals(LoginMode.Graphical) && UserListbox.SelectedItem != null)
            {
                Username = (UserListbox.SelectedItem as User).Name;
                passwordEditor.FocusText();
            }

        }

        /// <summary>
        /// Walks RightRepository.Instance.Users in order, selects the first user whose IsVisible is
        /// true, then stops. Without force it does nothing when the list already has a selection;
        /// force is used when entering graphical mode. If no user is visible, nothing changes.
        /// </summary>
        void SelectFirstUser(bool force = false)
        {
            // This unbraced condition guards the whole foreach below, not only its first
            // statement.
            if (UserListbox.SelectedIndex == -1 || force)
            foreach (User user in RightRepository.Instance.Users)
            {
                if (user.IsVisible)
                {
                    // Reselecting the selected user raises no SelectionChanged, so Username is
                    // set here.
                    if (UserListbox.SelectedItem != user) UserListbox.SelectedItem = user;
                    else Username = user.Name;
                    break;
                }
            }
        }

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing is subscribed the event is null
        /// and the call does nothing.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion Events
    }
}
