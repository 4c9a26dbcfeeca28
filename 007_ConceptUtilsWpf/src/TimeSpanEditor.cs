using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements an editor for TimeSpan based on the <see cref="GenericValueEditor{System.TimeSpan}" />.
    /// </summary>
    public class TimeSpanEditor : GenericTextValidatedEditor<TimeSpan>
    {
        #region Constants

        /// <summary>
        /// Minimum width of the value column for this type. The static constructor applies it as
        /// the default.
        /// </summary>
        private const double DefaultColumnValueMinWidth = 120;

        #endregion

        #region Attributes and Properties

        #region InputMode Property

        /// <summary>
        /// Determines the mode used for the TimeSpanEditor.
        /// </summary>
        public static readonly DependencyProperty InputModeProperty = DependencyProperty.Register("InputMode", typeof(TimeSpanInputMode), typeof(TimeSpanEditor), new PropertyMetadata(TimeSpanInputMode.All));
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per type. It points the default style lookup at this type so its own template
        /// is used. It also changes the inherited ColumnValueMinWidth default for this type only.
        /// </summary>
        static TimeSpanEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanEditor), new FrameworkPropertyMetadata(typeof(TimeSpanEditor)));
            ColumnValueMinWidthProperty.OverrideMetadata(typeof(TimeSpanEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanEditor"/> class.
        /// </summary>
        public TimeSpanEditor()
        {
            // Text reaches the source only when focus is lost, so half-typed values are not
            // validated on every keystroke. Enter also commits the text, see InputTextBoxOnKeyUp.
            ValueUpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A custom template may leave out the text box. In that case Enter does not commit
            // early.
            if (InputTextBox != null)
            {
                InputTextBox.KeyUp += InputTextBoxOnKeyUp;
            }
        }

        /// <summary>
        /// A new rule is built on each read, so it always carries the current InputMode.
        /// </summary>
        public override ValidationRule BaseValidationRule
        {
            get { return new TimeSpanValidationRule(InputMode); }
        }

        /// <summary>
        /// Gets or sets a <see cref="TimeSpanInputMode"/> that determines the mode used for the <see cref="TimeSpanEditor"/>.
        /// </summary>
        public TimeSpanInputMode InputMode
        {
            get { return (TimeSpanInputMode)GetValue(InputModeProperty); }
            set { SetValue(InputModeProperty, value); }
        }

        private void InputTextBoxOnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Return)
            {
                // When pressing Enter, Update the source of binding directly, because the UpdateSourceTrigger is set to LostFocus.
                // The limited modes bind through a MultiBinding, hence the base expression.
                BindingExpressionBase expression = BindingOperations.GetBindingExpressionBase(InputTextBox, TextBox.TextProperty);
                if (expression != null)
                {
                    expression.UpdateSource();
                }
            }
        }

        #endregion
    }
}
