/*
 * Login panel with two modes. In graphical mode, picking a user in UserListbox fills Username and
 * moves focus to the password box; in textual mode both fields are typed. Username, Password and
 * InformationText raise PropertyChanged, and the commands work on the shared
 * RightRepository.Instance singleton. Login writes the outcome to InformationText, logout returns
 * the panel to a selected user with an empty password, and the two mode switches are enabled only
 * while nobody is logged in. SelectFirstUser is shared by loading, logout and the switch back to
 * graphical mode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf {
    /// <summary>
    /// Interaction logic for LoginControlUserControl.xaml
    /// </summary>
    public partial class LoginControlUserControl : UserControl, INotifyPropertyChanged 
    {
        public LoginControlUserControl()
        {
            InitializeComponent();
            // Selection and focus are done on Loaded rather than in the constructor, since focus
            // can only move to an element in a loaded tree. If Loaded fires again, SelectFirstUser
            // without force keeps an existing selection.
            this.Loaded += (sender, e) => 
            {
                this.SelectFirstUser();
                this.UsernameEditor.FocusText();
            };
               
        }

        #region Username - implements INotifyPropertyChanged

        public const string UsernamePropertyName = "Username";
        private string _username;

        public string Username {
            get
            {
                return _username;
            }

            set {
                // Assigning an equal string returns early, so a set that changes nothing raises no
                // PropertyChanged.
                if (_username == value)
                    return;

                _username = value;

                // Notify listeners that the value changed.
                this.DoPropertyChanged(UsernamePropertyName);
            }
        }

        #endregion

        #region Password - implements INotifyPropertyChanged

        public const string PasswordPropertyName = "Password";
        private string _password;

        /// <summary>
        /// Cleared to string.Empty after either login failure, on logout and on the switch to
        /// textual mode.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (_password == value)
                    return;

                _password = value;

                // Notify listeners that the value changed.
                this.DoPropertyChanged(PasswordPropertyName);
            }
        }

        #endregion
        
        #region InformationText - implements INotifyPropertyChanged

        public const string InformationTextPropertyName = "InformationText";
        private string _informationText;

        /// <summary>
        /// Empty after a successful login or a logout; otherwise it holds the localized failure
        /// text from Intl.Text.
        /// </summary>
        public string InformationText
        {
            get
            {
                return _informationText;
            }

            set
            {
                if (_informationText == value)
                    return;

                _informationText = value;

                // Notify listeners that the value changed.
                this.DoPropertyChanged(InformationTextPropertyName);
            }
        }

        #endregion

        #region Mode

        public LoginMode Mode
        {
            get { return (LoginMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// The default is Graphical. WPF does not run the changed callback for a default value, so
        /// the initial selection comes from the Loaded handler, and the callback runs only on real
        /// changes such as those made by the two GoTo commands.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
          DependencyProperty.Register("Mode", typeof(LoginMode), typeof(LoginControlUserControl), new PropertyMetadata(LoginMode.Graphical, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var view = (LoginControlUserControl)dependencyObject;
            switch ((LoginMode)dependencyPropertyChangedEventArgs.NewValue) {
                case LoginMode.Graphical:
                    view.GraphicalGrid.Visibility = Visibility.Visible;
                    view.TextualGrid.Visibility = Visibility.Collapsed;
                    // force reselects the first visible user even when one is already selected, so
                    // coming back from textual mode fills the Username that textual mode had
                    // cleared.
                    view.SelectFirstUser(true);
                    break;
                case LoginMode.Textual:
                    // Both fields are emptied so nothing chosen in graphical mode carries over
                    // into the typed form.
                    view.Username = string.Empty;
                    view.Password = string.Empty;
                    view.GraphicalGrid.Visibility = Visibility.Collapsed;
                    view.TextualGrid.Visibility = Visibility.Visible;
                    break;
                default:
                    // Reached only for a value outside the two enum members, such as an integer
                    // cast to LoginMode.
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region LoginCommand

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
                        // On success the message is cleared and the password kept. Any result
                        // other than Success or BadPassword is reported as a bad username, and on both
                        // failures the password is cleared.
                        LoginResult result = RightRepository.Instance.Login(this.Username, this.Password);
                        switch (result)
                        {
                            case LoginResult.Success:
                                this.InformationText = string.Empty;
                                break;
                            case LoginResult.BadPassword:
                                this.InformationText = Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadPassword", "Login failed : Bad password.");
                                this.Password = string.Empty;
                                break;
                            default:
                                this.InformationText = Intl.Text("Concept.Components.Wpf.LoginControlViewModel.BadUsername", "Login failed : Bad username.");
                                this.Password = string.Empty;
                                break;
                        }
                    };
                }
                return _loginCommand;
            }
        }

        #endregion

        #region LogoutCommand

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
                        // Logout runs first. SelectFirstUser acts only when nothing is selected,
                        // so the previously chosen user usually stays selected. Its name is then
                        // copied into Username directly, which also covers textual mode, where the
                        // selection handler does nothing.
                        RightRepository.Instance.Logout();
                        this.SelectFirstUser();
                        this.InformationText = string.Empty;
                        this.Password = string.Empty;
                        if (this.UserListbox.SelectedItem != null)
                            this.Username = ((BaseUser)this.UserListbox.SelectedItem).Name;
                    };
                }
                return _logoutCommand;
            }
        }

        #endregion

        #region CommandGoToTextualMode

        private WpfCommand _commandGoToTextualMode;

        public WpfCommand CommandGoToTextualMode
        {
            get
            {
                if (_commandGoToTextualMode == null)
                {
                    _commandGoToTextualMode = new WpfCommand();
                    _commandGoToTextualMode.Executed += (sender, e) =>
                    {
                        this.Mode = LoginMode.Textual;
                    };
                    _commandGoToTextualMode.CanExecuteChecking += (sender, e) =>
                    {
                        // The switch is enabled only while CurrentUser is null, that is, while
                        // nobody is logged in; the graphical switch below uses the same rule.
                        e.CanExecute = RightRepository.Instance.CurrentUser == null;
                    };
                }
                return _commandGoToTextualMode;
            }
        }

        #endregion
        
        #region CommandGoToGraphicalMode

        private WpfCommand _commandGoToGraphicalMode;

        public WpfCommand CommandGoToGraphicalMode
        {
            get
            {
                if (_commandGoToGraphicalMode == null)
                {
                    _commandGoToGraphicalMode = new WpfCommand();
                    _commandGoToGraphicalMode.Executed += (sender, e) =>
                    {
                        this.Mode = LoginMode.Graphical;
                    };
                    _commandGoToGraphicalMode.CanExecuteChecking += (sender, e) =>
                    {
                        e.CanExecute = RightRepository.Instance.CurrentUser == null;
                    };
                }
                return _commandGoToGraphicalMode;
            }
        }

        #endregion

        private void UserListbox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // In textual mode, selection changes are ignored so typed names are not overwritten. A
            // null selection, as when the list is cleared, is skipped too.
            if (Mode == LoginMode.Graphical && UserListbox.SelectedItem != null) {
                Username = ((BaseUser)this.UserListbox.SelectedItem).Name;
                passwordEditor.FocusText();
            }
        }

        private void SelectFirstUser(bool force = false)
        {
            // The non-short-circuit | evaluates both sides, which does nothing extra here because
            // both are plain reads. The body runs when nothing is selected (index -1) or when
            // forced.
            if (this.UserListbox.SelectedIndex == -1 | force)
            {
                // Takes the first user with IsVisible set, in repository order. If no user is
                // visible, the selection and Username stay as they were.
                foreach (BaseUser user in RightRepository.Instance.Users)
                {
                    if (user.IsVisible)
                    {
                        // Reselecting the selected user raises no SelectionChanged, so Username is
                        // set here.
                        if (this.UserListbox.SelectedItem != user) this.UserListbox.SelectedItem = user;
                        else this.Username = user.Name;
                        return;
                    }
                }

            }
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call cannot lead to a null invocation.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
