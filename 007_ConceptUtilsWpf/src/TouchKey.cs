/*
 * Models one key of an on-screen keyboard. It holds captions for the plain, Shift and Altgr levels
 * and exposes three display signs (central, upper, lower), raising PropertyChanged so bound views
 * refresh. The signs are rearranged whenever the owning keyboard reports a modifier change.
 * Executing CommandPressed types the central sign into the element that has keyboard focus, then
 * clears a Shift or Altgr modifier on the owner. The signs are copied from the captions only in
 * ManageKeyModifier, so the captions must be set before the modifier changes.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
             
namespace Concept.Utils.Wpf
{
    public class TouchKey : INotifyPropertyChanged
    {
        #region members

        /// <summary>
        /// These names are passed to PropertyChanged and must match the property names exactly, or
        /// bindings will not update.
        /// </summary>
        public const string CentralSignPropertyName = "CentralSign";
        public const string UpperSignPropertyName = "UpperSign";
        public const string LowerSignPropertyName = "LowerSign";

        string _centralSign;
        string _lowerSign;
        string _upperSign;

        /// <summary>
        /// Which of the two is set depends on the constructor used. With the parameterless
        /// constructor both stay null, so the key neither follows nor resets any modifier.
        /// </summary>
        readonly TouchKeyboard _keyboard;
        readonly TouchKeyboardControl _keyboardControl;

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region  properties

        public int Id { get; set; }

        public string Code { get; set; }

        public bool IsCaseSensitive { get; set; }

        public string Description { get; set; }

        public bool IsShifted
        {
            get
            {
                return true;
            }
                
        }

        public string Caption { get; set; }

        public string ShiftCaption { get; set; } 

        public string AltCaption { get; set; }
        
        public string AltgrCaption { get; set; }

        /// <summary>
        /// The central sign is the text typed when the key is pressed. Assigning an equal value
        /// raises no notification.
        /// </summary>
        public string CentralSign
        {
            get
            {
                return _centralSign;
            }
            set
            {
                if (_centralSign != value)
                {
                    _centralSign = value;
                    DoPropertyChanged(CentralSignPropertyName);
                }
            }
        }

        public string UpperSign
        {
            get
            {
                return _upperSign;
            }
            set
            {
                if (_upperSign != value)
                {
                    // For case-sensitive keys the stored value is always empty, whatever is
                    // assigned, so bindings see an empty upper sign.
                    _upperSign = IsCaseSensitive ? string.Empty : value;
                    DoPropertyChanged(UpperSignPropertyName);
                }
            }
        }

        public string LowerSign
        {
            get
            {
                return _lowerSign;
            }
            set
            {
                if (_lowerSign != value)
                {
                    _lowerSign = value;
                    DoPropertyChanged(LowerSignPropertyName);
                }
            }
        }

        public WpfCommand CommandPressed { get; private set; }

        #endregion

        public TouchKey()
        {
            // The command and its handler are set up only here, and the other constructors chain
            // to this one through this(), so every key gets the same press behaviour.
            CommandPressed = new WpfCommand();

            CommandPressed.Executed += (sender, e) =>
                                           {
                                               // The sign is typed before the modifier is reset, so
                                               // the text sent is the one shown under the modifier
                                               // active at the moment of the press.
                                               RaiseTextInputEvent(CentralSign);
                                               // Shift and Altgr last for one key and are set back
                                               // to None here, while Caps and Alt stay set.
                                               if (_keyboard != null && ( _keyboard.KeyModifier == TouchKeyModifier.Shift
                                                                          || _keyboard.KeyModifier ==TouchKeyModifier.Altgr))
                                                   _keyboard.KeyModifier = TouchKeyModifier.None;
                                               if (_keyboardControl != null && (_keyboardControl.KeyModifier == TouchKeyModifier.Shift
                                                                          || _keyboardControl.KeyModifier == TouchKeyModifier.Altgr))
                                                   _keyboardControl.KeyModifier = TouchKeyModifier.None;
                                           };
        }

        /// <summary>
        /// The keyboard must not be null, since its event is subscribed at once. The signs stay
        /// null until KeyModifierChanged first fires, because nothing sets them here.
        /// </summary>
        public TouchKey(TouchKeyboard keyboard):this()
        {
            _keyboard = keyboard;
            _keyboard.KeyModifierChanged += ManageKeyModifier;
        }

        /// <summary>
        /// Keys built by a TouchKeyboardControl follow its modifier the same way, and reset its
        /// Shift or Altgr after one key.
        /// </summary>
        public TouchKey(TouchKeyboardControl keyboard):this()
        {
            _keyboardControl = keyboard;
            _keyboardControl.KeyModifierChanged += ManageKeyModifier;
        }


        /// <summary>
        /// The sender must be the TouchKeyboard or TouchKeyboardControl itself, since it is cast
        /// to read the modifier.
        /// </summary>
        void ManageKeyModifier(object sender, EventArgs e)
        {
            // Example: with Caption "a", ShiftCaption "A" and AltgrCaption "@", Shift shows "A"
            // centre, "a" above and "@" below. Under Caps, a case-sensitive key shows ShiftCaption
            // in the centre and other keys show Caption. Alt falls through to the plain layout.
            switch (sender is TouchKeyboardControl ? ((TouchKeyboardControl) sender).KeyModifier : ((TouchKeyboard) sender).KeyModifier)
            {
                case TouchKeyModifier.Altgr:
                    CentralSign = AltgrCaption;
                    UpperSign = ShiftCaption;
                    LowerSign = Caption;
                    break;
                case TouchKeyModifier.Caps:
                    CentralSign = IsCaseSensitive ? ShiftCaption : Caption;
                    UpperSign = IsCaseSensitive ? Caption : ShiftCaption;
                    LowerSign = AltgrCaption;
                    break;
                case TouchKeyModifier.Shift:
                    CentralSign = ShiftCaption;
                    UpperSign = Caption;
                    LowerSign = AltgrCaption;
                    break;
                case TouchKeyModifier.Alt:
                case TouchKeyModifier.None:
                default:
                    CentralSign = Caption;
                    UpperSign = ShiftCaption;
                    LowerSign = AltgrCaption;
                    break;
            }
        }

        static void RaiseTextInputEvent(string value)
        {
            // Nothing is typed when no element has focus or the focused element is not a
            // UIElement.
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;
            KeyboardDevice keyboardDevice = InputManager.Current.PrimaryKeyboardDevice;

            if (focusedElement != null)
            {
                TextComposition textComposition = new TextComposition(InputManager.Current, focusedElement, value);
                TextCompositionEventArgs textEvent = new TextCompositionEventArgs(keyboardDevice, textComposition)
                                                         {
                                                             RoutedEvent = UIElement.PreviewTextInputEvent
                                                         };
                // PreviewTextInput is raised before TextInput, as with real typing. The same event
                // args object is reused by switching its RoutedEvent.
                focusedElement.RaiseEvent(textEvent);
                textEvent.RoutedEvent = UIElement.TextInputEvent;
                focusedElement.RaiseEvent(textEvent);
            }
        }

        private void DoPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed, so the check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
