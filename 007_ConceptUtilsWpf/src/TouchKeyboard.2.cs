/*
 * Implements an on-screen touch keyboard control plus attached properties that let any focusable
 * element summon it. Setting Activate on an element hooks its focus events: gaining focus hides
 * every loaded keyboard and shows the one inherited through KeyboardToUse, while losing focus
 * hides them again. Each keyboard builds its keys from an embedded layout resource, first scanning
 * the file to count caption columns and build a regex, then rewinding and parsing every key line
 * with that regex. A static list of loaded instances is shared so that any host or the Escape key
 * can collapse all keyboards at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using System.Windows;
using System.Reflection;
using System.Windows.Input;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    using System.Windows.Controls;

    public class TouchKeyboard : 
        ControlNotifyPropertyChanged
    {  

        #region Private Constants


        /// <summary>
        /// Prefix of the embedded resource names; a layout "X" resolves to this prefix, ".X" and
        /// the extension below.
        /// </summary>
        private const string KeyboardLayoutFolder           = "Concept.Utils.Wpf.Controls.TouchKeyboard.Layouts";
        private const string KeyboardLayoutFileExtension    = ".klc";
        public  const string DefaultKeyboardLayout          = "US";

        #endregion

        #region Public Attached Properties


        public static readonly DependencyProperty ActivateProperty;
        public static readonly DependencyProperty KeyboardTypeProperty;
        public static readonly DependencyProperty KeyboardToUseProperty;
        /// <summary>
        /// Keyboards currently in the visual tree, maintained by the Loaded and Unloaded handlers
        /// and walked by HideKeyboards.
        /// </summary>
        private static readonly List<TouchKeyboard> _keyboards;


        public static readonly DependencyProperty LayoutProperty;
        public static readonly DependencyProperty DisplayNumericLayoutProperty;
        public static readonly DependencyProperty IsAlwaysVisibleProperty;
 

        #endregion

        #region Public Constants


        public const string KeysPropertyName        = "Keys";
        public const string KeyModifierPropertyName = "KeyModifier";

        #endregion

        #region Private Variables


        private TouchKeyModifier _keyModifier;
        private TouchKeys        _keys;

 
        #endregion

        #region Constructors


        static TouchKeyboard()
        {
            ActivateProperty = DependencyProperty
                .RegisterAttached("Activate", typeof(Boolean), typeof(TouchKeyboard), new FrameworkPropertyMetadata(false, OnActivatePropertyChanged));

            KeyboardTypeProperty = DependencyProperty
                .RegisterAttached("KeyboardType", typeof(TouchKeyboardType), typeof(TouchKeyboard), new FrameworkPropertyMetadata(TouchKeyboardType.AlphaNumeric, FrameworkPropertyMetadataOptions.Inherits));

            // Inherits, so a keyboard assigned on a window or panel applies to every descendant
            // host unless overridden.
            KeyboardToUseProperty = DependencyProperty
                .RegisterAttached("KeyboardToUse", typeof(TouchKeyboard), typeof(TouchKeyboard), new FrameworkPropertyMetadata(default(TouchKeyboard), FrameworkPropertyMetadataOptions.Inherits));
 
            _keyboards = new List<TouchKeyboard>();

            // Changing Layout reloads the keys; WPF raises the callback only when the value
            // actually changes, so LoadLayout writing Layout back does not loop.
            LayoutProperty = DependencyProperty.Register(
                "Layout", 
                typeof(string), 
                typeof(TouchKeyboard),

                new PropertyMetadata(
                    DefaultKeyboardLayout,

                    (sender, e) => { ((TouchKeyboard) sender).LoadLayout((string) e.NewValue); }
                )
            );


            DisplayNumericLayoutProperty = DependencyProperty.Register(
                "DisplayNumericLayout",
                typeof(bool),
                typeof(TouchKeyboard),

                new PropertyMetadata(false)
            );


            // Any change reevaluates visibility without a focused host, so clearing it collapses
            // the keyboard even while a host has focus.
            IsAlwaysVisibleProperty = DependencyProperty.Register(
                "IsAlwaysVisible",
                typeof(bool),
                typeof(TouchKeyboard),

                new UIPropertyMetadata(
                    false,

                    (sender, e) => { ((TouchKeyboard) sender).UpdateVisibility(false); }
                )
            );


            // Makes WPF look up the default style keyed by TouchKeyboard in the theme resources.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TouchKeyboard),
                new FrameworkPropertyMetadata(typeof(TouchKeyboard))
            );
        }

        #endregion

        #region Attached Properties Methods
        

        public static bool GetActivate(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActivateProperty);
        }


        public static void SetActivate(DependencyObject obj, bool value)
        {
            obj.SetValue(ActivateProperty, value);
        }


        /// <summary>
        /// Subscribes when Activate becomes true and unsubscribes when it becomes false; hosts that
        /// are not FrameworkElements are ignored.
        /// </summary>
        static void OnActivatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                if ((bool)e.NewValue)
                {
                    ((FrameworkElement)sender).GotFocus            += HostGotFocus ;
                    ((FrameworkElement)sender).LostKeyboardFocus   += AttachedPropertyHost_LostKeyboardFocus;

                    return;
                }

                ((FrameworkElement)sender).GotFocus             -= HostGotFocus;
                ((FrameworkElement)sender).LostKeyboardFocus    -= AttachedPropertyHost_LostKeyboardFocus;
            }
        }


        /// <summary>
        /// When focus moves to a Button, hiding is deferred until the left mouse button is released
        /// on it; any other focus target hides the keyboards at once.
        /// </summary>
        static void AttachedPropertyHost_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is Button)
                ((Button) e.NewFocus).PreviewMouseLeftButtonUp += (sender2, e2) => HideKeyboards();

            else HideKeyboards();
        }


        /// <summary>
        /// Hides every keyboard first so only the host's own keyboard ends up shown, choosing the
        /// numeric layout when the host's inherited KeyboardType is Numeric.
        /// </summary>
        static void HostGotFocus(object sender, RoutedEventArgs e)
        {
            var host = sender as FrameworkElement;

            HideKeyboards();

            var keyboard = GetKeyboardToUse(host);

            if (keyboard != null)
            {
                keyboard.DisplayNumericLayout = GetKeyboardType(host) == TouchKeyboardType.Numeric;
                keyboard.UpdateVisibility(true);
            }

            // Queued on the dispatcher at Render priority, so BringIntoView runs after this
            // handler rather than inside it.
            ConceptUtilsWpfUtils.BeginInvoke(DispatcherPriority.Render, () => ((FrameworkElement) sender).BringIntoView());
        }


        public static TouchKeyboardType GetKeyboardType(DependencyObject obj)
        {
            return (TouchKeyboardType) obj.GetValue(KeyboardTypeProperty);
        }


        public static void SetKeyboardType(DependencyObject obj, TouchKeyboardType value)
        {
            obj.SetValue(KeyboardTypeProperty, value);
        }


        public static TouchKeyboard GetKeyboardToUse(DependencyObject obj)
        {
            return (TouchKeyboard) obj.GetValue(KeyboardToUseProperty);
        }


        public static void SetKeyboardToUse(DependencyObject obj, TouchKeyboard value)
        {
            obj.SetValue(KeyboardToUseProperty, value);
        }


        static void HideKeyboards()
        {
            foreach (var keyboard in _keyboards)
                keyboard.UpdateVisibility(false);
        }


        /// <summary>
        /// Turns a layout caption field into text: "-1" gives an empty string, other lengths pass
        /// through unchanged.
        /// </summary>
        static string ExtractCode(string code)
        {
            // A five-character code ending in '@' is decoded like its first four characters, e.g.
            // "0041@" becomes "0041".
            if (code.Length == 5 && code[4] == '@') 
                return ExtractCode(code.Substring(0, 4));

            // Four hex digits form one UTF-16 code unit; the byte pairs are swapped into
            // little-endian order, so "0041" gives bytes 0x41, 0x00 and decodes to "A".
            if (code.Length == 4)
            {
                var charAsBytes = new byte[2];

                charAsBytes[0] = Convert.ToByte(code.Substring(2, 2), 16);
                charAsBytes[1] = Convert.ToByte(code.Substring(0, 2), 16);

                return Encoding.Unicode.GetString(charAsBytes);
            }

            if (code == "-1") 
                return string.Empty;

            return code;
       }


        /// <summary>
        /// Consumes the whole reader; each "//Column" header line adds one caption group, so three
        /// columns yield groups 1–3 for id, code and case flag, 4–6 for captions and 7 for the
        /// description.
        /// </summary>
        static string GenerateRegexPattern(StreamReader reader)
        {
            var regEx       = "^(\\S{2})\\t(\\S{1,10})\\t+(\\S{1,5})\\t+";
            var lineReader  = new Regex("^([0-9]{1})\\t+\\/\\/Column [0-9] ?:?(.+)?", RegexOptions.IgnoreCase);
            var line        = "";


            while ((line = reader.ReadLine()) != null)
            {
                var match = lineReader.Match(line);

                if (match.Success)
                    regEx += "(\\S{1,5})\\t+";
            }

            regEx += "// (.+)";

            return regEx;
        }


        #endregion

        #region Constructors


        /// <summary>
        /// DataContext is set to the control itself so its template can bind to Keys, KeyModifier
        /// and CommandSpecialKey.
        /// </summary>
        public TouchKeyboard()
        {   
            Loaded   += TouchKeyboardControl_Loaded;
            Unloaded += TouchKeyboardControl_Unloaded; 

            UpdateVisibility(false);

            DataContext = this;

            LoadLayout(Layout);

            CommandSpecialKey = new WpfCommand();

            // The command parameter is parsed as a VirtualKey name and sent as a native keystroke;
            // Escape also collapses all keyboards.
            CommandSpecialKey.Executed += (sender, e) =>
            {
                var key = EnumerableUtils.StringToEnum<VirtualKey>(e.Value as string);
                
                NativeWin32.SendKey(key);

                if ((key == VirtualKey.ESCAPE))
                    HideKeyboards();
            };
        }


        void TouchKeyboardControl_Loaded(object sender, RoutedEventArgs e)
        {
            _keyboards.Add(this);
        }


        void TouchKeyboardControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _keyboards.Remove(this);
        }


        #endregion

        #region Public Properties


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
                // Acts as a toggle: assigning the modifier already active resets it to None, and
                // listeners are notified either way.
                _keyModifier = _keyModifier != value ? value : TouchKeyModifier.None;
                DoPropertyChanged(KeyModifierPropertyName);
                OnKeyModifierChanged();
            }
        }


        public event EventHandler KeyModifierChanged;


        /// <summary>
        /// Shows the control only while touch functionalities are enabled and either a focused host
        /// activated it or IsAlwaysVisible is set; otherwise it is collapsed.
        /// </summary>
        protected virtual void UpdateVisibility(bool isAttachedActivated)
        {
            if ((isAttachedActivated || IsAlwaysVisible) && ConceptUtilsWpfUtils.AreTouchFunctionalitiesEnabled)
            {
                Visibility = Visibility.Visible;
                return;
            }

            Visibility = Visibility.Collapsed;
        }


        public WpfCommand CommandSpecialKey { get; private set; }

        protected virtual void OnKeyModifierChanged()
        {
            if (KeyModifierChanged != null)
                KeyModifierChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// If no resource matches the layout name, LoadKeys falls back to the default layout, yet
        /// Layout still keeps the requested name.
        /// </summary>
        protected virtual void LoadLayout(string layout)
        {
            var assembly = Assembly.GetExecutingAssembly();

            var resource = assembly
                .GetManifestResourceStream($"{KeyboardLayoutFolder}.{layout}{KeyboardLayoutFileExtension}");

            LoadKeys(resource);

            Layout = layout;
        }


        void LoadDefaultKeys()
        {
            var assembly = Assembly.GetExecutingAssembly();

            var resource = assembly
                .GetManifestResourceStream($"{KeyboardLayoutFolder}.{DefaultKeyboardLayout}{KeyboardLayoutFileExtension}");

            LoadKeys(resource);
        }


        /// <summary>
        /// The stream is read twice: once to build the pattern, then rewound; DiscardBufferedData
        /// is needed because the reader's buffer still holds data from the first pass.
        /// </summary>
        void LoadKeys(Stream stream)
        {
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    var pattern    = GenerateRegexPattern(reader);
                    stream.Position = 0;
                    reader.DiscardBufferedData();

                    Keys = GenerateKeys(reader, pattern);
                    // Always ends as None, since the toggling setter maps None to None and any
                    // other modifier to None.
                    KeyModifier = TouchKeyModifier.None;
                }
            }
            else
                LoadDefaultKeys();
        }


        TouchKeys GenerateKeys(StreamReader reader, string pattern)
        {
            var newKeys = new TouchKeys();
            string line = null;
            
            while ((line = reader.ReadLine()) != null)
            {
                var      regEx  = new Regex(pattern, RegexOptions.IgnoreCase);
                var      match  = regEx.Match(line);


                if (match.Success)
                {
                    var touchKey   = new TouchKey(this);
                    // The first field is a hexadecimal id, so "1E" becomes 30.
                    touchKey.Id    = Convert.ToInt32(match.Groups[1].Value, 16);
                    touchKey.Code  = match.Groups[2].Value;

                    // Only "0" and "1" are read as the flag; any other value makes the key case
                    // sensitive.
                    if (match.Groups[3].Value == "0" || match.Groups[3].Value == "1")
                        touchKey.IsCaseSensitive = XmlConvert.ToBoolean(match.Groups[3].Value);

                    else touchKey.IsCaseSensitive = true;

                    touchKey.Caption      = ExtractCode(match.Groups[4].Value);
                    touchKey.ShiftCaption = ExtractCode(match.Groups[5].Value);
                    touchKey.AltCaption   = ExtractCode(match.Groups[6].Value);
                
                    // Count includes group 0, so 8 groups means three caption columns with the
                    // description in group 7; more groups means a fourth AltGr column before the
                    // description.
                    if (match.Groups.Count <= 8)
                        touchKey.Description  = match.Groups[7].Value;
                
                    else
                    {
                        touchKey.AltgrCaption = ExtractCode(match.Groups[7].Value);
                        touchKey.Description  = match.Groups[8].Value;
                    }

                    newKeys[touchKey.Id] = touchKey;

                }
            }

            // Closing the reader also closes the underlying resource stream.
            reader.Close();

            return newKeys;
        }


        #endregion
    }
}
