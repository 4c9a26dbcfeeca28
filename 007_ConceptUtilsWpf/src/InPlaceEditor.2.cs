using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// OnApplyTemplate throws NotSupportedException when a template lacks either of these parts.
    /// </summary>
    [TemplatePart(Name = EditionTextBoxKey, Type = typeof(TextBox))]
    [TemplatePart(Name = EditImageKey, Type = typeof(Image))]
    public class InPlaceEditor : ReadOnlyControl
    {
        #region Members

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="Value"/>.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="ValidationErrorTemplate"/>.
        /// </summary>
        public static readonly DependencyProperty ErrorTemplateProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="ValueValidationRule"/>.
        /// </summary>
        public static readonly DependencyProperty ValueValidationRuleProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="ValueValidationRuleParameter"/>.
        /// </summary>
        public static readonly DependencyProperty ValueValidationRuleParameterProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="IsEditable"/>.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="EditionMode"/>.
        /// </summary>
        public static readonly DependencyProperty EditionModeProperty;

        /// <summary>
        /// Nom de la <see cref="DependencyProperty" /> pour la propriété <see cref="IsInEditionMode"/>.
        /// </summary>
        public static readonly DependencyProperty IsInEditionModeProperty;

        /// <summary>
        /// Nom de la Part pour la <see cref="TextBox" /> d'édition.
        /// </summary>
        public const string EditionTextBoxKey = "PART_EditionTextBox";

        /// <summary>
        /// Nom de la Part pour l'image de l'éditeur.
        /// </summary>
        public const string EditImageKey = "PART_ImageEdit";

        /// <summary>
        /// Nom de la ControlTemplate par défaut pour la visualisation des erreurs de validation.
        /// </summary>
        private const string DefaultValidationErrorTemplateName = "DefaultValidationErrorTemplate";

        /// <summary>
        /// Nom du chemin de la ControlTemplate par défaut pour la visualisation des erreurs de validation.
        /// </summary>
        private const string DefaultValidationErrorTemplatePath = "InPlaceEditor/DefaultValidationErrorTemplate.xaml";

        /// <summary>
        /// Délai entre les clicks en millisecondes avant de rentrer en mode édition.
        /// </summary>
        public const int DefaultMaxTimeBetweenClickToEditMs = 1000;

        /// <summary>
        /// Timer pour gérer double-clicks.
        /// </summary>
        private UpTimer _clickTimer;

        /// <summary>
        /// Attribut pour la <see cref="TextBox" /> d'édition.
        /// </summary>
        private TextBox _editionTextBox;

        /// <summary>
        /// Attribut pour l'<see cref="Image" /> d'édition.
        /// </summary>
        private Image _editImage;

        /// <summary>
        /// Ancienne donnée avant de modifier (pour Escape)
        /// </summary>
        private string _oldText;

        #endregion

        #region Constructors

        /// <summary>
        /// IsInEditionMode is coerced against IsEditable. Value binds two-way by default, so edits
        /// reach the bound source without an explicit Mode.
        /// </summary>
        static InPlaceEditor()
        {
            // Enregistrement de la propriété Value.
            ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(InPlaceEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null));

            // Enregistrement de la propriété ErrorTemplateProperty.
            ErrorTemplateProperty = DependencyProperty.Register("ValidationErrorTemplate", typeof(ControlTemplate), typeof(InPlaceEditor), new UIPropertyMetadata((s, e) => { (s as InPlaceEditor).OnValidationErrorTemplateChanged(e); }));

            // Enregistrement de la propriété ValueValidationRuleProperty.
            ValueValidationRuleProperty = DependencyProperty.Register("ValueValidationRule", typeof(ValidationRule), typeof(InPlaceEditor), new UIPropertyMetadata((s, e) => { (s as InPlaceEditor).OnValidationRuleChanged(e); }));

            // Enregistrement de la propriété ValueValidationRuleParameterProperty.
            ValueValidationRuleParameterProperty = DependencyProperty.Register("ValueValidationRuleParameter", typeof(object), typeof(InPlaceEditor), new UIPropertyMetadata((s, e) => { (s as InPlaceEditor).OnValidationRuleParameterChanged(e); }));

            // Enregistrement de la propriété IsEditableProperty.
            IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(InPlaceEditor), new PropertyMetadata(true));

            // Enregistrement de la propriété EditionModeProperty.
            EditionModeProperty = DependencyProperty.Register("EditionMode", typeof(EditionMode), typeof(InPlaceEditor), new PropertyMetadata(EditionMode.OneClick));

            // Enregistrement de la propriété IsInEditionModeProperty.
            IsInEditionModeProperty = DependencyProperty.Register("IsInEditionMode", typeof(bool), typeof(InPlaceEditor), new PropertyMetadata(false, (s, e) => { (s as InPlaceEditor).OnIsInEditionModeChanged(e); }, (s, o) => { return (s as InPlaceEditor).CoerceIsInEditionMode(o); }));

            // Fixe la propriété DefaultStyleKeyProperty pour cette classe afin
            // de spécifier les caractéristiques d'apparence du contrôle.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InPlaceEditor), new FrameworkPropertyMetadata(typeof(InPlaceEditor)));
        }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InPlaceEditor" />. 
        /// </summary>
        public InPlaceEditor()
            : base()
        {
            _clickTimer = new UpTimer();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Surchargé lors que le template de cet élément est mis à jour.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handlers and the validation rule are attached to the parts of the current
            // template, so they are hooked here rather than in the constructor.
            _editionTextBox = GetTemplateChild(EditionTextBoxKey) as TextBox;
            _editImage = GetTemplateChild(EditImageKey) as Image;
            if (_editionTextBox == null || _editImage == null)
                throw new NotSupportedException(string.Format("InPlaceEditor Template need parts named : {0},{1}", EditionTextBoxKey, EditImageKey));

            // Handlers
            _editionTextBox.IsVisibleChanged += EditionTextBox_IsVisibleChanged;
            _editionTextBox.LostFocus += EditionTextBox_LostFocus;
            _editionTextBox.KeyDown += EditionTextBox_KeyDown;
            _editImage.MouseLeftButtonDown += EditImage_MouseLeftButtonDown;

            // False only attaches the rule. It does not push the current text to the source while
            // the template is being built.
            ApplyValidationRules(false);

            // In the designer the default error template is not merged into application resources.
            if (!ConceptUtilsWpfUtils.IsDesignTime)
                ApplyDefaultValidationErrorTemplate();
        }

        /// <summary>
        /// Surchargé lorsqu'un <see cref="E:System.Windows.UIElement.MouseLeftButtonDown" /> événement
        /// survient sur ce contrôle.
        /// </summary>
        /// <param name="e">Les données de l'événement.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Repeated clicks on the control enter edition whatever EditionMode is. Only the first
            // click starts the timer. A later click enters edition only while Time is below
            // DefaultMaxTimeBetweenClickToEditMs (1000 ms). A later click restarts the timer. The
            // timer is otherwise reset on success, on mouse leave, or when the edit box loses focus.
            if (IsEditable && !Editors.GetIsReadOnly(this))
            {
                if (!_clickTimer.Started)
                    _clickTimer.Start();
                else
                {
                    if (_clickTimer.Time < DefaultMaxTimeBetweenClickToEditMs)
                    {
                        // This passes through CoerceIsInEditionMode, so the value stays false
                        // while IsEditable is false.
                        IsInEditionMode = true;

                        ResetTimer();
                    }
                    else
                    {
                        ResetTimer();
                        _clickTimer.Start();
                    }
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control drops a pending first click, so both clicks must land on the
            // control.
            ResetTimer();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retourne ou fixe la donnée affiché/modifié.
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe la template à afficher en cas d'erreurs de validation.
        /// </summary>
        public ControlTemplate ValidationErrorTemplate
        {
            get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
            set { SetValue(ErrorTemplateProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe le <see cref="ValidationRule" /> pour valider la valeur de <see cref="Value" />.
        /// </summary>
        public ValidationRule ValueValidationRule
        {
            get { return (ValidationRule)GetValue(ValueValidationRuleProperty); }
            set { SetValue(ValueValidationRuleProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe le paramètre de l'évaluation du <see cref="ValidationRule" />.
        /// </summary>
        public object ValueValidationRuleParameter
        {
            get { return GetValue(ValueValidationRuleParameterProperty); }
            set { SetValue(ValueValidationRuleParameterProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe la propriété qui indique que la valeur affichée peut être modifiée ou non.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe le mode d'édition.
        /// </summary>
        public EditionMode EditionMode
        {
            get { return (EditionMode)GetValue(EditionModeProperty); }
            set { SetValue(EditionModeProperty, value); }
        }

        /// <summary>
        /// Retourne ou fixe si le contrôle est en mode d'édition ou non.
        /// </summary>
        public bool IsInEditionMode
        {
            get { return (bool)GetValue(IsInEditionModeProperty); }
            set { SetValue(IsInEditionModeProperty, value); }
        }

        #endregion

        #region Methods

        #region EventHandlers

        private void EditImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The edit image starts edition on a single click, but only in OneClick mode.
            if (IsEditable && !Editors.GetIsReadOnly(this) && this.EditionMode == EditionMode.OneClick)
                IsInEditionMode = true;
        }

        private void EditionTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_editionTextBox.IsVisible)
            {
                // The text is captured each time the edit box becomes visible. Escape restores
                // this text.
                _oldText = _editionTextBox.Text;

                // Selectionne tout le texte
                _editionTextBox.SelectAll();

                // The edit box takes focus so that Enter and Escape reach KeyDown and clicking
                // away raises LostFocus, which ends edition.
                VisualTreeHelpers.Focus(_editionTextBox);
            }
        }

        private void EditionTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus ends edition without restoring _oldText, so the typed text is kept.
            IsInEditionMode = false;

            // Arrête le timer de detection double-clicks
            _clickTimer.Stop();
            _clickTimer.Reset();
        }

        private void EditionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter ends edition and keeps the typed text. Marking the key handled stops it
                // from routing further.
                IsInEditionMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditionMode = false;

                // Escape puts back the text captured when the edit box became visible.
                _editionTextBox.Text = _oldText;

                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Stopping and resetting makes the next click start a new timing window.
        /// </summary>
        private void ResetTimer()
        {
            _clickTimer.Stop();
            _clickTimer.Reset();
        }
        private void OnValidationRuleChanged(DependencyPropertyChangedEventArgs e)
        {
            // True re-validates the current text against the new rule right away. The parameter is
            // applied first because a newly assigned rule has not received it yet.
            ApplyValidationRuleParameter();
            ApplyValidationRules(true);
        }

        private void OnValidationRuleParameterChanged(DependencyPropertyChangedEventArgs e)
        {
            ApplyValidationRuleParameter();
        }

        private void OnValidationErrorTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
            SetValidationErrorTemplate();
        }

        private bool CoerceIsInEditionMode(object value)
        {
            // Edition can never be switched on while IsEditable is false. A request to enter it is
            // coerced to false.
            return ((bool)value) && IsEditable;
        }
        private void OnIsInEditionModeChanged(DependencyPropertyChangedEventArgs e)
        {
            // Change le binding du champ d'édition pour valider la valeur de Value.
            if (_editionTextBox != null)
            {
                // Every switch into or out of edition re-reads the text box from its binding
                // source.
                BindingExpression be = _editionTextBox.GetBindingExpression(TextBox.TextProperty);
                if (be != null)
                    be.UpdateTarget();
            }
        }

        private void ApplyValidationRuleParameter()
        {
            // Si c'est une règle paramétrable, fixe le paramètre.
            if (ValueValidationRule is ParameterizedValidationRule)
                (ValueValidationRule as ParameterizedValidationRule).SetParameter(ValueValidationRuleParameter);
        }

        private void ApplyValidationRules(bool newDynamicValidationRule)
        {
            // Before the template is applied there is no edit box. OnApplyTemplate calls this
            // again once the part exists.
            if (_editionTextBox != null)
            {
                // Fixe ou enlève la règle de validation.
                Binding be = BindingOperations.GetBinding(_editionTextBox, TextBox.TextProperty);
                if (be != null)
                {
                    // Clearing first keeps at most one rule on the binding. A null
                    // ValueValidationRule leaves the binding with no validation.
                    be.ValidationRules.Clear();
                    if (ValueValidationRule != null)
                        be.ValidationRules.Add(ValueValidationRule);

                    // Gestion de la mise à jour si changement de règle et binding mode est autre que OneWay.
                    if (newDynamicValidationRule)
                    {
                        // Pourquoi ici ? Sinon on récupère pas le bindingexpression.
                        BindingExpression bExp = GetBindingExpression(InPlaceEditor.ValueProperty);
                        // The text is pushed back only when Value's binding can write to its
                        // source. OneWay and OneTime bindings have nothing to update.
                        if (bExp != null && (bExp.ParentBinding.Mode != BindingMode.OneWay && bExp.ParentBinding.Mode != BindingMode.OneTime))
                            _editionTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }
                }
            }
        }

        private void ApplyDefaultValidationErrorTemplate()
        {
            if (ValidationErrorTemplate == null)
            {
                // Requires Application.Current. The default dictionary is merged into it once, and
                // later instances find the template by key.
                if (!Application.Current.Resources.Contains(DefaultValidationErrorTemplateName))
                {
                    ResourceDictionary dico = new ResourceDictionary();
                    dico.Source = ConceptUtilsWpfUtils.GetUri(typeof(GenericValidatedEditor<>), DefaultValidationErrorTemplatePath, true);
                    Application.Current.Resources.MergedDictionaries.Add(dico);
                }

                // Assigning this raises OnValidationErrorTemplateChanged, which applies the
                // template to the edit box.
                ValidationErrorTemplate = (ControlTemplate)FindResource(DefaultValidationErrorTemplateName);
            }

            // A template assigned before the template parts existed was not applied to the edit
            // box then, so it is applied here.
            SetValidationErrorTemplate();
        }

        private void SetValidationErrorTemplate()
        {
            if (_editionTextBox != null)
                Validation.SetErrorTemplate(_editionTextBox, ValidationErrorTemplate);
        }

        #endregion
    }
}
