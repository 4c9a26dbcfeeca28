using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// An numeric editor that support physical quantities.
	/// </summary>
	[TemplatePart(Name = PartTextBlockValueName, Type = typeof(TextBlock))]
	public class PhysicalUnitNullableEditor : GenericNumberEditor<double?>
	{
		#region Constants

		/// <summary>
		/// Defines the drag increment value by default.
		/// </summary>
		private const double DefaultDragIncrement = 0.1;

		/// <summary>
		/// Defines the part name for part PART_TextBlockValue.
		/// </summary>
		private const string PartTextBlockValueName = "PART_TextBlockValue";

		/// <summary>
		/// Identifies the ShowTitle XAML attached property.
		/// </summary>
		public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(PhysicalUnitNullableEditor), new UIPropertyMetadata(true));

		/// <summary>
		/// Helper for setting ShowTitle property.
		/// </summary>
		public bool ShowTitle
		{
			get { return (bool)GetValue(ShowTitleProperty); }
			set { SetValue(ShowTitleProperty, value); }
		}

		/// <summary>
		/// Identifies the ShowUnit XAML attached property.
		/// </summary>
		public static readonly DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(bool), typeof(PhysicalUnitNullableEditor), new UIPropertyMetadata(true));

		/// <summary>
		/// Helper for setting ShowUnit property.
		/// </summary>
		public bool ShowUnit
		{
			get { return (bool)GetValue(ShowUnitProperty); }
			set { SetValue(ShowUnitProperty, value); }
		}

		/// <summary>
		/// Identifies the CustomPhysicalUnitDimension XAML attached property.
		/// </summary>
		public static readonly DependencyProperty CustomPhysicalUnitDimensionProperty = DependencyProperty.Register("CustomPhysicalUnitDimension", typeof(PhysicalUnitDimension), typeof(PhysicalUnitNullableEditor),
																		new PropertyMetadata(null, (s, e) => ((PhysicalUnitNullableEditor)s).ManagePhysicalUnit()));

		/// <summary>
		/// Helper for setting CustomPhysicalUnitDimension property.
		/// </summary>
		/// <value>The custom physical unit dimension.</value>
		public PhysicalUnitDimension CustomPhysicalUnitDimension
		{
			get { return (PhysicalUnitDimension)GetValue(CustomPhysicalUnitDimensionProperty); }
			set { SetValue(CustomPhysicalUnitDimensionProperty, value); }
		}

		/// <summary>
		/// Identifies the Unit XAML attached property.
		/// </summary>
		public static readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(PhysicalUnitNullableEditor), new PropertyMetadata());

		/// <summary>
		/// Helper for setting Unit property.
		/// </summary>
		/// <value>The unit.</value>
		public string Unit
		{
			get { return (string)GetValue(UnitProperty); }
			set { SetValue(UnitProperty, value); }
		}

		/// <summary>
		/// Initializes the <see cref="PhysicalUnitNullableEditor" /> class.
		/// </summary>
		static PhysicalUnitNullableEditor()
		{
			// Set the default theme
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PhysicalUnitNullableEditor), new FrameworkPropertyMetadata(typeof(PhysicalUnitNullableEditor)));

			// Set the default drag increment.
			DragIncrementProperty.OverrideMetadata(typeof(PhysicalUnitNullableEditor), new UIPropertyMetadata(DefaultDragIncrement));

			// Both the change callback and coercion resolve the value binding, so the unit is
			// found as soon as a binding delivers a value, not only when the template is applied.
			ValueProperty.OverrideMetadata(typeof(PhysicalUnitNullableEditor), new FrameworkPropertyMetadata(
																			(s, e) => ((PhysicalUnitNullableEditor)s).OnValuePropertyChanged(e),
																			(s, v) => ((PhysicalUnitNullableEditor)s).CoerceValue(v)));
		}

		#endregion

		#region Fields

		/// <summary>
		/// The validation rule.
		/// </summary>
		private PhysicalUnitNullableValidationRule _validationRule;

		/// <summary>
		/// The converter.
		/// </summary>
		private DoubleToPhysicalUnitNullableStringConverter _converter;

		/// <summary>
		/// The physical unit dimension of the edited value.
		/// </summary>
		private PhysicalUnitDimension _physicalUnitDimension;

		/// <summary>
		/// The last value binding already managed.
		/// </summary>
		private Binding _tempValueBinding;

		/// <summary>
		/// The text block displaying the value.
		/// </summary>
		private TextBlock _valueTextBlock;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the validation rule.
		/// </summary>
		/// <value>
		/// The validation rule.
		/// </value>
		public override ValidationRule BaseValidationRule
		{
			get { return ValidationRule; }
		}

		#endregion

		#region Public methods

		///<summary>
		///When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		///</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// This part is optional. When the template lacks it, the field is null and the
			// read-only display is left alone.
			_valueTextBlock = GetTemplateChild(PartTextBlockValueName) as TextBlock;

			if (InputTextBox != null)
			{
				// The template binding is rebuilt to attach this control's converter. Only path,
				// relative source, trigger, null value and rules are copied, so any other setting
				// of the template binding is dropped.
				var oldBinding = BindingOperations.GetBinding(InputTextBox, TextBox.TextProperty);
				if (oldBinding != null)
				{
					var binding = new Binding
									 {
										 Path = oldBinding.Path,
										 RelativeSource = oldBinding.RelativeSource,
										 UpdateSourceTrigger = oldBinding.UpdateSourceTrigger,
										 TargetNullValue = oldBinding.TargetNullValue,
										 Converter = Converter
									 };
					// The rules are carried over so that the template's validation still applies
					// to the rebuilt binding.
					foreach (var validationRule in oldBinding.ValidationRules)
					{
						binding.ValidationRules.Add(validationRule);
					}
					InputTextBox.SetBinding(TextBox.TextProperty, binding);
				}
			}

			if (_valueTextBlock != null)
			{
				var oldBinding = BindingOperations.GetBinding(_valueTextBlock, TextBlock.TextProperty);
				if (oldBinding != null)
				{
					var binding = new Binding
					{
						Path = oldBinding.Path,
						RelativeSource = oldBinding.RelativeSource,
						UpdateSourceTrigger = oldBinding.UpdateSourceTrigger,
						TargetNullValue = oldBinding.TargetNullValue,
						Converter = Converter
					};
					// No rules are copied here because the text block only displays the value.
					_valueTextBlock.SetBinding(TextBlock.TextProperty, binding);
				}
			}

			// This runs after the bindings are rebuilt, so UpdatePhysicalSystem refreshes the new
			// ones.
			ManageValueBinding();
		}

		/// <summary>
		/// Resolves the source property of a new value binding and manages its physical unit.
		/// </summary>
		private void ManageValueBinding()
		{
			var binding = BindingOperations.GetBinding(this, ValueProperty);
			// Skips a binding that was already resolved. The cache is set only on success, so a
			// binding that failed to resolve is tried again on the next value change.
			if (binding != null && binding != _tempValueBinding)
			{
				PropertyInfo propertyInfo = null;

				// The source is looked up in this order: Source, then RelativeSource, then
				// ElementName, then DataContext.
				if (binding.Source != null)
				{
					propertyInfo = GetPropertyFromBindingPath(binding.Source, binding.Path.Path);
				}
				else if (binding.RelativeSource != null)
				{
					// With a RelativeSource the object is known only once the expression has
					// resolved, so DataItem may still be null early on.
					var bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
					if (bindingExpression != null && bindingExpression.DataItem != null)
					{
						propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, binding.Path.Path);
					}
				}
				else if (binding.ElementName != null)
				{
					var element = FindName(binding.ElementName);
					if (element != null)
					{
						propertyInfo = GetPropertyFromBindingPath(element, binding.Path.Path);
					}
					else
					{
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '" + binding.ElementName + "'!");
					}
				}
				else
				{
					if (DataContext != null)
					{
						propertyInfo = GetPropertyFromBindingPath(DataContext, binding.Path.Path);
					}
				}

				if (propertyInfo != null)
				{
					ManagePhysicalUnit(propertyInfo);
					_tempValueBinding = binding;
				}
			}
		}

		/// <summary>
		/// Gets a property from its binding path.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="path">The path.</param>
		/// <returns>The property.</returns>
		private PropertyInfo GetPropertyFromBindingPath(object context, string path)
		{
			PropertyInfo propertyInfo = null;

			var objectReference = context;

			// Walks a dotted path. For "Motor.Speed" it reads Motor from the context, then returns
			// the property info of Speed on that value.
			var properties = path.Split('.');
			foreach (var property in properties)
			{
				if (objectReference != null)
				{
					propertyInfo = objectReference.GetType().GetProperty(property);
					if (propertyInfo == null)
					{
						// Returns null when a segment is not a public property name, such as an
						// indexer segment.
						break;
					}
					// The value of the last segment is also read, but only its property info is
					// returned.
					objectReference = propertyInfo.GetValue(objectReference, null);
				}
				else
				{
					// Reached when an intermediate value is null.
					ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - The following binding path '" + path + "' cannot be resolved in DataContext '" + context.GetType().Name + "'!");
					return null;
				}
			}

			return propertyInfo;
		}

		/// <summary>
		/// Manages the current physical unit.
		/// </summary>
		private void ManagePhysicalUnit()
		{
			// Same lookup as ManageValueBinding but without the cache check, so a new
			// CustomPhysicalUnitDimension is applied even to a binding already handled.
			var binding = BindingOperations.GetBinding(this, ValueProperty);
			if (binding != null)
			{
				PropertyInfo propertyInfo = null;

				if (binding.Source != null)
				{
					propertyInfo = GetPropertyFromBindingPath(binding.Source, binding.Path.Path);
				}
				else if (binding.RelativeSource != null)
				{
					var bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
					if (bindingExpression != null && bindingExpression.DataItem != null)
					{
						propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, binding.Path.Path);
					}
				}
				else if (binding.ElementName != null)
				{
					var element = FindName(binding.ElementName);
					if (element != null)
					{
						propertyInfo = GetPropertyFromBindingPath(element, binding.Path.Path);
					}
					else
					{
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '" + binding.ElementName + "'!");
					}
				}
				else
				{
					if (DataContext != null)
					{
						propertyInfo = GetPropertyFromBindingPath(DataContext, binding.Path.Path);
					}
				}

				if (propertyInfo != null)
				{
					ManagePhysicalUnit(propertyInfo);
				}
			}
		}

		/// <summary>
		/// Manages the physical unit.
		/// </summary>
		/// <param name="propertyInfo">The property info.</param>
		private void ManagePhysicalUnit(PropertyInfo propertyInfo)
		{
			// Initialize the physical dimension.
			_physicalUnitDimension = CustomPhysicalUnitDimension ?? propertyInfo.GetAttributePhysicalUnitDimension();
			// CustomPhysicalUnitDimension takes priority over the attribute, and the method throws
			// when neither supplies a dimension.
			if (_physicalUnitDimension == null)
			{
				throw new NotSupportedException(@"A physical unit dimension has to be set, either as a metadata on the source property of the PhysicalUnitEditor Value binding, 
                    or by setting the CustomPhysicalUnitDimension property of the PhysicalUnitEditor");
			}

			if (_physicalUnitDimension != null)
			{
				// Initialize the physical system.
				PhysicalUnitSystem currentSystem;
				// A PhysicalSystem value on the control pins it to that system. No event is
				// subscribed in that case, so a change of the selected system does not affect it.
				var systemString = this.GetValue(PhysicalUnitUtils.PhysicalSystem) as string;
				if (!String.IsNullOrEmpty(systemString))
				{
					// Force setting at initialization time
					currentSystem = PhysicalUnitSystems.Find(systemString);
					if (currentSystem == null)
					{
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - The following physical system '" + systemString + "' does not exist.");
						// An unknown system name leaves the unit and the title unchanged.
						return;
					}
				}
				else
				{
					// Without a pinned system, the editor follows the selected system and keeps
					// following its changes.
					currentSystem = PhysicalUnitSystems.Selected;
					// Add the event for further option that the selected physical system changes.
					PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
					PhysicalUnitSystems.SelectedChanged.Event += PhysicalUnitSystems_SelectedChanged;
				}

				// Update xaml elements.
				PhysicalUnit unit = _physicalUnitDimension.Unit[currentSystem];
				// The title defaults to the property name, for example "Speed" for a binding to
				// Motor.Speed.
				if (string.IsNullOrEmpty(Title))
				{
					Title = propertyInfo.Name;
				}

				if (unit != null)
				{
					UpdatePhysicalSystem(unit);
				}
				else
				{
					ConceptUtilsUtils.WriteDiagnostic(string.Format("PhysicalUnitEditor - Physical dimension does not exist in the system '{0}'.", currentSystem));
				}
			}
			else
			{
				Converter.Unit = null;
				ValidationRule.Unit = null;
			}
		}

		/// <summary>
		/// Handles the physical system changed event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
		private void PhysicalUnitSystems_SelectedChanged(object sender, EventArgs e)
		{
			// If the new system has no unit for this dimension, the previous unit stays in place.
			var unit = _physicalUnitDimension.Unit[PhysicalUnitSystems.Selected];
			if (unit != null)
			{
				UpdatePhysicalSystem(unit);
			}
			else
			{
				ConceptUtilsUtils.WriteDiagnostic(string.Format("PhysicalUnitEditor - Physical dimension does not exist in the system '{0}'.", PhysicalUnitSystems.Selected));
			}
		}

		/// <summary>
		/// Updates the physical unit base on a given physical unit.
		/// </summary>
		/// <param name="unit">The unit.</param>
		private void UpdatePhysicalSystem(PhysicalUnit unit)
		{
			// The converter and the rule get the new unit before the targets refresh, so the new
			// formatting uses it.
			this.Unit = unit.Symbol;
			Converter.Unit = unit;
			ValidationRule.Unit = unit;

			// Target nullable values update
			var bindingInput = InputTextBox?.GetBindingExpression(TextBox.TextProperty);
			// UpdateTarget formats the text again for the new unit without writing to Value.
			bindingInput?.UpdateTarget();

			// Target nullable values update
			var bindingValue = _valueTextBlock?.GetBindingExpression(TextBlock.TextProperty);
			bindingValue?.UpdateTarget();			
		}

		#endregion

		#region Private properties

		/// <summary>
		/// Gets the validation rule.
		/// </summary>
		/// <value>
		/// The validation rule.
		/// </value>
		private PhysicalUnitNullableValidationRule ValidationRule
		{
			// Created once per editor, so every unit update reaches the same instance.
			get { return _validationRule ?? (_validationRule = new PhysicalUnitNullableValidationRule()); }
		}

		/// <summary>
		/// Gets the converter.
		/// </summary>
		/// <value>
		/// The converter.
		/// </value>
		private DoubleToPhysicalUnitNullableStringConverter Converter
		{
			// StringFormat is captured at creation, and OnStringFormatPropertyChanged keeps it in
			// sync afterwards.
			get { return _converter ?? (_converter = new DoubleToPhysicalUnitNullableStringConverter { StringFormat = StringFormat }); }
		}

		#endregion

		#region Package protected methods

		/// <summary>
		/// Occurs when <see cref="StringFormat"/> dependency property value changes.
		/// </summary>
		protected override void OnStringFormatPropertyChanged()
		{
			base.OnStringFormatPropertyChanged();
			Converter.StringFormat = StringFormat;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Dependency Property ValueProperty Callback.
		/// </summary>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			ManageValueBinding();
		}

		/// <summary>
		/// Coerces <see cref="GenericValueEditor{T}.Value"/> dependency property.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private object CoerceValue(object value)
		{
			// Coercion resolves the binding as a side effect and always returns the value
			// unchanged.
			ManageValueBinding();
			return value;
		}

		#endregion
	}
}
