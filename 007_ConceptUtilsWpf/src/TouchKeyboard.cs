/*
 * Provides an on-screen keyboard control whose keys are read from tab-separated layout resources
 * embedded in the assembly. It also defines attached properties that let input elements show a
 * keyboard when they get focus. Setting Activate on an element hooks its focus events; on focus,
 * every loaded keyboard is hidden and the one inherited through KeyboardToUse is shown, with its
 * numeric layout selected when KeyboardType is Numeric. Loaded keyboards are kept in a shared
 * static list that HideKeyboards walks. Loading a layout makes two passes over the same resource:
 * one to count caption columns and build a regex, and one to parse each key line with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Concept.Utils.Win32.InputDevice;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public class TouchKeyboard : ControlNotifyPropertyChanged
    {
        /// <summary>
        /// Combined with a layout name and the extension to form the manifest resource name. For
        /// example, "US" becomes "Concept.Utils.Wpf.Controls.TouchKeyboard.Layouts.US.klc".
        /// </summary>
        private const string KeyboardLayoutFolder = "Concept.Utils.Wpf.Controls.TouchKeyboard.Layouts";
        private const string KeyboardLayoutFileExtension = ".klc";
        public const string DefaultKeyboardLayout = "US";

        #region Attached Properties

        public static readonly DependencyProperty ActivateProperty =
          DependencyProperty.RegisterAttached("Activate", typeof(bool), typeof(TouchKeyboard),
                                      new FrameworkPropertyMetadata(false,
                                         new PropertyChangedCallback(OnActivatePropertyChanged)));

        /// <summary>
        /// Inherits lets a container set the keyboard type once for all its descendant inputs.
        /// </summary>
        public static readonly DependencyProperty KeyboardTypeProperty =
          DependencyProperty.RegisterAttached("KeyboardType", typeof(TouchKeyboardType), typeof(TouchKeyboard),
                                      new FrameworkPropertyMetadata(TouchKeyboardType.AlphaNumeric, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Also inherited, so one TouchKeyboard set on a window or panel serves every activated
        /// input inside it.
        /// </summary>
        public static readonly DependencyProperty KeyboardToUseProperty =
          DependencyProperty.RegisterAttached("KeyboardToUse", typeof(TouchKeyboard), typeof(TouchKeyboard),
                                      new FrameworkPropertyMetadata(default(TouchKeyboard), FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Holds only keyboards that are currently loaded. It is filled on Loaded and emptied on
        /// Unloaded.
        /// </summary>
        private static readonly List<TouchKeyboard> _keyboards = new List<TouchKeyboard>();

        #endregion

        #region Instance Properties

        public static readonly DependencyProperty LayoutProperty =
          DependencyProperty.Register("Layout", typeof(string), typeof(TouchKeyboard),
                                            new PropertyMetadata(DefaultKeyboardLayout, (sender, e) => ((TouchKeyboard)sender).LoadLayout((string)e.NewValue)));

        public static readonly DependencyProperty DisplayNumericLayoutProperty =
          DependencyProperty.Register("DisplayNumericLayout", typeof(bool), typeof(TouchKeyboard),
                                            new PropertyMetadata(false));

        public static readonly DependencyProperty IsAlwaysVisibleProperty =
          DependencyProperty.Register("IsAlwaysVisible", typeof(bool), typeof(TouchKeyboard),
                                      new UIPropertyMetadata(false, (sender, e) =>
                                      {
                                          TouchKeyboard keyboard = (TouchKeyboard)sender;
                                          // Passing false means turning IsAlwaysVisible off hides
                                          // the keyboard even while an activated input has focus.
                                          keyboard.UpdateVisibility(false);
                                      }));

        public const string KeysPropertyName = "Keys";
        public const string KeyModifierPropertyName = "KeyModifier";

        private TouchKeyModifier _keyModifier;
        private TouchKeys _keys;

        #endregion

        static TouchKeyboard()
        {
            // Makes the theme style registered for TouchKeyboard apply instead of the base
            // control's style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchKeyboard), new FrameworkPropertyMetadata(typeof(TouchKeyboard)));
        }

        #region Attached Property Access

        public static bool GetActivate(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActivateProperty);
        }

        public static void SetActivate(DependencyObject obj, bool value)
        {
            obj.SetValue(ActivateProperty, value);
        }

        private static void OnActivatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                if ((bool)e.NewValue)
                {
                    // Unhooking the same static handlers on false keeps repeated toggling from
                    // stacking duplicate subscriptions.
                    frameworkElement.GotFocus += HostGotFocus;
                    frameworkElement.LostKeyboardFocus += AttachedPropertyHost_LostKeyboardFocus;
                }
                else
                {
                    frameworkElement.GotFocus -= HostGotFocus;
                    frameworkElement.LostKeyboardFocus -= AttachedPropertyHost_LostKeyboardFocus;
                }
            }
        }

        private static void AttachedPropertyHost_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // If focus is lost from our visible host to a button in our keyboard, we must delay the hiding of the keyboards until the button click has been raised on this button.
            Button buttonFocus = e.NewFocus as Button;
            if (buttonFocus != null)
            {
                buttonFocus.PreviewMouseLeftButtonUp += (sender2, e2) => HideKeyboards();
            }
            else
            {
                HideKeyboards();
            }
        }

        private static void HostGotFocus(object sender, RoutedEventArgs e)
        {
            var input = sender as FrameworkElement;

            // All keyboards are hidden first, so only the one for the newly focused input is
            // shown.
            HideKeyboards();

            TouchKeyboard keyboardToUse = GetKeyboardToUse(input);

            if (keyboardToUse != null)
            {
                // Sets the numeric switch from the focused input's inherited KeyboardType.
                keyboardToUse.DisplayNumericLayout = GetKeyboardType(input) == TouchKeyboardType.Numeric;

                keyboardToUse.UpdateVisibility(true);
            }

            // Queued at Render priority, so the element scrolls into view after the keyboard's
            // visibility change has been laid out.
            ConceptUtilsWpfUtils.BeginInvoke(DispatcherPriority.Render, () => ((FrameworkElement)sender).BringIntoView());
        }

        public static TouchKeyboardType GetKeyboardType(DependencyObject obj)
        {
            return (TouchKeyboardType)obj.GetValue(KeyboardTypeProperty);
        }

        public static void SetKeyboardType(DependencyObject obj, TouchKeyboardType value)
        {
            obj.SetValue(KeyboardTypeProperty, value);
        }

        public static TouchKeyboard GetKeyboardToUse(DependencyObject obj)
        {
            return (TouchKeyboard)obj.GetValue(KeyboardToUseProperty);
        }

        public static void SetKeyboardToUse(DependencyObject obj, TouchKeyboard value)
        {
            obj.SetValue(KeyboardToUseProperty, value);
        }

        private static void HideKeyboards()
        {
            foreach (TouchKeyboard touchKeyboard in _keyboards)
            {
                touchKeyboard.UpdateVisibility(false);
            }
        }

        #endregion

        #region Code Extraction Methods

        /// <summary>
        /// Turns a caption field into display text. A 5-character code ending in '@' is treated as
        /// its first four characters. A 4-character code is read as a hexadecimal UTF-16 unit; for
        /// example, "0061" gives bytes 0x61 and 0x00, which little-endian Unicode decodes to "a".
        /// "-1" becomes empty, and any other code is returned as written.
        /// </summary>
        private static string ExtractCode(string code)
        {
            if (code.Length == 5 && code[4] == '@')
            {
                return ExtractCode(code.Substring(0, 4));
            }
            else if (code.Length == 4)
            {
                byte[] unicodeBytes = new byte[2];
                unicodeBytes[0] = Convert.ToByte(code.Substring(2, 2), 16);
                unicodeBytes[1] = Convert.ToByte(code.Substring(0, 2), 16);
                return Encoding.Unicode.GetString(unicodeBytes);
            }
            else if (code == "-1")
            {
                return string.Empty;
            }

            return code;
        }

        /// <summary>
        /// Reads the whole stream to the end, so the caller must rewind it before parsing keys.
        /// </summary>
        private static string GenerateRegexPattern(StreamReader reader)
        {
            // The three fixed groups capture the hexadecimal key id, the code of up to 10
            // characters, and the case flag of up to 5 characters.
            string pattern = "^(\\S{2})\\t(\\S{1,10})\\t+(\\S{1,5})\\t+";
            string textLine;
            Regex columnRegex = new Regex(@"^([0-9]{1})\t+\/\/Column [0-9] ?:?(.+)?", RegexOptions.IgnoreCase);
            while ((textLine = reader.ReadLine()) != null)
            {
                Match match = columnRegex.Match(textLine);
                if (match.Success)
                {
                    // Adds one caption group for each column header line. Three headers give
                    // caption groups 4 to 6, for example.
                    pattern += "(\\S{1,5})\\t+";
                    continue;
                }
            }
            // The text after "// " is captured as the key's description in the last group.
            pattern += "// (.+)";
            return pattern;
        }

        #endregion

        /// <summary>
        /// Keys are loaded here from the Layout default value. Setting Layout later reloads the
        /// keys through the property's change callback.
        /// </summary>
        public TouchKeyboard()
        {
            // Registration in the shared list happens on Loaded rather than here, so a keyboard
            // that is never shown in a tree is never touched by HideKeyboards.
            Loaded += TouchKeyboardControl_Loaded;
            Unloaded += TouchKeyboardControl_Unloaded;
            UpdateVisibility(false);
            // Points the template's bindings at the keyboard itself, for example Keys and
            // CommandSpecialKey.
            DataContext = this;

            // Loads the default "US" layout at construction.
            LoadLayout(Layout);

            CommandSpecialKey = new WpfCommand();
            CommandSpecialKey.Executed += (sender, e) =>
            {
                // The command parameter is the name of a VirtualKey member, which is sent as a
                // native key press.
                VirtualKey key = EnumerableUtils.StringToEnum<VirtualKey>(e.Value as string);
                NativeWin32.SendKey(key);
                if (key == VirtualKey.ESCAPE)
                {
                    HideKeyboards();
                }
            };
        }

        private void TouchKeyboardControl_Loaded(object sender, RoutedEventArgs e)
        {
            _keyboards.Add(this);
        }

        private void TouchKeyboardControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _keyboards.Remove(this);
        }

        #region Properties

        public string Layout
        {
            get { return (string)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        public bool DisplayNumericLayout
        {
            get { return (bool)GetValue(DisplayNumericLayoutProperty); }
            set { SetValue(DisplayNumericLayoutProperty, value); }
        }

        public bool IsAlwaysVisible
        {
            get { return (bool)GetValue(IsAlwaysVisibleProperty); }
            set { SetValue(IsAlwaysVisibleProperty, value); }
        }

        /// <summary>
        /// PropertyChanged is raised only when a different collection instance is assigned.
        /// </summary>
        public TouchKeys Keys
        {
            get { return _keys; }

            private set
            {
                if (_keys != value)
                {
                    _keys = value;
                    DoPropertyChanged(KeysPropertyName);
                }
            }
        }

        public TouchKeyModifier KeyModifier
        {
            get { return _keyModifier; }

            set
            {
                // Assigning the current modifier again toggles it off. For example, pressing Shift
                // while Shift is active sets None. PropertyChanged and KeyModifierChanged fire on
                // every assignment.
                _keyModifier = _keyModifier != value ? value : TouchKeyModifier.None;
                DoPropertyChanged(KeyModifierPropertyName);
                OnKeyModifierChanged();
            }
        }

        public event EventHandler KeyModifierChanged;

        #endregion

        #region Methods

        #region Visibility Management

        /// <summary>
        /// Visible only when activated by focus or always visible, and only while touch features
        /// are enabled. Hidden rather than Collapsed keeps the control's layout space.
        /// </summary>
        protected virtual void UpdateVisibility(bool isAttachedActivated)
        {
            //check attached DP state first, then objet's state
            if (isAttachedActivated || IsAlwaysVisible)
            {
                if (ConceptUtilsWpfUtils.AreTouchFunctionalitiesEnabled)
                {
                    Visibility = Visibility.Visible;
                }
                else
                {
                    Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Visibility = Visibility.Hidden;
            }
        }

        #endregion

        public WpfCommand CommandSpecialKey { get; private set; }

        protected virtual void OnKeyModifierChanged()
        {
            if (KeyModifierChanged != null)
                KeyModifierChanged(this, EventArgs.Empty);
        }

        protected virtual void LoadLayout(string layout)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                string.Format("{0}.{1}{2}", KeyboardLayoutFolder, layout, KeyboardLayoutFileExtension));
            LoadKeys(stream);
            // Runs after loading, so a missing resource still records the requested name even
            // though the "US" keys were loaded.
            Layout = layout;
        }

        private void LoadDefaultKeys()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                string.Format("{0}.{1}{2}", KeyboardLayoutFolder, DefaultKeyboardLayout, KeyboardLayoutFileExtension));
            LoadKeys(stream);
        }

        /// <summary>
        /// A null stream means the resource was not found, and the "US" layout is loaded instead.
        /// </summary>
        private void LoadKeys(Stream stream)
        {
            if (stream != null)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string numPadPattern = GenerateRegexPattern(reader);

                    // Rewinds the stream and drops the reader's buffer, since pattern generation
                    // consumed everything. Without both steps the second pass would read nothing.
                    stream.Position = 0;
                    reader.DiscardBufferedData();

                    Keys = GenerateKeys(reader, numPadPattern);
                    // Resets any active modifier. This works through the toggling setter because
                    // assigning None always ends at None.
                    KeyModifier = TouchKeyModifier.None;
                }
            }
            else
            {
                LoadDefaultKeys();
            }
        }

        private TouchKeys GenerateKeys(StreamReader reader, string pattern)
        {
            TouchKeys returnKeys = new TouchKeys();

            string textLine = null;

            while ((textLine = reader.ReadLine()) != null)
            {
                Regex layoutRegex = new Regex(pattern, RegexOptions.IgnoreCase);
                Match match = layoutRegex.Match(textLine);
                if (match.Success)
                {
                    TouchKey key = new TouchKey(this);

                    // The id field is hexadecimal. For example, "1E" gives key id 30.
                    key.Id = Convert.ToInt32(match.Groups[1].Value, 16);
                    key.Code = match.Groups[2].Value;
                    // Only "0" and "1" are read as the case flag; any other text in that field
                    // counts as case-sensitive.
                    if (match.Groups[3].Value == "0" || match.Groups[3].Value == "1")
                    {
                        key.IsCaseSensitive = XmlConvert.ToBoolean(match.Groups[3].Value);
                    }
                    else
                    {
                        key.IsCaseSensitive = true;
                    }

                    key.Caption = ExtractCode(match.Groups[4].Value);
                    key.ShiftCaption = ExtractCode(match.Groups[5].Value);
                    key.AltCaption = ExtractCode(match.Groups[6].Value);

                    // Group 0 is counted too. Three caption columns give 8 groups, and group 7
                    // holds the description. Four columns give 9 groups, and group 7 holds the
                    // AltGr caption with group 8 as the description.
                    if (match.Groups.Count <= 8)
                    {
                        key.Description = match.Groups[7].Value;
                    }
                    else
                    {
                        key.AltgrCaption = ExtractCode(match.Groups[7].Value);
                        key.Description = match.Groups[8].Value;
                    }

                    // Keys are stored by their parsed id.
                    returnKeys[key.Id] = key;
                }
            }
            reader.Close();

            return returnKeys;
        }

        #endregion
    }
}
