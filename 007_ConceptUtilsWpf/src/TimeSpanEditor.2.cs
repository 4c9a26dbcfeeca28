/*
 * Text editor for TimeSpan values, built on GenericTextValidatedEditor<TimeSpan>. InputMode picks
 * the validation rule: full duration text or a plain number. Edits reach the binding source when
 * focus leaves the box, or sooner when Return is released in the template's input box.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a TimeSpanEditor Control with multi mode capability.
    /// </summary>
    public class TimeSpanEditor : GenericTextValidatedEditor<TimeSpan>
    {
        #region Private Constants

        private const double DefaultColumnValueMinWidth = 120d;

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Identifies the InputMode dependency property.
        /// </summary>
        public static readonly DependencyProperty InputModeProperty =
            DependencyProperty.Register("InputMode", typeof(TimeSpanInputMode), typeof(TimeSpanEditor), 
            new PropertyMetadata(TimeSpanInputMode.All));

        #endregion

        #region Constructors

        static TimeSpanEditor()
        {
            // Tells WPF to look up the theme style keyed by TimeSpanEditor rather than the base
            // editor's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (TimeSpanEditor),
                new FrameworkPropertyMetadata(typeof (TimeSpanEditor)));

            // Only this type gets a 120-unit minimum width for the value column; other editors
            // keep the inherited default.
            ColumnValueMinWidthProperty.OverrideMetadata(
                typeof (TimeSpanEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
        }

        public TimeSpanEditor()
        {
            // Not pushing on every keystroke keeps half-typed text such as "1d0" from being
            // validated and written back mid-edit.
            ValueUpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
        }

        #endregion

        #region Overriden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template may not supply an input box, in which case Return gets no special
            // handling.
            if(InputTextBox != null)
                InputTextBox.KeyUp+=InputTextBoxOnKeyUp;
                
        }

        #endregion

        #region Base Overrides

        public override ValidationRule BaseValidationRule
        {
            // A new rule is built on every read, so a later change to InputMode takes effect the
            // next time validation runs.
            get => new TimeSpanValidationRule(InputMode);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Input Mode used to handle the value.
        /// </summary>
        public TimeSpanInputMode InputMode
        {
            get { return (TimeSpanInputMode) GetValue(InputModeProperty); }
            set { SetValue(InputModeProperty, value); }
        }

        #endregion

        #region Events

        private void InputTextBoxOnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs.Key == Key.Return)
            {
                BindingExpression b =
                    BindingOperations.GetBindingExpression(InputTextBox, TextBox.TextProperty);
                // With no binding on Text there is nothing to commit, so Return does nothing.
                if (b == null)
                {}
                else
                    b.UpdateSource();
            }
        }

        #endregion
    }
}
