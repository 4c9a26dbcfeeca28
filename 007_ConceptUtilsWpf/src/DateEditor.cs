/*
 * Edits a DateTime through a DatePicker that the control template supplies as
 * PART_DatePickerInput, and moves the base editor's update trigger and validation settings onto
 * the picker's SelectedDate binding. OnApplyTemplate finds the picker, replaces that binding with
 * a clone that carries ValueUpdateSourceTrigger, and only then adds the validation rules to the
 * binding now in place. The three protected overrides do nothing when the template has no such
 * picker, and the two binding methods also do nothing when SelectedDate has no binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements an editor for DateTime based on the <see cref="GenericValueEditor{System.DateTime}" />.
    /// </summary>
    [TemplatePart(Name = PartDatePickerInputName, Type = typeof(DatePicker))]
    public class DateEditor : GenericValidatedEditor<DateTime>
    {
        #region Attributes and Properties

        private const string PartDatePickerInputName = "PART_DatePickerInput";

        /// <summary>
        /// Null until OnApplyTemplate runs, and it stays null when the template lacks the part,
        /// which is why every override checks it first.
        /// </summary>
        private DatePicker _inputDatePicker;

        #endregion

        #region Constructors

        static DateEditor()
        {
            // Makes WPF look up the default style keyed by the DateEditor type instead of the base
            // editor's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateEditor), new FrameworkPropertyMetadata(typeof(DateEditor)));
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The "as" cast yields null rather than throwing when the part is missing or is not a
            // DatePicker.
            _inputDatePicker = GetTemplateChild(PartDatePickerInputName) as DatePicker;
            // The trigger runs first because it swaps in a new binding, and the rules must be
            // added to the binding that ends up on the picker.
            ApplyValueUpdateSourceTrigger();
            if (!DisableValidationRule)
            {
                // Validates at once only when AutoValidateOnShow is set and the editor is
                // editable. For example, IsReadOnly null, the Editors attached flag false and
                // IsEnabled true give updateSource = true, because null is not "== true".
                ApplyValidationRules(AutoValidateOnShow && !(IsReadOnly == true || Editors.GetIsReadOnly(this) || !IsEnabled));
            }
        }

        protected override void ApplyValidationErrorTemplate()
        {
            if (_inputDatePicker != null)
            {
                // The template goes on the picker, not on the editor, because the rules live on
                // the picker's binding.
                Validation.SetErrorTemplate(_inputDatePicker, ValidationErrorTemplate);
            }
        }

        protected override void ApplyValidationRules(bool updateSource)
        {
            if (_inputDatePicker != null)
            {
                bool bindingIsMultiBinding;
                BindingBase bindingBase = GetBinding(_inputDatePicker, DatePicker.SelectedDateProperty, out bindingIsMultiBinding);
                if (bindingBase != null)
                {
                    if (!bindingIsMultiBinding)
                    {
                        // No CloneBinding here: the rules are changed on the binding instance that
                        // GetBinding returned.
                        Binding bindingClone = (Binding)bindingBase;
                        // Clearing first keeps repeated template applications from stacking
                        // duplicate rules. The base rule is then added ahead of the value rule.
                        bindingClone.ValidationRules.Clear();
                        if (BaseValidationRule != null)
                        {
                            bindingClone.ValidationRules.Add(BaseValidationRule);
                        }
                        if (ValueValidationRule != null)
                        {
                            bindingClone.ValidationRules.Add(ValueValidationRule);
                        }
                    }
                    else
                    {
                        MultiBinding bindingClone = (MultiBinding)bindingBase;
                        bindingClone.ValidationRules.Clear();
                        if (BaseValidationRule != null)
                        {
                            bindingClone.ValidationRules.Add(BaseValidationRule);
                        }
                        if (ValueValidationRule != null)
                        {
                            bindingClone.ValidationRules.Add(ValueValidationRule);
                        }
                    }
                    // Pushing the picker's current value to the source runs the new rules
                    // immediately. It is skipped when the editor's own Value binding is missing,
                    // OneWay or OneTime, since those never write back.
                    if (updateSource)
                    {
                        BindingExpression expression = GetBindingExpression(ValueProperty);
                        if (expression != null && expression.ParentBinding.Mode != BindingMode.OneWay && expression.ParentBinding.Mode != BindingMode.OneTime)
                        {
                            var dpExpression = _inputDatePicker.GetBindingExpression(DatePicker.SelectedDateProperty);
                            if (dpExpression != null)
                            {
                                dpExpression.UpdateSource();
                            }
                        }
                    }
                }
            }
        }

        protected override void ApplyValueUpdateSourceTrigger()
        {
            if (_inputDatePicker != null)
            {
                bool bindingIsMultiBinding;
                BindingBase bindingBase = GetBinding(_inputDatePicker, DatePicker.SelectedDateProperty, out bindingIsMultiBinding);
                if (bindingBase != null)
                {
                    if (!bindingIsMultiBinding)
                    {
                        // A binding that is in use cannot be modified, so a clone with the new
                        // trigger is built and set in its place.
                        Binding bindingClone = ConceptUtilsWpfUtils.CloneBinding((Binding)bindingBase);
                        bindingClone.UpdateSourceTrigger = ValueUpdateSourceTrigger;
                        _inputDatePicker.SetBinding(DatePicker.SelectedDateProperty, bindingClone);
                    }
                    else
                    {
                        MultiBinding bindingClone = ConceptUtilsWpfUtils.CloneMultiBinding((MultiBinding)bindingBase);
                        bindingClone.UpdateSourceTrigger = ValueUpdateSourceTrigger;
                        _inputDatePicker.SetBinding(DatePicker.SelectedDateProperty, bindingClone);
                    }
                }
            }
        }

        #endregion
    }
}
