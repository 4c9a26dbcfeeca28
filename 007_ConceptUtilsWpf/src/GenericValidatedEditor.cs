using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Value editor whose input binding in the template carries validation rules: first the
    /// editor type's own BaseValidationRule (the type check), then the caller's
    /// ValueValidationRule. Derived editors fetch their input part in OnApplyTemplate and apply
    /// the rules, the error template and the update trigger to its binding.
    /// </summary>
    public abstract class GenericValidatedEditor<T> : GenericValueEditor<T>
    {
        #region Properties

        /// <summary>
        /// Rule that checks the text can become a T. Null by default; each editor type returns its
        /// own.
        /// </summary>
        public virtual ValidationRule BaseValidationRule
        {
            get { return null; }
        }

        /// <summary>
        /// Additional rule given by the caller, run after BaseValidationRule
        /// </summary>
        [Category("Concept")]
        public ValidationRule ValueValidationRule
        {
            get
            {
                return (ValidationRule)GetValue(ValueValidationRuleProperty);
            }
            set
            {
                SetValue(ValueValidationRuleProperty, value);
            }
        }

        /// <summary>
        /// When set, the input binding keeps the rules its template gave it.
        /// </summary>
        [Category("Concept")]
        public bool DisableValidationRule
        {
            get
            {
                return (bool)GetValue(DisableValidationRuleProperty);
            }
            set
            {
                SetValue(DisableValidationRuleProperty, value);
            }
        }

        /// <summary>
        /// When set, the value is validated as soon as the template is applied, so errors show
        /// without any input.
        /// </summary>
        [Category("Concept")]
        public bool AutoValidateOnShow
        {
            get
            {
                return (bool)GetValue(AutoValidateOnShowProperty);
            }
            set
            {
                SetValue(AutoValidateOnShowProperty, value);
            }
        }

        /// <summary>
        /// Template shown around the input part while its value is invalid
        /// </summary>
        [Category("Concept")]
        public ControlTemplate ValidationErrorTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(ValidationErrorTemplateProperty);
            }
            set
            {
                SetValue(ValidationErrorTemplateProperty, value);
            }
        }

        /// <summary>
        /// When the input part writes its value to the source
        /// </summary>
        [Category("Concept")]
        public UpdateSourceTrigger ValueUpdateSourceTrigger
        {
            get
            {
                return (UpdateSourceTrigger)GetValue(ValueUpdateSourceTriggerProperty);
            }
            set
            {
                SetValue(ValueUpdateSourceTriggerProperty, value);
            }
        }

        #endregion Properties

        #region Dependency Properties

        /// <summary> Identifies the ValueValidationRule dependency property </summary>
        public static readonly DependencyProperty ValueValidationRuleProperty =
            DependencyProperty.Register("ValueValidationRule",
                typeof(ValidationRule),
                typeof(GenericValidatedEditor<T>),
                new PropertyMetadata(null, (s, e) => ((GenericValidatedEditor<T>)s).OnValidationRulesChanged())
            );

        /// <summary> Identifies the DisableValidationRule dependency property </summary>
        public static readonly DependencyProperty DisableValidationRuleProperty =
            DependencyProperty.Register("DisableValidationRule",
                typeof(bool),
                typeof(GenericValidatedEditor<T>),
                new PropertyMetadata(false)
            );

        /// <summary> Identifies the AutoValidateOnShow dependency property </summary>
        public static readonly DependencyProperty AutoValidateOnShowProperty =
            DependencyProperty.Register("AutoValidateOnShow",
                typeof(bool),
                typeof(GenericValidatedEditor<T>),
                new PropertyMetadata(false)
            );

        /// <summary> Identifies the ValidationErrorTemplate dependency property </summary>
        public static readonly DependencyProperty ValidationErrorTemplateProperty =
            DependencyProperty.Register("ValidationErrorTemplate",
                typeof(ControlTemplate),
                typeof(GenericValidatedEditor<T>),
                new PropertyMetadata(null, (s, e) => ((GenericValidatedEditor<T>)s).ApplyValidationErrorTemplate())
            );

        /// <summary> Identifies the ValueUpdateSourceTrigger dependency property </summary>
        public static readonly DependencyProperty ValueUpdateSourceTriggerProperty =
            DependencyProperty.Register("ValueUpdateSourceTrigger",
                typeof(UpdateSourceTrigger),
                typeof(GenericValidatedEditor<T>),
                new PropertyMetadata(UpdateSourceTrigger.PropertyChanged, (s, e) => ((GenericValidatedEditor<T>)s).ApplyValueUpdateSourceTrigger())
            );

        #endregion Dependency Properties

        #region Methods

        /// <summary>
        /// Sets ValidationErrorTemplate on the input part.
        /// </summary>
        protected abstract void ApplyValidationErrorTemplate();

        /// <summary>
        /// Replaces the rules of the input part's binding by BaseValidationRule and
        /// ValueValidationRule; with updateSource the current input is pushed through them at once.
        /// </summary>
        protected abstract void ApplyValidationRules(bool updateSource);

        /// <summary>
        /// Sets ValueUpdateSourceTrigger on the input part's binding.
        /// </summary>
        protected abstract void ApplyValueUpdateSourceTrigger();

        /// <summary>
        /// True when the value cannot be edited: IsReadOnly set, the inherited Editors.IsReadOnly
        /// set, or the editor disabled.
        /// </summary>
        protected bool IsValueReadOnly
        {
            get { return IsReadOnly == true || Editors.GetIsReadOnly(this) || !IsEnabled; }
        }

        /// <summary>
        /// Returns the Binding or MultiBinding set on the property (null for none or another kind
        /// of binding); isMultiBinding tells which of the two it is.
        /// </summary>
        protected BindingBase GetBinding(DependencyObject target, DependencyProperty property, out bool isMultiBinding)
        {
            BindingBase bindingBase = BindingOperations.GetBindingBase(target, property);
            isMultiBinding = bindingBase is MultiBinding;
            if (isMultiBinding || bindingBase is Binding)
            {
                return bindingBase;
            }
            return null;
        }

        /// <summary>
        /// A new ValueValidationRule replaces the rules at once, unless validation is disabled.
        /// </summary>
        private void OnValidationRulesChanged()
        {
            if (!DisableValidationRule)
            {
                ApplyValidationRules(false);
            }
        }

        #endregion Methods
    }
}
