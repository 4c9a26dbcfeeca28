/*
 * Abstract user component holding visibility, a hashed password, a first-login password flag and
 * an account image. Each setter stores the new value and raises a property-change notification
 * under its name constant only when the value actually differs. Setting and checking a password
 * are both handed to the HashPassword component, so this class keeps no password text of its own.
 */
using Concept.Model;

namespace Concept.Components
{
    public abstract class BaseUser : ConceptComponent
    {
        public const string IsVisiblePropertyName = "IsVisible";
        bool _isVisible;
        [ConceptDefaultValue(true)]
        [ConceptSerialized]
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // The inequality guard means assigning the current value again raises no change
                // notification.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    DoPropertyChanged(IsVisiblePropertyName);
                }
            }
        }

        public const string PasswordPropertyName = "Password";
        HashPassword _password;
        [ConceptAutoCreate]
        public HashPassword Password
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

        public const string SetPasswordOnFirstLoginPropertyName = "SetPasswordOnFirstLogin";
        bool _setPasswordOnFirstLogin;
        [ConceptDefaultValue(true)]
        [ConceptSerialized]
        public bool SetPasswordOnFirstLogin
        {
            get { return _setPasswordOnFirstLogin; }
            set
            {
                if (_setPasswordOnFirstLogin != value)
                {
                    _setPasswordOnFirstLogin = value;
                    DoPropertyChanged(SetPasswordOnFirstLoginPropertyName);
                }
            }
        }

        public const string AccountImagePropertyName = "AccountImage";
        UserAccountImage _accountImage;
        [ConceptSerialized]
        [ConceptDefaultValue(UserAccountImage.Monitor)]
        public UserAccountImage AccountImage
        {
            get { return _accountImage; }
            set
            {
                if (_accountImage != value)
                {
                    _accountImage = value;
                    DoPropertyChanged(AccountImagePropertyName);
                }
            }
        }

        /// <summary>
        /// HashPassword.SetPassword ignores null, so passing null leaves the previous password in
        /// force.
        /// </summary>
        public void ChangePassword(string newPassword)
        {
            Password.SetPassword(newPassword);
        }

        /// <summary>
        /// Until a password is set, HashPassword holds the hash of the empty string, so an empty
        /// candidate succeeds.
        /// </summary>
        public bool CheckPassword(string password)
        {
            return Password.Check(password);
        }
    }
}
