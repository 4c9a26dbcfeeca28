/*
 * Numeric TextBox that filters keystrokes, offers sign and decimal-point shortcuts, and can change
 * its value by dragging the mouse sideways. While IsSmartKeyboardEnabled is true, OnPreviewKeyDown
 * swallows every key it does not explicitly let through. A drag starts in OnPreviewMouseDown,
 * which captures the mouse and records the start position and the parsed start value.
 * OnPreviewMouseMove turns the horizontal distance into whole steps of DragIncrement and rewrites
 * Text, and OnMouseUp releases capture and ends the drag. The _state field links those three
 * handlers, and the cursor helpers swap the pointer while it is over empty space in the box.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    public class NumberTextBox : TextBox
    {
        #region Constructors

        /// <summary>
        /// Marks every instance for the numeric touch keyboard through the TouchKeyboard attached
        /// properties.
        /// </summary>
        public NumberTextBox()
        {
            this.SetValue(TouchKeyboard.ActivateProperty, true);
            this.SetValue(TouchKeyboard.KeyboardTypeProperty, TouchKeyboardType.Numeric);
        }

        #endregion

        #region Static members

        #region Constants

        /// <summary>
        /// Registered default of DragIncrement, and the fallback used when DragIncrement is found
        /// to be zero during a drag.
        /// </summary>
        private const double DefaultDragIncrement = 1.0;
        /// <summary>
        /// Default number of pixels of horizontal movement per drag step.
        /// </summary>
        private const int DefaultDragMouseOffset = 15;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults to true, so key filtering is on unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty IsSmartKeyboardEnabledProperty = DependencyProperty.Register(
            "IsSmartKeyboardEnabled", typeof (bool), typeof (NumberTextBox), new PropertyMetadata(true)
            );

        /// <summary>
        /// No default is given, so dragging stays off (false) until it is set.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register(
            "IsDraggable", typeof (bool), typeof (NumberTextBox)
            );

        public static readonly DependencyProperty DragIncrementProperty = DependencyProperty.Register(
            "DragIncrement", typeof (double), typeof (NumberTextBox), new UIPropertyMetadata(DefaultDragIncrement)
            );

        /// <summary>
        /// Used as the integer divisor of the mouse distance in OnPreviewMouseMove.
        /// </summary>
        public static readonly DependencyProperty DragMouseOffsetProperty = DependencyProperty.Register(
            "DragMouseOffset", typeof (int), typeof (NumberTextBox), new UIPropertyMetadata(DefaultDragMouseOffset)
            );

        #endregion

        #endregion

        #region Private fields

        /// <summary>
        /// Moving between the mouse down and mouse up of a drag, Normal otherwise; only
        /// OnPreviewMouseMove acts on it.
        /// </summary>
        private TouchDoubleEditorStates _state;
        /// <summary>
        /// The X position and value captured at mouse down. Each move computes the new value from
        /// these, not from the previous move, so steps do not pile up rounding.
        /// </summary>
        private double _beforeDragHorizontalPosition;
        private double _beforeDragValue;
        private readonly Cursor MouseOverCursorWhenDraggable = Cursors.ScrollWE;
        /// <summary>
        /// The cursor in place before the drag cursor was shown, with a flag so that it is saved
        /// only once per hover.
        /// </summary>
        private Cursor _beforeMouseEnterCursor;
        private bool _beforeMouseEnterCursorSaved;

        #endregion

        #region Properties

        /// <summary>
        /// Enable the smart keyboard
        /// </summary>
        [Category("Common Properties"), Description("Enable the smart keyboard")]
        public bool IsSmartKeyboardEnabled
        {
            get { return (bool) GetValue(IsSmartKeyboardEnabledProperty); }
            set { SetValue(IsSmartKeyboardEnabledProperty, value); }
        }

        /// <summary>
        /// Enable the draggable usage
        /// </summary>
        [Category("Common Properties"), Description("Enable the draggable usage")]
        public bool IsDraggable
        {
            get { return (bool) GetValue(IsDraggableProperty); }
            set { SetValue(IsDraggableProperty, value); }
        }

        /// <summary>
        /// The increment of the value
        /// </summary>
        [Category("Common Properties"), Description("The increment of the value")]
        public double DragIncrement
        {
            get { return (double) GetValue(DragIncrementProperty); }
            set { SetValue(DragIncrementProperty, value); }
        }

        /// <summary>
        /// The minimum offset in pixel that the user must move to increment the value
        /// </summary>
        [Category("Common Properties"), Description("The minimum offset in pixel that the user must move to increment the value")]
        public int DragMouseOffset
        {
            get { return (int) GetValue(DragMouseOffsetProperty); }
            set { SetValue(DragMouseOffsetProperty, value); }
        }

        /// <summary>
        /// The current type of the value
        /// </summary>
        [Category("Common Properties"), Description("The current type of the value")]
        public SupportedTypes CurrentType { get; set; }

        #endregion

        #region Protected class methods

        /// <summary>
        /// Selects all only when focus did not come with the left button pressed, for example on
        /// Tab; a box focused by a click is selected in OnPreviewMouseDown instead.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
                SelectAll();
        }

        /// <summary>
        /// Base is not called. When draggable, the mouse is captured so that moves and the release
        /// keep reaching this control outside its bounds. Text that does not parse in the current
        /// culture makes the drag start from 0.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (IsDraggable)
            {
                CaptureMouse();
                _beforeDragHorizontalPosition = e.GetPosition(this).X;
                _state = TouchDoubleEditorStates.Moving;
                if (!double.TryParse(Text, out _beforeDragValue))
                    _beforeDragValue = 0.0;
            }
            // A click on an unfocused box focuses it, selects everything and marks the event
            // handled, so the TextBox's own mouse-down handling does not place the caret over the
            // new selection.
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
            // Marking the move handled while draggable keeps the TextBox from its own mouse-move
            // handling, such as drag-selecting text.
            if (IsDraggable)
            {
                e.Handled = true;
                var currentPoint = e.GetPosition(this);

                int characterIndex = GetCharacterIndexFromPoint(currentPoint, false);

                // With snapToText false, a negative index means the pointer is over no character.
                // Only there is the drag cursor shown and the value changed; over a character the
                // saved cursor comes back.
                if (characterIndex < 0)
                {
                    EnableDragCursor();
                    if (_state == TouchDoubleEditorStates.Moving)
                    {
                        // A zero increment is replaced by the default of 1, and an Integer box
                        // truncates the increment, e.g. 2.7 becomes 2. Both cases write back to
                        // the dependency property.
                        if (DragIncrement == 0)
                            DragIncrement = DefaultDragIncrement;
                        else if (CurrentType == SupportedTypes.Integer)
                            DragIncrement = Math.Floor(DragIncrement);

                        // Both operands are int, so the division truncates toward zero and
                        // deltaStep is a whole number of steps. Moving 47 px right with an offset
                        // of 15 gives 3, moving 14 px gives 0 and leaves Text alone, and moving 20
                        // px left gives -1.
                        double deltaStep = ((int)e.GetPosition(this).X - (int)_beforeDragHorizontalPosition) / DragMouseOffset;
                        if (deltaStep != 0)
                        {
                            int numberOfDigitsForDragIncrement=0;
                            if( DragIncrement.ToString(CultureInfo.InvariantCulture).Contains("."))
                            {
                                // Counts decimals in DragIncrement's invariant-culture string after
                                // a '.', e.g. 0.25 gives 2. The result is rounded to that many
                                // decimals so no binary noise is shown.
                                numberOfDigitsForDragIncrement = DragIncrement.ToString(CultureInfo.InvariantCulture).Substring( DragIncrement.ToString(CultureInfo.InvariantCulture).IndexOf("." )).Length -1;
                                deltaStep = Math.Round(deltaStep, numberOfDigitsForDragIncrement);
                            }

                            // Example: a start value of 10 and an increment of 0.5 (one decimal)
                            // with 3 steps give 10 + 1.5 = 11.5, shown as "11.5" in the current
                            // culture. The whole text is then selected, so typing replaces it.
                            var newValue = Math.Round(_beforeDragValue + deltaStep * DragIncrement, numberOfDigitsForDragIncrement).ToString();
                            Text = newValue;
                            CaretIndex = Text.Length;
                            SelectAll();
                        }
                    }
                }
                else
                    DisableMouseCursor();
            }
        }

        /// <summary>
        /// Ends any drag. Releasing capture lets other controls get the mouse again, and resetting
        /// _state stops OnPreviewMouseMove from changing the value.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsDraggable)
            {
                ReleaseMouseCapture();
                _state = TouchDoubleEditorStates.Normal;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (IsSmartKeyboardEnabled)
            {
                // Every key is swallowed by default. Each case below re-enables only the keys it
                // accepts, so a key that is not listed, letters included, never reaches the box.
                e.Handled = true;

                switch (e.Key)
                {
                    case Key.Back:
                    case Key.Tab:
                    case Key.End:
                    case Key.Home:
                    case Key.Left:
                    case Key.Up:
                    case Key.Right:
                    case Key.Down:
                    case Key.Insert:
                    case Key.Delete:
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
                        // Let these keys be handled normaly
                        e.Handled = false;
                        break;
                    // Shift+1 forces a positive sign instead of typing. Plain 1 is accepted, while
                    // 1 with Alt or Ctrl stays blocked.
                    case Key.D1:
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        {
                            ChangeTextNumberSign(true);
                        }
                        else if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == 0)
                        {
                            e.Handled = false;
                        }
                        break;
                    // Top-row digits pass only without Alt, Ctrl or Shift, so the shifted symbols
                    // on these keys are blocked.
                    case Key.D0:
                    case Key.D2:
                    case Key.D3:
                    case Key.D4:
                    case Key.D5:
                    case Key.D6:
                    case Key.D7:
                    case Key.D8:
                    case Key.D9:
                        if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift)) == 0)
                        {
                            e.Handled = false;
                        }
                        break;
                    // Letters used by editing shortcuts pass only while Ctrl is held; a plain A,
                    // C, V, X, Y or Z is swallowed.
                    case Key.A:
                    case Key.C:
                    case Key.V:
                    case Key.X:
                    case Key.Y:
                    case Key.Z:
                        // Ctrl-A, Ctrl-C, Ctrl-V, Ctrl-X, Ctrl-Y, Ctrl-Z are handled
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                            e.Handled = false;
                        break;
                    // Numpad plus and minus, and the main-row minus, change the sign instead of
                    // inserting a character.
                    case Key.Add:
                        ChangeTextNumberSign(true);
                        break;
                    case Key.Subtract:
                    case Key.OemMinus:
                        ChangeTextNumberSign(false);
                        break;
                    // In Integer boxes the decimal key stays swallowed. Otherwise, if a '.'
                    // exists, the key selects the digits after it, e.g. in "12.345" it selects
                    // "345". An empty or fully selected box becomes "0." with the caret at the
                    // end, and in any other case the key is typed normally.
                    case Key.Decimal:
                    case Key.OemPeriod:
                        if (CurrentType != SupportedTypes.Integer)
                        {
                            if (Text.Contains("."))
                            {
                                var commaIndex = Text.IndexOf('.') + 1;
                                SelectionStart = commaIndex;
                                SelectionLength = Text.Length - commaIndex;
                            }
                            else if (string.IsNullOrEmpty(Text) || IsFullTextSelected)
                            {
                                Text = "0.";
                                CaretIndex = 2;
                            }
                            else
                                e.Handled = false;
                        }
                        break;
                    // Escape removes focus only in a draggable box; in other boxes it is
                    // swallowed.
                    case Key.Escape:
                        if (IsDraggable)
                            ConceptUtilsWpfUtils.LooseFocus(this);
                        break;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With a partial selection or none, the sign is added or removed at the front and the
        /// caret keeps its place relative to the digits, e.g. "12" with the caret at 1 becomes
        /// "-12" with the caret at 2. A sign that already matches the request changes nothing. When
        /// all text is selected, the text is replaced: empty for plus, "-" for minus.
        /// </summary>
        private void ChangeTextNumberSign(bool toPositiveSign)
        {
            if (!IsFullTextSelected)
            {
                int caretIndex = CaretIndex;

                bool wasNegative = Text.Contains("-");

                if (wasNegative && toPositiveSign)
                {
                    // Takes the part after the first '-', so "-5.2" gives "5.2".
                    Text = Text.Split("-".ToArray())[1];

                    CaretIndex = Math.Max(0, caretIndex - 1);
                }

                if (!wasNegative && !toPositiveSign)
                {
                    Text = "-" + Text;
                    CaretIndex = caretIndex + 1;
                }
            }
            else
            {
                if (toPositiveSign)
                    Text = string.Empty;
                else
                {
                    Text = "-";
                    CaretIndex++;
                }
            }
        }

        /// <summary>
        /// Also true for an empty box, because a zero-length selection then equals the text length.
        /// </summary>
        private bool IsFullTextSelected
        {
            get { return SelectionLength == Text.Length; }
        }

        private const string MinusSignString = "-";

        /// <summary>
        /// Saves the current cursor only on the first call since the last restore, so repeated
        /// moves do not overwrite it with the drag cursor.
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

        /// <summary>
        /// Restores the saved cursor and clears the flag, so the next hover over empty space saves
        /// the cursor again.
        /// </summary>
        private void DisableMouseCursor()
        {
            Cursor = _beforeMouseEnterCursor;
            _beforeMouseEnterCursorSaved = false;
        }

        #endregion
    }
}
