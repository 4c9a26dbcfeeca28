using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Validated editor whose template edits the value in a TextBox and shows it, when read-only,
    /// in a TextBlock. Both parts bind their text to Value; this class puts the validation rules,
    /// the error template and the update trigger on the TextBox binding.
    /// </summary>
    [TemplatePart(Name = PartTextBoxInputName, Type = typeof(TextBox))]
    [TemplatePart(Name = PartTextBlockReadOnlyName, Type = typeof(TextBlock))]
    public abstract class GenericTextValidatedEditor<T> : GenericValidatedEditor<T>
    {
        #region Attributes

        /// <summary>
        /// The template must name its TextBox this way; without it, no rule, trigger or format is
        /// applied.
        /// </summary>
        public const string PartTextBoxInputName = "PART_TextBoxInput";

        /// <summary>
        /// Name of the TextBlock that shows the value when the editor is read-only.
        /// </summary>
        public const string PartTextBlockReadOnlyName = "PART_TextBlockReadOnly";

        #endregion Attributes

        #region Properties

        /// <summary>
        /// The TextBox part, null until the template is applied or when the template lacks it.
        /// </summary>
        protected TextBox InputTextBox { get; private set; }

        /// <summary>
        /// The read-only TextBlock part, null until the template is applied or when the template
        /// lacks it.
        /// </summary>
        protected TextBlock ReadOnlyTextBlock { get; private set; }

        /// <summary>
        /// Converter given to the TextBox binding when the template sets none; null here. The
        /// number editors return a new NumberToStringKeeperConverter, so the text typed stays as
        /// typed while the value is read back after each key ("1." or "2.50"); a new instance on
        /// every read, since one instance must serve one binding.
        /// </summary>
        protected virtual IValueConverter InputConverter
        {
            get { return null; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Fetches the parts, then applies the error template, the update trigger (this replaces
        /// the TextBox binding by a clone, which gets InputConverter) and the rules (on whichever
        /// binding is in place).
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InputTextBox = GetTemplateChild(PartTextBoxInputName) as TextBox;
            ReadOnlyTextBlock = GetTemplateChild(PartTextBlockReadOnlyName) as TextBlock;

            ApplyValidationErrorTemplate();
            ApplyValueUpdateSourceTrigger();
            if (!DisableValidationRule)
            {
                ApplyValidationRules(AutoValidateOnShow && !IsValueReadOnly);
            }
        }

        /// <summary>
        /// Selects the whole text of the input.
        /// </summary>
        public void SelectText()
        {
            if (InputTextBox != null)
            {
                InputTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Gives the keyboard focus to the input and selects its text, so typing replaces it.
        /// </summary>
        public void FocusText()
        {
            if (InputTextBox != null)
            {
                InputTextBox.Focus();
                Keyboard.Focus(InputTextBox);
                SelectText();
            }
        }

        /// <summary>
        /// Called when the number editors' StringFormat (GenericNumberEditor) changes, before the
        /// format goes on the bindings; the physical unit editors give it to their converter.
        /// </summary>
        protected virtual void OnStringFormatPropertyChanged()
        {
        }

        protected override void ApplyValidationErrorTemplate()
        {
            if (InputTextBox != null && ValidationErrorTemplate != null)
            {
                Validation.SetErrorTemplate(InputTextBox, ValidationErrorTemplate);
            }
        }

        protected override void ApplyValidationRules(bool updateSource)
        {
            if (InputTextBox == null)
            {
                return;
            }
            bool isMultiBinding;
            BindingBase bindingBase = GetBinding(InputTextBox, TextBox.TextProperty, out isMultiBinding);
            if (bindingBase == null)
            {
                return;
            }
            // The rules are cleared first, so repeated calls do not stack duplicates; the type
            // check runs before the caller's rule.
            var rules = isMultiBinding ? ((MultiBinding)bindingBase).ValidationRules : ((Binding)bindingBase).ValidationRules;
            rules.Clear();
            if (BaseValidationRule != null)
            {
                rules.Add(BaseValidationRule);
            }
            if (ValueValidationRule != null)
            {
                rules.Add(ValueValidationRule);
            }
            if (updateSource)
            {
                // Writes only when the editor's own Value binding can reach its source.
                BindingExpression expression = GetBindingExpression(ValueProperty);
                if (expression != null && expression.ParentBinding.Mode != BindingMode.OneWay && expression.ParentBinding.Mode != BindingMode.OneTime)
                {
                    BindingExpressionBase inputExpression = BindingOperations.GetBindingExpressionBase(InputTextBox, TextBox.TextProperty);
                    if (inputExpression != null)
                    {
                        inputExpression.UpdateSource();
                    }
                }
            }
        }

        protected override void ApplyValueUpdateSourceTrigger()
        {
            if (InputTextBox == null)
            {
                return;
            }
            bool isMultiBinding;
            BindingBase bindingBase = GetBinding(InputTextBox, TextBox.TextProperty, out isMultiBinding);
            // A binding cannot be changed once it is in use, so a clone with the new trigger is
            // attached instead.
            if (bindingBase == null)
            {
                return;
            }
            if (isMultiBinding)
            {
                MultiBinding bindingClone = ConceptUtilsWpfUtils.CloneMultiBinding((MultiBinding)bindingBase);
                bindingClone.UpdateSourceTrigger = ValueUpdateSourceTrigger;
                InputTextBox.SetBinding(TextBox.TextProperty, bindingClone);
            }
            else
            {
                Binding bindingClone = ConceptUtilsWpfUtils.CloneBinding((Binding)bindingBase);
                bindingClone.UpdateSourceTrigger = ValueUpdateSourceTrigger;
                bindingClone.Converter = bindingClone.Converter ?? InputConverter;
                InputTextBox.SetBinding(TextBox.TextProperty, bindingClone);
            }
        }

        #endregion Methods
    }
}
