/*
 * A WPF control that shows a string Value read-only and switches to a templated text box for
 * editing, either after two clicks within a time window or after one click on the edit image.
 * OnApplyTemplate finds the two required template parts, hooks their events, and rebuilds the text
 * box's Text binding with the current validation rule. Later changes to the rule, its parameter or
 * the error template repeat those steps on the live text box. IsInEditionMode is coerced against
 * IsEditable, and each change of it re-reads the text box's bound Text. The click timer is shared
 * state that is cleared on mouse leave, lost focus and successful entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Both parts are required, and OnApplyTemplate throws NotSupportedException if either is
	/// absent.
	/// </summary>
	[TemplatePart(Name=InPlaceEditor.EditionTextBoxKey,Type=typeof(TextBox))]
	[TemplatePart(Name=InPlaceEditor.EditImageKey,Type=typeof(Image))]
    public class InPlaceEditor : ReadOnlyControl
    {
		#region Constructeur
		static InPlaceEditor()
		{
			// Points the default style key at this type, so WPF looks up the default style keyed
			// by InPlaceEditor.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InPlaceEditor), new FrameworkPropertyMetadata(typeof(InPlaceEditor)));
		}

		public InPlaceEditor()
		{
			// The timer measures the gap between the first and second click on the control.
			_clickTimer = new UpTimer();
		}
		#endregion

		#region Fields

		public const string EditionTextBoxKey = "PART_EditionTextBox";
		public const string EditImageKey = "PART_ImageEdit";
		private const string DefaultValidationErrorTemplateName = "DefaultValidationErrorTemplate";
		private const string DefaultValidationErrorTemplatePath = "InPlaceEditor/DefaultValidationErrorTemplate.xaml";
		/// <summary>
		/// Two clicks closer than this enter edit mode: a second click at 800 ms enters, while one
		/// at 1200 ms does not.
		/// </summary>
		public const int DefaultMaxTimeBetweenClickToEditMs = 1000;
		private UpTimer _clickTimer;
		private TextBox _editionTextBox;
		private Image _editImage;
		/// <summary>
		/// Captured each time the text box becomes visible, so Escape can put it back.
		/// </summary>
		private string _oldText;

		/// <summary>
		/// Binds two-way by default, so a binding on Value with no mode set writes edits back to
		/// its source.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), 
			typeof(InPlaceEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ));

		/// <summary>
		/// Registered as "ValidationErrorTemplate", and the change callback pushes the new template
		/// onto the text box.
		/// </summary>
		public static readonly DependencyProperty ErrorTemplateProperty = DependencyProperty.Register("ValidationErrorTemplate", typeof(ControlTemplate),
			typeof(InPlaceEditor), new UIPropertyMetadata((s,e)=>(s as InPlaceEditor).OnValidationErrorTemplateChanged(e)));

		public static readonly DependencyProperty ValueValidationRuleProperty = DependencyProperty.Register("ValueValidationRule", typeof(ValidationRule),
			typeof(InPlaceEditor), new UIPropertyMetadata((s, e) => (s as InPlaceEditor).OnValidationRuleChanged(e)));

		public static readonly DependencyProperty ValueValidationRuleParameterProperty = DependencyProperty.Register("ValueValidationRuleParameter", typeof(object),
			typeof(InPlaceEditor), new UIPropertyMetadata((s, e) => (s as InPlaceEditor).OnValidationRuleParameterChanged(e)));

		public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool),
			typeof(InPlaceEditor), new PropertyMetadata(true));

		public static readonly DependencyProperty EditionModeProperty = DependencyProperty.Register("EditionMode", typeof(EditionMode),
			typeof(InPlaceEditor), new PropertyMetadata(EditionMode.OneClick));

		/// <summary>
		/// The coerce callback can force false, and the change callback refreshes the text box from
		/// its binding.
		/// </summary>
		public static readonly DependencyProperty IsInEditionModeProperty = DependencyProperty.Register("IsInEditionMode", typeof(bool),
			typeof(InPlaceEditor), new PropertyMetadata(false, (s,e)=>(s as InPlaceEditor).OnIsInEditionModeChanged(e), (s,o)=>(s as InPlaceEditor).CoerceIsInEditionMode(o)));
		#endregion

		#region Base
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// The as-casts return null for a part of the wrong type, so the check below catches
			// both missing and mistyped parts.
			_editionTextBox = this.GetTemplateChild(EditionTextBoxKey) as TextBox;
			_editImage = this.GetTemplateChild(EditImageKey) as Image;
			if (_editionTextBox == null || _editImage == null)
				throw new NotSupportedException(string.Format("InPlaceEditor Template need parts named : {0},{1}", EditionTextBoxKey, EditImageKey));
			_editionTextBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(EditionTextBox_IsVisibleChanged);
			_editionTextBox.LostFocus += new RoutedEventHandler(EditionTextBox_LostFocus);
			_editionTextBox.KeyDown += new System.Windows.Input.KeyEventHandler(EditionTextBox_KeyDown);
			_editImage.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(_editImage_MouseLeftButtonDown);
			// False means no source update is forced when the template is applied.
			ApplyValidationRules(false);
			// The default error template is loaded only outside design time.
			if (!ConceptUtilsWpfUtils.IsDesignTime)
				ApplyDefaultValidationErrorTemplate();
		}
				
		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// Clicks count only when the control is editable and the attached read-only flag from
			// Editors is false.
			if (this.IsEditable && !Editors.GetIsReadOnly(this))
			{
				if (!_clickTimer.Started)
				{
					_clickTimer.Start();
				}
				else
				{
					// A late second click restarts the timer, so it counts as a new first click.
					if (_clickTimer.Time < DefaultMaxTimeBetweenClickToEditMs)
					{
						// This assignment can still be coerced to false.
						this.IsInEditionMode = true;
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

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			// Leaving the control discards a pending first click.
			ResetTimer();
		}
		#endregion

		#region Properties
		public string Value
		{
			get { return (string)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public ControlTemplate ValidationErrorTemplate
		{
			get { return (ControlTemplate)GetValue(ErrorTemplateProperty); }
			set { SetValue(ErrorTemplateProperty, value); }
		}

		public ValidationRule ValueValidationRule
		{
			get { return (ValidationRule)GetValue(ValueValidationRuleProperty); }
			set { SetValue(ValueValidationRuleProperty, value); }
		}

		public object ValueValidationRuleParameter
		{
			get { return GetValue(ValueValidationRuleParameterProperty); }
			set { SetValue(ValueValidationRuleParameterProperty, value); }
		}

		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}

		public EditionMode EditionMode
		{
			get { return (EditionMode) GetValue(EditionModeProperty); }
			set { SetValue(EditionModeProperty, value); }
		}

		public bool IsInEditionMode
		{
			get { return (bool)GetValue(IsInEditionModeProperty); }
			set { SetValue(IsInEditionModeProperty, value); }
		}

		#endregion

		#region Event handler
		private void _editImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The image enters edit mode only in OneClick mode, while the click handler on the
			// control does not check EditionMode.
			if (this.IsEditable && !Editors.GetIsReadOnly(this) && this.EditionMode == EditionMode.OneClick)
			{
				this.IsInEditionMode = true;
			}
		}

		private void EditionTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// This fires on both show and hide. Only showing snapshots the text, selects it all
			// and focuses the box.
			if (_editionTextBox.IsVisible)
			{
				_oldText = _editionTextBox.Text;
				_editionTextBox.SelectAll();
				VisualTreeHelpers.Focus(_editionTextBox);
			}
		}

		private void EditionTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Losing focus leaves edit mode and keeps the typed text, unlike Escape. It also
			// clears the timer so the next click starts fresh.
			this.IsInEditionMode = false;
			_clickTimer.Stop();
			_clickTimer.Reset();
		}

		private void EditionTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Return leaves edit mode and keeps the text. Marking it handled stops the key from
			// routing further.
			if (e.Key == System.Windows.Input.Key.Return)
			{
				this.IsInEditionMode = false;
				e.Handled = true;
			}
			else if (e.Key == System.Windows.Input.Key.Escape)
			{
				this.IsInEditionMode = false;
				_editionTextBox.Text = _oldText;
				e.Handled = true;
			}
		}
		#endregion

		#region Tools
		private void ResetTimer()
		{
			_clickTimer.Stop();
			_clickTimer.Reset();
		}

		private void OnValidationRuleChanged(DependencyPropertyChangedEventArgs e)
		{
			// The new rule instance receives the current parameter before it validates.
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
			// The result is true only when IsEditable is true. For example, setting true while
			// IsEditable is false stores false.
			return (bool)value && this.IsEditable;
		}

		private void OnIsInEditionModeChanged(DependencyPropertyChangedEventArgs e)
		{
			if (_editionTextBox != null)
			{
				// UpdateTarget re-reads the source into the text box, so it shows the current
				// value on each toggle.
				var b = _editionTextBox.GetBindingExpression(TextBox.TextProperty);
				if (b != null)
					b.UpdateTarget();
			}
		}

		private void ApplyValidationRuleParameter()
		{
			// Only a ParameterizedValidationRule receives the parameter. Other rules are left as
			// they are.
			if (this.ValueValidationRule is ParameterizedValidationRule)
				((ParameterizedValidationRule)this.ValueValidationRule).SetParameter(this.ValueValidationRuleParameter);
		}

		private void ApplyValidationRules(bool newDynamicValidationRule)
		{
			if (_editionTextBox != null)
			{
				// The text box's Text binding comes from the template. It is cloned and re-set
				// because a binding already in use cannot be altered.
				var b = BindingOperations.GetBinding(_editionTextBox, TextBox.TextProperty);
				if (b != null)
				{
					var bClone = ConceptUtilsWpfUtils.CloneBinding(b);
					// Clearing leaves at most the single current rule, and a null rule leaves
					// none.
					bClone.ValidationRules.Clear();
					if (this.ValueValidationRule != null)
						bClone.ValidationRules.Add(this.ValueValidationRule);
					_editionTextBox.SetBinding(TextBox.TextProperty, (BindingBase)bClone);
					if (newDynamicValidationRule)
					{
						var be = this.GetBindingExpression(ValueProperty);
						// Source is pushed only when Value's binding can write back, so a newly
						// set rule validates the current text at once.
						if (be != null && be.ParentBinding.Mode != BindingMode.OneWay && be.ParentBinding.Mode != BindingMode.OneTime)
							_editionTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
					}
				}
			}		  
		}

		private void ApplyDefaultValidationErrorTemplate()
		{
			if (this.ValidationErrorTemplate == null)
			{
				// The dictionary is merged into the application resources once, and later
				// instances reuse it.
				if (!Application.Current.Resources.Contains(DefaultValidationErrorTemplateName))
				{
					//on l'ajoute à l'application
					ResourceDictionary templateResourceDictionary = new ResourceDictionary();
					templateResourceDictionary.Source = ConceptUtilsWpfUtils.GetUri(typeof(GenericValidatedEditor<>), DefaultValidationErrorTemplatePath, true);
					Application.Current.Resources.MergedDictionaries.Add(templateResourceDictionary);
				}
				// FindResource throws if the key cannot be resolved.
				this.ValidationErrorTemplate = (ControlTemplate)this.FindResource(DefaultValidationErrorTemplateName);
			}
			SetValidationErrorTemplate();
		}

		private void SetValidationErrorTemplate()
		{
			// Before the template is applied the text box is null, and
			// ApplyDefaultValidationErrorTemplate sets the template later.
			if (_editionTextBox != null)
				Validation.SetErrorTemplate(_editionTextBox, this.ValidationErrorTemplate);
		}
		#endregion
	}
}
