using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Represents the enumeration of input modes availables for <see cref="TouchKeyboardControl.InputModeProperty"/>.
	/// </summary>
	public enum TouchKeyboardInputMode
	{
		/// <summary>
		/// No input mode.
		/// </summary>
		None = 0,

		/// <summary>
		/// An AlphaNumeric input mode.
		/// </summary>
		AlphaNumeric = 1,

		/// <summary>
		/// A Numeric input mode.
		/// </summary>
		Numeric = 2
	}

	/// <summary>
	/// Only attaches its own default style key; all behaviour comes from ContentControl and the
	/// style.
	/// </summary>
	public class TouchKeyboardContentControl : ContentControl
	{
		static TouchKeyboardContentControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TouchKeyboardContentControl), new FrameworkPropertyMetadata(typeof(TouchKeyboardContentControl)));
		}

		public TouchKeyboardContentControl()
		{
		}
	}
}
