/*
 * A TextBox for numeric entry that requests a numeric touch keyboard, filters keys, and can change
 * its value by horizontal mouse dragging. With IsDraggable set, a press captures the mouse and
 * records the start X and the parsed value. Moves made while _state is Moving recompute the value
 * from those start figures, and a release frees the capture and returns _state to Normal. With
 * IsSmartKeyboardEnabled set, OnPreviewKeyDown blocks keys by default and turns sign and decimal
 * keys into edits of Text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace Concept.Utils.Wpf
{
	
	public class NumberTextBox : TextBox
	{
		public static readonly DependencyProperty IsSmartKeyboardEnabledProperty =
			DependencyProperty.Register("IsSmartKeyboardEnabled", typeof(bool), typeof(NumberTextBox), new PropertyMetadata(true));

		public static readonly DependencyProperty IsDraggableProperty =
			DependencyProperty.Register("IsDraggable", typeof(bool), typeof(NumberTextBox));
		
		public static readonly DependencyProperty DragIncrementProperty =
			DependencyProperty.Register("DragIncrement", typeof(double), typeof(NumberTextBox), new UIPropertyMetadata(DefaultDragIncrement));

		public static readonly DependencyProperty DragMouseOffsetProperty =
			DependencyProperty.Register("DragMouseOffset", typeof(int), typeof(NumberTextBox), new UIPropertyMetadata(DefaultDragMouseOffset));

		private const double DefaultDragIncrement = 1;
		private const int DefaultDragMouseOffset = 15;
		private const string MinusSignString = "-";
		
		private TouchDoubleEditorStates _state;
		private double _beforeDragHorizontalPosition;
		private double _beforeDragValue;
		private Cursor _beforeMouseEnterCursor;
		private bool _beforeMouseEnterCursorSaved;
		
		private readonly Cursor MouseOverCursorWhenDraggable = Cursors.ScrollWE;
		
		public NumberTextBox()
		{
			SetValue(TouchKeyboard.ActivateProperty, true);
			SetValue(TouchKeyboard.KeyboardTypeProperty, TouchKeyboardType.Numeric);
		}
		
		[System.ComponentModel.Category("Common Properties")]
		[System.ComponentModel.Description("Enable the smart keyboard")]
		public bool IsSmartKeyboardEnabled
		{
			get { return (bool)GetValue(IsSmartKeyboardEnabledProperty); }
			set { SetValue(IsSmartKeyboardEnabledProperty, value); }
		}
		
		[System.ComponentModel.Category("Common Properties")]
		[System.ComponentModel.Description("Enable the draggable usage")]
		public bool IsDraggable
		{
			get { return (bool)GetValue(IsDraggableProperty); }
			set { SetValue(IsDraggableProperty, value); }
		}

		[System.ComponentModel.Category("Common Properties")]
		[System.ComponentModel.Description("The increment of the value")]
		public double DragIncrement
		{
			get { return (double) GetValue(DragIncrementProperty); }
			set { SetValue(DragIncrementProperty, value); }
		}

		[System.ComponentModel.Category("Common Properties")]
		[System.ComponentModel.Description("The minimum offset in pixel that the user must move to increment the value")]
		public int DragMouseOffset
		{
			get { return (int)GetValue(DragMouseOffsetProperty); }
			set { SetValue(DragMouseOffsetProperty, value); }
		}

		[System.ComponentModel.Category("Common Properties")]
		[System.ComponentModel.Description("The current type of the value")]
		public SupportedTypes CurrentType { get; set; }

		/// <summary>
		/// When focus comes from a left click, selection is left to OnPreviewMouseDown; otherwise,
		/// as when tabbing in, the whole text is selected.
		/// </summary>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			if (Mouse.LeftButton != MouseButtonState.Pressed)
			{
				SelectAll();
			}
		}

		/// <summary>
		/// The base handler is not called. A click on an unfocused box focuses it, selects all and
		/// marks the event handled, so the click does not place the caret and undo the selection.
		/// </summary>
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (IsDraggable)
			{
				CaptureMouse();
				_beforeDragHorizontalPosition = e.GetPosition(this).X;
				_state = TouchDoubleEditorStates.Moving;
				if (!double.TryParse(Text, out _beforeDragValue))
				{
					_beforeDragValue = 0;
				}
			}

			if (!IsFocused)
			{
				Focus();
				SelectAll();
				e.Handled = true;
			}
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (IsDraggable)
			{
				e.Handled = true;
				var point = e.GetPosition(this);

				// Dragging happens only where the point is over no character (a negative index);
				// over the text, the saved cursor is restored so normal selection applies.
				if (GetCharacterIndexFromPoint(point, false) < 0)
				{
					EnableDragCursor();
					if (_state == TouchDoubleEditorStates.Moving)
					{
						// IF the drag increment is not initialized we set a default
						if (DragIncrement == 0)
						{
							DragIncrement = DefaultDragIncrement;
						}
							// ELSE IF we have fix point, we must get rid of fractional parts
						else if (CurrentType == SupportedTypes.Integer)
						{
							DragIncrement = Math.Floor(DragIncrement);
						}

						// Measured from the press position, so the value is always the start value
						// plus whole steps. Integer division truncates toward zero: with
						// DragMouseOffset 15, moving 47 px right gives 3 steps and 20 px left
						// gives -1. DragMouseOffset must not be 0.
						double cumulatedOffsetCount = (int)e.GetPosition(this).X - (int)_beforeDragHorizontalPosition;
						cumulatedOffsetCount = (int)cumulatedOffsetCount / DragMouseOffset;
						if (cumulatedOffsetCount != 0)
						{
							// Compute the decimal digits
							var decimalCount = 0;
							// Decimals come from the invariant text of DragIncrement: 0.25 gives
							// ".25", so 2 decimals, and start 2 plus 3 steps shows 2.75; a whole
							// increment has no dot and gives 0.
							if (DragIncrement.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains("."))
							{
								decimalCount = DragIncrement.ToString(System.Globalization.CultureInfo.InvariantCulture).Substring(DragIncrement.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".")).Length -
											   1;

								cumulatedOffsetCount = Math.Round(cumulatedOffsetCount, decimalCount);
							}

							var newValue = Math.Round((_beforeDragValue + cumulatedOffsetCount * DragIncrement), decimalCount);

							Text = newValue.ToString();
							CaretIndex = Text.Length;
							SelectAll();
						}
					}
				}
				else
				{
					DisableMouseCursor();
				}
			}
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			if (IsDraggable)
			{
				ReleaseMouseCapture();
				_state = TouchDoubleEditorStates.Normal;
			}
		}

		/// <summary>
		/// Every key starts out handled and so blocked; only cases that set Handled back to false
		/// reach the TextBox.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			if (IsSmartKeyboardEnabled)
			{
				e.Handled = true;
				switch (e.Key)
				{
					case Key.Subtract:
					case Key.OemMinus:
						ChangeTextNumberSign(false);
						break;

					case Key.Add:
						ChangeTextNumberSign(true);
						break;

					// In integer mode the dot is swallowed. If a dot exists, everything after it
					// is selected instead, so for "12.50" the selection starts at 3 and covers
					// "50". Empty or fully selected text becomes "0." with the caret after the
					// dot.
					case Key.Decimal:
					case Key.OemPeriod:
						if (CurrentType == SupportedTypes.Integer)
						{
							break;
						}

						if (Text.Contains("."))
						{
							var position = Text.IndexOf('.') + 1;
							SelectionStart = position;
							SelectionLength = Text.Length - position;
						}
						else if (string.IsNullOrEmpty(Text) || IsFullTextSelected)
						{
							Text = "0.";
							CaretIndex = 2;
						}
						else
						{
							e.Handled = false;
						}
						break;

					case Key.Escape:
						if (IsDraggable)
						{
							ConceptUtilsWpfUtils.LooseFocus(this);
						}
						break;

					case Key.End:
					case Key.Home:
					case Key.Left:
					case Key.Up:
					case Key.Right:
					case Key.Down:
					case Key.Insert:
					case Key.Delete:
					case Key.Back:
					case Key.Tab:
					case Key.NumPad0:
					case Key.NumPad1:
					case Key.NumPad2:
					case Key.NumPad3:
					case Key.NumPad4:
					case Key.NumPad5:
					case Key.NumPad6:
					case Key.NumPad7:
					case Key.NumPad8:
					case Key.NumPad9:
						e.Handled = false;
						break;

					case Key.D0:
					case Key.D2:
					case Key.D3:
					case Key.D4:
					case Key.D5:
					case Key.D6:
					case Key.D7:
					case Key.D8:
					case Key.D9:
						// Digits are blocked while Alt, Ctrl or Shift is held, so the shifted
						// characters on these keys cannot be typed.
						if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift)) != 0)
						{
							break;
						}
						e.Handled = false;
						break;

					case Key.D1:
						// Shift with D1 requests a positive sign instead of typing; with Alt or
						// Ctrl it is swallowed.
						if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
						{
							ChangeTextNumberSign(true);
						}
						else if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == 0)
						{
							e.Handled = false;
						}
						break;

					case Key.A:
					case Key.C:
					case Key.V:
					case Key.X:
					case Key.Y:
					case Key.Z:
						// These letters pass only with Ctrl held, which keeps the select-all,
						// copy, paste, cut, redo and undo shortcuts.
						if ((Keyboard.Modifiers & (ModifierKeys.Control)) <= 0)
						{
							break;
						}
						e.Handled = false;
						break;
				}
			}
		}

		/// <summary>
		/// Without a full selection, "-12" splits at the minus into "" and "12", so going positive
		/// keeps "12" and moves the caret left by one, not below 0. Going negative prefixes a
		/// minus. With the whole text selected, including empty text, positive clears it and
		/// negative leaves a lone minus.
		/// </summary>
		private void ChangeTextNumberSign(bool toPositiveSign)
		{
			if (!IsFullTextSelected)
			{
				int caretIndex = CaretIndex;
				bool contains = Text.Contains(MinusSignString);
				if (contains && toPositiveSign)
				{
					Text = Text.Split(MinusSignString.ToArray())[1];
					CaretIndex = Math.Max(0, caretIndex-1);
				}

				if (!contains && !toPositiveSign)
				{
					Text = MinusSignString + Text;
					CaretIndex = caretIndex+1;
				}
			}
			else
			{
				if (toPositiveSign)
				{
					Text = string.Empty;
					return;
				}
				Text = MinusSignString;
				CaretIndex++;
			}
		}

		/// <summary>
		/// Also true for empty text, since both lengths are 0.
		/// </summary>
		private bool IsFullTextSelected
		{
			get { return SelectionLength == Text.Length; }
		}

		/// <summary>
		/// The original cursor is saved only once until DisableMouseCursor clears the flag, so
		/// repeated moves do not overwrite it with the drag cursor.
		/// </summary>
		private void EnableDragCursor()
		{
			if (!_beforeMouseEnterCursorSaved)
			{
				_beforeMouseEnterCursor = Cursor;
				_beforeMouseEnterCursorSaved = true;
			}

			Cursor = MouseOverCursorWhenDraggable;
		}

		private void DisableMouseCursor()
		{
			Cursor = _beforeMouseEnterCursor;
			_beforeMouseEnterCursorSaved = false;
		}
	}
}
