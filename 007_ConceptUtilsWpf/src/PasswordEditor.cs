using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Editor for a password: Value holds the text typed in the template's PasswordBox, which
    /// never shows it. PasswordBox.Password cannot be bound, so the part is joined to Value
    /// through <see cref="PasswordBindingHelper"/>.
    /// </summary>
    [TemplatePart(Name = PartPasswordBoxInputName, Type = typeof(PasswordBox))]
    public class PasswordEditor : GenericValueEditor<String>
    {
        #region Attributes

        /// <summary>
        /// The template must name its PasswordBox this way; without it the typed text never reaches
        /// Value.
        /// </summary>
        public const string PartPasswordBoxInputName = "PART_PasswordBoxInput";

        const double DefaultColumnValueMinWidth = 120d;

        private PasswordBox _passwordBox;

        #endregion

        #region Constructeur

        /// <summary>Initialise the <see cref="PasswordEditor"/> class.</summary>
        static PasswordEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordEditor), new FrameworkPropertyMetadata(typeof(PasswordEditor)));
            ColumnValueMinWidthProperty.OverrideMetadata(typeof(PasswordEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
        }

        #endregion

        #region Methods

        /// <summary>Fetches the PasswordBox and binds its password two-way to Value.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _passwordBox = GetTemplateChild(PartPasswordBoxInputName) as PasswordBox;
            if (_passwordBox != null)
            {
                PasswordBindingHelper.SetAttach(_passwordBox, true);
                _passwordBox.SetBinding(PasswordBindingHelper.PasswordProperty, new Binding("Value")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            }
        }

        /// <summary>Gives the keyboard focus to the password box and selects its text.</summary>
        public void FocusText()
        {
            if (_passwordBox != null)
            {
                _passwordBox.Focus();
                Keyboard.Focus(_passwordBox);
                _passwordBox.SelectAll();
            }
        }

        #endregion
    }
}
