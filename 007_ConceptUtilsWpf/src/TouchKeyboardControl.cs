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
using System.Windows.Threading;
using System.Xml;
using Concept.Utils.Win32.InputDevice;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Display an onscreen keyboard for touch-enabled devices.
	/// </summary>
	public class TouchKeyboardControl : Control, INotifyPropertyChanged
	{
		#region Class Constants (0)

		/// <summary>
		/// The name of the folder that contains the keyboard layout files (.klc).
		/// </summary>
		public const string KeyboardLayoutFolder = "Concept.Utils.Wpf.Controls.TouchKeyboard.Layouts";

		/// <summary>
		/// The name of the keyboard layout to load by default.
		/// </summary>
		public const string DefaultKeyboardLayout = "US";

		/// <summary>
		/// The extension of the keyboard layout files.
		/// </summary>
		public const string KeyboardLayoutFileExtension = ".klc";

		/// <summary>
		/// Name of the Keys property.
		/// </summary>
		public const string KeysPropertyName = "Keys";

		/// <summary>
		/// Name of the KeyModifier property.
		/// </summary>
		public const string KeyModifierPropertyName = "KeyModifier";

		#endregion

		#region Static Fields (10)

		/// <summary>
		/// Shared by every keyboard instance: showing or hiding is global, not per control.
		/// </summary>
		private static bool _isKeyboardVisible;

		/// <summary>
		/// The list of TouchKeyboardControl instances in memory.
		/// We can't enumerate the visual tree because the keyboard may be located inside a Popup, which is not part of the visual tree at start.
		/// </summary>
		private static readonly List<TouchKeyboardControl> _keyboards;

		/// <summary>
		/// Identifies the attached InputModeProperty dependency property. 
		/// This field is read-only.
		/// </summary>
		public static readonly DependencyProperty InputModeProperty;

		/// <summary>
		/// Identifies the Layout dependency property. 
		/// This field is read-only.
		/// </summary>
		public static readonly DependencyProperty LayoutProperty;

		/// <summary>
		/// Identifies the DisplayNumericLayout dependency property. 
		/// This field is read-only.
		/// </summary>
		public static readonly DependencyProperty DisplayNumericLayoutProperty;

		/// <summary>
		/// Identifies the IsActive dependency property. 
		/// This field is read-only.
		/// </summary>
		public static readonly DependencyProperty IsActiveProperty;

		/// <summary>
		/// Identifies the IsAlwaysVisible dependency property. 
		/// This field is read-only.
		/// </summary>
		public static readonly DependencyProperty IsAlwaysVisibleProperty;

		#endregion

		private TouchKeyModifier _keyModifier;

		private TouchKeys _keys;

		#region Static Constructors (1)

		/// <summary>
		/// Initializes the <see cref="TouchKeyboardControl"/> class.
		/// </summary>
		static TouchKeyboardControl()
		{
			// List containing all TouchKeyboardControl instances.
			_keyboards = new List<TouchKeyboardControl>();

			// DependencyProperties.
			InputModeProperty = DependencyProperty.RegisterAttached("InputMode", typeof(TouchKeyboardInputMode),
				typeof(TouchKeyboardControl), new UIPropertyMetadata(TouchKeyboardInputMode.None, InputModePropertyChanged));
			LayoutProperty = DependencyProperty.Register("Layout", typeof(string), typeof(TouchKeyboardControl), new PropertyMetadata(DefaultKeyboardLayout, (sender, e) => ((TouchKeyboardControl)sender).LoadLayout((string)e.NewValue)));
			DisplayNumericLayoutProperty = DependencyProperty.Register("DisplayNumericLayout", typeof(bool), typeof(TouchKeyboardControl), new PropertyMetadata(false));
			IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(TouchKeyboardControl), new PropertyMetadata(true));
			IsAlwaysVisibleProperty = DependencyProperty.Register("IsAlwaysVisible", typeof(bool), typeof(TouchKeyboardControl), new UIPropertyMetadata(false, (sender, e) => ((TouchKeyboardControl)sender).OnIsAlwaysVisibleChanged(e)));


			// Override the default metadatas.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchKeyboardControl), new FrameworkPropertyMetadata(typeof(TouchKeyboardControl)));
		}

		#endregion

		#region Properties (7)

		/// <summary>
		/// Gets or sets a value indicating whether the keyboard should be visible.
		/// </summary>
		public static bool IsKeyboardVisible
		{
			get { return _isKeyboardVisible; }
			set
			{
				if (_isKeyboardVisible != value)
				{
					_isKeyboardVisible = value;

					// Inactive keyboards are hidden even while the keyboard is shown, unless
					// IsAlwaysVisible keeps them up; a hidden keyboard also loses its modifier.
					foreach (TouchKeyboardControl keyboard in _keyboards)
					{
						if (_isKeyboardVisible && keyboard.IsActive)
						{
							keyboard.Visibility = Visibility.Visible;
						}
						else if (!keyboard.IsAlwaysVisible)
						{
							keyboard.Visibility = Visibility.Collapsed;
							keyboard.KeyModifier = TouchKeyModifier.None;
						}
					}
				}
			}
		}



		/// <summary>
		/// Gets or sets the current modifier.
		/// </summary>
		/// <value>
		/// The current modifier.
		/// </value>
		/// <remarks>
		/// The modifier allows to simulate the fact that the mouse or the finger is currently down.
		/// For example, when the user press and hold the Shift key, subsequent commands are processed with the Shift key pressed.
		/// </remarks>
		public TouchKeyModifier KeyModifier
		{
			get { return _keyModifier; }
			set
			{
				// Setting the value it already holds yields None rather than keeping it, so a
				// second press of the same modifier releases it.
				_keyModifier = (_keyModifier != value ? value : TouchKeyModifier.None);
				// The change notification and event fire on every set, even when the resulting
				// value is unchanged.
				DoPropertyChanged(KeyModifierPropertyName);
				OnKeyModifierChanged();
			}
		}

		/// <summary>
		/// Gets or sets the keys to display in the keyboard.
		/// </summary>
		/// <value>
		/// The list of keys displayed in the keyboard.
		/// </value>
		public TouchKeys Keys
		{
			get { return _keys; }
			set
			{
				if (_keys != value)
				{
					_keys = value;
					DoPropertyChanged(KeysPropertyName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the layout loaded by the keyboard.
		/// </summary>
		public string Layout
		{
			get { return (string)GetValue(LayoutProperty); }
			set { SetValue(LayoutProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display the numeric layout instead of the layout defined in <see cref="Layout"/>.
		/// </summary>
		public bool DisplayNumericLayout
		{
			get { return (bool)GetValue(DisplayNumericLayoutProperty); }
			set { SetValue(DisplayNumericLayoutProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the keyboard is active.
		/// </summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the keyboard should remain visible at all times.
		/// </summary>
		/// <remarks>
		/// By default, the keyboard is displayed when an input field receives focus, and is hidden
		/// when no input field has focus.
		/// When you want the keyboard to remain visible at all times, set this property to true.
		/// </remarks>
		public bool IsAlwaysVisible
		{
			get { return (bool)GetValue(IsAlwaysVisibleProperty); }
			set { SetValue(IsAlwaysVisibleProperty, value); }
		}

		#endregion

		#region Events (2)

		/// <summary>
		/// Occurs when the value of <see cref="KeyModifier"/> has changed.
		/// </summary>
		public event EventHandler KeyModifierChanged;

		/// <summary>
		/// The notification event that is fired when a control's property, 
		/// or the value of one of its properties, is modified.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
		#region Constructors (1)

		/// <summary>
		/// Initializes the <see cref="TouchKeyboardControl"/> class.
		/// </summary>
		public TouchKeyboardControl()
		{
			// Add myself to the list of keyboards.
			_keyboards.Add(this);
			Loaded += delegate
			{
				Window window = Window.GetWindow(this);
				if (window != null) window.Closed += delegate { _keyboards.Remove(this); };
			};

			// Setup initial visibility.
			Visibility = (IsKeyboardVisible && IsActive ? Visibility.Visible : Visibility.Collapsed);

			// Let the DataContext to the current control for binding purpose.
			DataContext = this;

			// Load the layout.
			LoadLayout(Layout);

			// References to public commands.
			CommandSpecialKey = new WpfCommand();
			// The command parameter is a VirtualKey name as a string; Escape also hides every
			// keyboard.
			CommandSpecialKey.Executed += delegate (object sender, EventArgs<object> e)
			{
				VirtualKey key = EnumerableUtils.StringToEnum<VirtualKey>(e.Value as string);
				NativeWin32.SendKey(key); // send a virtual key
				if (key == VirtualKey.ESCAPE) IsKeyboardVisible = false;
			};
		}

		#endregion

		#region DependencyProperties Static Methods (2)

		public static TouchKeyboardInputMode GetInputMode(DependencyObject obj)
		{
			return (TouchKeyboardInputMode)obj.GetValue(InputModeProperty);
		}

		public static void SetInputMode(DependencyObject obj, TouchKeyboardInputMode value)
		{
			obj.SetValue(InputModeProperty, value);
		}

		#endregion

		#region DependencyProperties Virtual Methods (2)

		// When a TextBox, ConceptTextEditor (others) gets the focus, the keyboard appears.
		private static void InputModePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			FrameworkElement fullEditor = sender as FrameworkElement;
			if (fullEditor != null)
			{
				fullEditor.GotFocus += HostGotFocus;
				fullEditor.LostKeyboardFocus += delegate (object a, KeyboardFocusChangedEventArgs b)
				{
					// When focus moves to a button, hiding waits until that button's mouse-up so a
					// keyboard key can be pressed first; each such focus change adds another
					// handler to that button.
					Button bb = b.NewFocus as Button;
					if (bb != null)
					{
						bb.PreviewMouseLeftButtonUp += (aa, bbb) => IsKeyboardVisible = false; // Close keyboard if button of keyboard
					}
					else IsKeyboardVisible = false;
				};
			}
		}


		/// <summary>
		/// All keyboards switch between numeric and normal layout to match the focused field's
		/// input mode.
		/// </summary>
		private static void HostGotFocus(object sender, RoutedEventArgs e)
		{
			IsKeyboardVisible = true;

			TouchKeyboardInputMode inputMode = GetInputMode((FrameworkElement)sender);

			if (inputMode == TouchKeyboardInputMode.Numeric)
			{
				foreach (TouchKeyboardControl keyboard in _keyboards)
				{
					keyboard.DisplayNumericLayout = true;
				}
			}
			else
			{
				foreach (TouchKeyboardControl keyboard in _keyboards)
				{
					keyboard.DisplayNumericLayout = false;
				}
			}

			// Runs at Render priority so the field is scrolled into view once the keyboard's new
			// visibility has been laid out.
			ConceptUtilsWpfUtils.BeginInvoke(DispatcherPriority.Render, delegate ()
			{
				((FrameworkElement)sender).BringIntoView();
			});
		}

		private void OnIsAlwaysVisibleChanged(DependencyPropertyChangedEventArgs e)
		{
			// Turning IsAlwaysVisible off does not hide the keyboard; it stays until the next
			// global hide.
			if (IsAlwaysVisible) Visibility = Visibility.Visible;
		}

		#endregion

		#region TouchKeyboardControl Protected Methods (1)

		/// <summary>
		/// Raises the <see cref="E:KeyModifierChanged"/> event.
		/// </summary>
		/// <remarks>
		/// When overriding this method in a derived class, call the base method to ensure the event is raised properly.
		/// </remarks>
		/// <seealso cref="KeyModifierChanged"/>
		protected virtual void OnKeyModifierChanged()
		{
			EventHandler handler = KeyModifierChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region TouchKeyboardControl Public Commands (1)

		public WpfCommand CommandSpecialKey { get; private set; }

		#endregion

		#region TouchKeyboardControl Public Methods (2)

		/// <summary>
		/// Loads the specified keyboard layout.
		/// </summary>
		/// <param name="layout">The keyboard layout.</param>
		public virtual void LoadLayout(string layout)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(string.Format("{0}.{1}{2}", KeyboardLayoutFolder, layout, KeyboardLayoutFileExtension));
			LoadKeys(stream);
			Layout = layout;
		}

		#endregion

		#region TouchKeyboardControl Private Static Methods (2)

		/// <summary>
		/// A five-character code ending in '@' is handled as its first four characters. A
		/// four-character code is read as a hex UTF-16 code unit, for example "0041" gives bytes
		/// 0x41, 0x00 and so the text "A".
		/// </summary>
		private static string ExtractCode(string code)
		{
			if (code.Length == 5)
			{
				if (code[4] == '@') return ExtractCode(code.Substring(0, 4));
			}

			if (code.Length == 4)
			{
				byte[] bytes = new byte[2];
				bytes[0] = Convert.ToByte(code.Substring(2, 2), 16);
				bytes[1] = Convert.ToByte(code.Substring(0, 2), 16);

				return Encoding.Unicode.GetString(bytes);
			}
			// "-1" marks a key with no character and shows as an empty caption.
			if (code == "-1") return string.Empty; //then replace - Error Keyboard Layout
			return code;
		}
		/// <summary>
		/// Adds one caption capture group for each "//Column n" header line, so the pattern matches
		/// however many shift-state columns the file declares. With three such lines the groups are
		/// id, code, case flag, three captions, description.
		/// </summary>
		private static string GenerateRegexPattern(StreamReader reader)
		{
			string pattern = @"^(\S{2})\t(\S{1,10})\t+(\S{1,5})\t+";
			string curline;
			Regex regx = new Regex(@"^([0-9]{1})\t+\/\/Column [0-9] ?:?(.+)?", RegexOptions.IgnoreCase);
			while ((curline = reader.ReadLine()) != null)
			{
				Match match = regx.Match(curline);

				if (match.Success)
					pattern += @"(\S{1,5})\t+";
			}

			pattern += @"// (.+)";
			return pattern;
		}

		#endregion

		#region TouchKeyboardControl Private Methods (4)

		private void LoadDefaultKeys()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream(string.Format("{0}.{1}{2}", KeyboardLayoutFolder, DefaultKeyboardLayout, KeyboardLayoutFileExtension));
			LoadKeys(stream);
		}

		private void LoadKeys(Stream stream)
		{
			if (stream != null)
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					string pattern = GenerateRegexPattern(reader);
					// The same reader scans the file twice: once to build the pattern and once for
					// the keys, so both the stream and the reader's buffer must be rewound.
					stream.Position = 0; //reset the pointer in the stream
					reader.DiscardBufferedData();
					Keys = GenerateKeys(reader, pattern);
					KeyModifier = TouchKeyModifier.None;
				}
			}
			else LoadDefaultKeys();
		}

		private TouchKeys GenerateKeys(StreamReader reader, string pattern)
		{
			TouchKeys keys = new TouchKeys();
			String curline = null;
			while ((curline = reader.ReadLine()) != null)
			{
				Regex regx = new Regex(pattern, RegexOptions.IgnoreCase);
				Match match = regx.Match(curline);

				if (match.Success)
				{
					TouchKey key = new TouchKey(this);
					key.Id = Convert.ToInt32(match.Groups[1].Value, 16);
					key.Code = match.Groups[2].Value;
					// Only "0" and "1" are read as the case flag; any other value counts as case
					// sensitive.
					if (match.Groups[3].Value == "0" || match.Groups[3].Value == "1")
						key.IsCaseSensitive = XmlConvert.ToBoolean(match.Groups[3].Value);
					else key.IsCaseSensitive = true; //by default
					key.Caption = ExtractCode(match.Groups[4].Value);
					key.ShiftCaption = ExtractCode(match.Groups[5].Value);
					key.AltCaption = ExtractCode(match.Groups[6].Value);
					// More than eight groups means a fourth caption column exists, used as the
					// AltGr caption, and the description moves to group 8.
					if (match.Groups.Count > 8)
					{
						key.AltgrCaption = ExtractCode(match.Groups[7].Value);
						key.Description = match.Groups[8].Value;
					}
					else key.Description = match.Groups[7].Value;
					// Keys are indexed by their hex id, so a later line with the same id replaces
					// the earlier key.
					keys[key.Id] = key;
				}
			}
			reader.Close();

			return keys;
		}

		/// <summary>
		/// Raises the <see cref="E:PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public void DoPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
