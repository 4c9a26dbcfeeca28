using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	#region PhysicalUnitEditor

	/// <summary>Specialized editor to manage edition of value with physical unit knowledge</summary>
	[TemplatePart(Name = PartTextBlockValueName, Type = typeof(TextBlock))]
	public class PhysicalUnitEditor : GenericNumberEditor<double>
	{
		#region Attributes

		const double DefaultDragIncrement = 0.1d;

		const String PartTextBlockValueName = "PART_TextBlockValue";

		#endregion

		#region Dependency Properties

		/// <summary>Gets or sets whether to show title</summary>
		public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(Boolean), typeof(PhysicalUnitEditor),
		new UIPropertyMetadata(true));

		/// <summary>Gets or sets whether to show unit</summary>
		public static readonly DependencyProperty ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(Boolean), typeof(PhysicalUnitEditor),
		new UIPropertyMetadata(true));

		/// <summary>Gets or sets the string format specifier</summary>
		public static readonly DependencyProperty StringFormatSpecifierProperty = DependencyProperty.Register("StringFormatSpecifier",
			typeof(StringFormatSpecifier), typeof(PhysicalUnitEditor),
			new UIPropertyMetadata(StringFormatSpecifier.General,
			delegate(DependencyObject sender, DependencyPropertyChangedEventArgs _)
			{ ((PhysicalUnitEditor)sender).OnStringFormatSpecifierPropertyChanged(); }));

		/// <summary>Gets or sets the custom physical unit dimension</summary>
		public static readonly DependencyProperty CustomPhysicalUnitDimensionProperty = DependencyProperty.Register("CustomPhysicalUnitDimension", typeof(PhysicalUnitDimension),
		typeof(PhysicalUnitEditor), new PropertyMetadata(null, (s, e) => { (s as PhysicalUnitEditor).ManagePhysicalUnit(); }));

		/// <summary>The key needed set a read-only property.</summary>
		static readonly DependencyPropertyKey UnitPropertyKey = DependencyProperty.RegisterReadOnly("Unit", typeof(String), typeof(PhysicalUnitEditor), new PropertyMetadata(null));

		/// <summary>Gets the unit of this physical unit editor</summary>
		public static readonly DependencyProperty UnitProperty = UnitPropertyKey.DependencyProperty;

		#endregion

		#region Properties

		/// <summary>Gets or sets whether to show title</summary>
		public Boolean ShowTitle
		{
			get { return (Boolean)GetValue(ShowTitleProperty); }
			set { SetValue(ShowTitleProperty, value); }
		}

		/// <summary>Gets or sets whether to show unit</summary>
		public Boolean ShowUnit
		{
			get { return (Boolean)GetValue(ShowUnitProperty); }
			set { SetValue(ShowUnitProperty, value); }
		}

		/// <summary>Gets or sets the string format specifier</summary>
		public StringFormatSpecifier StringFormatSpecifier
		{
			get { return (StringFormatSpecifier)GetValue(StringFormatSpecifierProperty); }
			set { SetValue(StringFormatSpecifierProperty, value); }
		}

		/// <summary>Gets or sets the custom physical unit dimension</summary>
		public PhysicalUnitDimension CustomPhysicalUnitDimension
		{
			get { return (PhysicalUnitDimension)GetValue(CustomPhysicalUnitDimensionProperty); }
			set { SetValue(CustomPhysicalUnitDimensionProperty, value); }
		}

		/// <summary>Gets the unit of this physical unit editor</summary>
		public String Unit
		{
			get { return (String)GetValue(UnitProperty); }
			private set { SetValue(UnitPropertyKey, value); }
		}

		/// <summary>Gets the base validation rule</summary>
		public override ValidationRule BaseValidationRule { get { return ValidationRule; } }

		#endregion

		#region Constructeur

		/// <summary>Initialise the <see cref="PhysicalUnitEditor"/> class.</summary>
		static PhysicalUnitEditor()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new FrameworkPropertyMetadata(typeof(PhysicalUnitEditor)));
			// Dragging changes the value by 0.1 by default, in the bound property's own scale.
			DragIncrementProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new UIPropertyMetadata(DefaultDragIncrement));
			// Both the change and the coerce callback re-resolve the unit from the Value binding.
			// _tempValueBinding makes repeated calls for the same binding skip the reflection
			// work.
			ValueProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new FrameworkPropertyMetadata((s, e) => (s as PhysicalUnitEditor)?.OnValuePropertyChanged(e),
				(s, v) => (s as PhysicalUnitEditor)?.CoerceValue(v)));
		}

		/// <summary>Initialise a new instance of the <see cref="PhysicalUnitEditor"/> class.</summary>
		public PhysicalUnitEditor()
		{
			Loaded += (s, e) =>
			{
				if (_followsSelectedSystem)
				{
					PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
					PhysicalUnitSystems.SelectedChanged.Event += PhysicalUnitSystems_SelectedChanged;
					PhysicalUnitSystems_SelectedChanged(this, EventArgs.Empty);
				}
			};
			Unloaded += (s, e) => PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
		}

		#endregion

		#region Methods

		/// <summary>When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_valueTextBlock = GetTemplateChild(PartTextBlockValueName) as TextBlock;

			if (InputTextBox != null)
			{
				// Replace the basic binding by a new one with the converter
				Binding binding = BindingOperations.GetBinding(InputTextBox, TextBox.TextProperty);
				if (binding != null)
				{
					// A Binding cannot be modified once it is in use, so a copy carrying the
					// converter replaces it. Only Path, RelativeSource, UpdateSourceTrigger and
					// the validation rules carry over; other settings on the template binding are
					// dropped.
					Binding newBinding = new Binding() { Path = binding.Path, RelativeSource = binding.RelativeSource, UpdateSourceTrigger = binding.UpdateSourceTrigger, Converter = Converter };
					foreach (ValidationRule rule in binding.ValidationRules)
						newBinding.ValidationRules.Add(rule);
					InputTextBox.SetBinding(TextBox.TextProperty, newBinding);
				}
			}

			if (_valueTextBlock != null)
			{
				Binding binding = BindingOperations.GetBinding(_valueTextBlock, TextBlock.TextProperty);
				if (binding != null)
				{
					// This copy is for display only, so the validation rules are not carried over.
					Binding newBinding = new Binding() { Path = binding.Path, RelativeSource = binding.RelativeSource, UpdateSourceTrigger = binding.UpdateSourceTrigger, Converter = Converter };
					_valueTextBlock.SetBinding(TextBlock.TextProperty, newBinding);
				}
			}

			// Manage the physical unit
			ManageValueBinding();
		}

		/// <summary>
		/// Finds the property behind the Value binding so that its physical dimension can be read.
		/// A binding is cached only once a property was found, so an unresolved binding is tried
		/// again on the next value change.
		/// </summary>
		void ManageValueBinding()
		{
			Binding valueBinding = BindingOperations.GetBinding(this, ValueProperty);
			if (valueBinding != null && valueBinding != _tempValueBinding)
			{
				PropertyInfo propertyInfo = null;

				// The source is looked for in WPF's own order: Source, RelativeSource,
				// ElementName, then DataContext. For RelativeSource the DataItem exists only once
				// the expression is attached, so early calls can find nothing.
				if (valueBinding.Source != null)
				{
					propertyInfo = GetPropertyFromBindingPath(valueBinding.Source, valueBinding.Path.Path);
				}
				else if (valueBinding.RelativeSource != null)
				{
					BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
					if (bindingExpression?.DataItem != null)
						propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, valueBinding.Path.Path);
				}
				else if (valueBinding.ElementName != null)
				{
					Object element = FindName(valueBinding.ElementName);
					if (element != null)
						propertyInfo = GetPropertyFromBindingPath(element, valueBinding.Path.Path);
					else
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '" + valueBinding.ElementName + "'!");
				}
				else if (this.DataContext != null)
				{
					// The default comportment for binding on WPF is to use the "DataContext" as source
					propertyInfo = GetPropertyFromBindingPath(this.DataContext, valueBinding.Path.Path);
				}

				if (propertyInfo != null)
				{
					ManagePhysicalUnit(propertyInfo);

					// Save the value binding for optimization (if multiple ManageValueBinding is called)
					_tempValueBinding = valueBinding;
				}
			}
		}

		/// <summary>
		/// Walks a dotted path by reflection and returns the PropertyInfo of the last segment. For
		/// example, "Settings.Length" gives the Length property of the object returned by Settings.
		/// Only plain public property names resolve; an indexer segment such as "[0]" or an unknown
		/// name yields null.
		/// </summary>
		PropertyInfo GetPropertyFromBindingPath(Object context, String path)
		{
			PropertyInfo propertyInfo = null;
			Object obj = context;
			foreach (String i_path in path.Split('.'))
			{
				if (obj != null)
				{
					propertyInfo = obj.GetType().GetProperty(i_path);
					if (propertyInfo != null)
						obj = propertyInfo.GetValue(obj, null);
					else
						break;
				}
				else
				{
					// An intermediate value was null while segments remained, so the declaring
					// type of the next segment is unknown.
					ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - The following binding path '" + path + "' cannot be resolved in DataContext '"
						+ context.GetType().Name + "'!");
					return null;
				}
			}

			return propertyInfo;
		}

		/// <summary>
		/// Resolves the binding like ManageValueBinding but ignores the cache. It runs when
		/// CustomPhysicalUnitDimension changes, so the new dimension applies even though the
		/// binding is the same.
		/// </summary>
		void ManagePhysicalUnit()
		{
			Binding valueBinding = BindingOperations.GetBinding(this, ValueProperty);
			if (valueBinding != null)
			{
				PropertyInfo propertyInfo = null;

				if (valueBinding.Source != null)
				{
					propertyInfo = GetPropertyFromBindingPath(valueBinding.Source, valueBinding.Path.Path);
				}
				else if (valueBinding.RelativeSource != null)
				{
					BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
					if (bindingExpression?.DataItem != null)
						propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, valueBinding.Path.Path);
				}
				else if (valueBinding.ElementName != null)
				{
					Object element = FindName(valueBinding.ElementName);
					if (element != null)
						propertyInfo = GetPropertyFromBindingPath(element, valueBinding.Path.Path);
					else
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '" + valueBinding.ElementName + "'!");
				}
				else if (this.DataContext != null)
				{
					// The default comportment for binding on WPF is to use the "DataContext" as source
					propertyInfo = GetPropertyFromBindingPath(this.DataContext, valueBinding.Path.Path);
				}

				if (propertyInfo != null)
					ManagePhysicalUnit(propertyInfo);
			}
		}

		void ManagePhysicalUnit(PropertyInfo propertyInfo)
		{
			// An explicit CustomPhysicalUnitDimension wins over the attribute on the bound
			// property.
			_physicalUnitDimension = CustomPhysicalUnitDimension ?? ConceptUtilsUtils.GetAttributePhysicalUnitDimension(propertyInfo);

			if (_physicalUnitDimension != null)
			{
				// Get which physical unit system to use
				PhysicalUnitSystem selectedPhysicalUnitSystem;
				// The PhysicalSystem attached value pins one measurement system. Without it the
				// editor follows the globally selected system and listens for changes to it.
				String physicalSystem = GetValue(PhysicalUnitUtils.PhysicalSystem) as String;
				if (!String.IsNullOrEmpty(physicalSystem))
				{
					selectedPhysicalUnitSystem = PhysicalUnitSystems.Find(physicalSystem);
					if (selectedPhysicalUnitSystem == null)
					{
						ConceptUtilsUtils.WriteDiagnostic("PhysicalUnitEditor - The following physical system '" + physicalSystem + "' does not exist.");
						// An unknown system name leaves the previous unit, converter and rule
						// untouched.
						return;
					}
					_followsSelectedSystem = false;
					PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
				}
				else
				{
					selectedPhysicalUnitSystem = PhysicalUnitSystems.Selected;
					_followsSelectedSystem = true;
					PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
					PhysicalUnitSystems.SelectedChanged.Event += PhysicalUnitSystems_SelectedChanged;
				}

				PhysicalUnit unit = _physicalUnitDimension.Unit[selectedPhysicalUnitSystem];

				if (String.IsNullOrEmpty(Title))
				{
					// SetCurrentValue keeps any binding or style on Title. The property name is
					// used only when no title was given.
					SetCurrentValue(TitleProperty, propertyInfo.Name);
				}

				if (unit != null)
					UpdatePhysicalSystem(unit);
				else
					ConceptUtilsUtils.WriteDiagnostic(String.Format("PhysicalUnitEditor - Physical dimension does not exist in the system '{0}'.", selectedPhysicalUnitSystem));
			}
			else
			{
				_followsSelectedSystem = false;
				PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
				// Without a dimension, the converter and rule fall back to plain invariant-culture
				// numbers.
				Converter.Unit = null;
				ValidationRule.Unit = null;
			}
		}

		private void PhysicalUnitSystems_SelectedChanged(object sender, EventArgs e)
		{
			// Uses the dimension stored by the last ManagePhysicalUnit call.
			PhysicalUnit unit = _physicalUnitDimension.Unit[PhysicalUnitSystems.Selected];
			if (unit != null)
				UpdatePhysicalSystem(unit);
			else
				ConceptUtilsUtils.WriteDiagnostic(String.Format("PhysicalUnitEditor - Physical dimension does not exist in the system '{0}'.", PhysicalUnitSystems.Selected));
		}

		/// <summary>
		/// The converter and rule are changed in place rather than rebound. The bound number itself
		/// has not changed, so nothing would refresh the text; UpdateTarget forces it to be shown
		/// again in the new unit.
		/// </summary>
		void UpdatePhysicalSystem(PhysicalUnit unit)
		{
			Unit = unit.Symbol;

			Converter.Unit = unit;
			ValidationRule.Unit = unit;

			BindingExpression bindingInput = InputTextBox?.GetBindingExpression(TextBox.TextProperty);
			bindingInput?.UpdateTarget();

			BindingExpression bindingValue = _valueTextBlock?.GetBindingExpression(TextBlock.TextProperty);
			bindingValue?.UpdateTarget();
		}

		#region Validation and Converter with physical unit

		PhysicalUnitValidationRule ValidationRule
		{
			get
			{
				// Created once and kept, so setting Unit here reaches every binding holding this
				// instance.
				if (_validationRule == null)
					_validationRule = new PhysicalUnitValidationRule();

				return _validationRule;
			}
		}

		DoubleToPhysicalUnitStringConverter Converter
		{
			get
			{
				// Starts with the current formats; later changes are pushed by the
				// property-changed overrides below.
				if (_converter == null)
					_converter = new DoubleToPhysicalUnitStringConverter()
					{
						StringFormatSpecifier = this.StringFormatSpecifier,
						StringFormat = StringFormat
					};

				return _converter;
			}
		}

		#region property changed

		/// <summary>Called when the string format has changed.</summary>
		protected override void OnStringFormatPropertyChanged()
		{
			base.OnStringFormatPropertyChanged();

			Converter.StringFormat = StringFormat;
		}

		/// <summary>Called when the string format specifier has changed.</summary>
		protected virtual void OnStringFormatSpecifierPropertyChanged()
		{
			base.OnStringFormatPropertyChanged();

			Converter.StringFormatSpecifier = this.StringFormatSpecifier;
		}

		#endregion

		void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			ManageValueBinding();
		}

		Object CoerceValue(Object value)
		{
			ManageValueBinding();
			// The value is returned unchanged; this coercion serves only as a hook to resolve the
			// unit.
			return value;
		}

		#endregion

		#endregion

		#region Fields

		PhysicalUnitValidationRule _validationRule = null;
		DoubleToPhysicalUnitStringConverter _converter = null;

		PhysicalUnitDimension _physicalUnitDimension = null;

		Binding _tempValueBinding = null;

		bool _followsSelectedSystem = false;

		TextBlock _valueTextBlock = null;

		#endregion
	}

	#endregion

	#region PhysicalUnitDisplayer

	/// <summary>Control that displays the value and the physical unit associated to it</summary>
	public class PhysicalUnitDisplayer : PhysicalUnitEditor
	{
		static PhysicalUnitDisplayer()
		{
			// Set the control to readonly
			ReadOnlyControl.IsReadOnlyProperty.OverrideMetadata(typeof(PhysicalUnitDisplayer), new UIPropertyMetadata(true));
		}
	}

	#endregion

	#region PhysicalUnitValidationRule

	/// <summary>Uses the physical unit to valid the given value</summary>
	public class PhysicalUnitValidationRule : ValidationRule
	{
		#region Properties

		/// <summary>Gets or sets the physical unit</summary>
		public PhysicalUnit Unit { get; set; }

		#endregion

		#region Methods

		/// <summary>When overridden in a derived class, performs validation checks on a value.</summary>
		/// <param name="value">The value from the binding target to check.</param>
		/// <param name="cultureInfo">The culture to use in this rule.</param>
		/// <returns>A <see cref="T:System.Windows.Controls.ValidationResult"/> object.</returns>
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			// With no unit the culture argument is ignored. NumberStyles.Any with the invariant
			// culture treats "," as a thousands separator, so "1,5" parses as 15.
			if (Unit == null)
			{
				Double number;
				if (!Double.TryParse((String)value, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
					return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueNotValid", "Value is not a valid double number!"));

				return new ValidationResult(true, null);
			}

			Double doubleValue;
			// The unit decides both parsing and the accepted text; the parsed number is discarded
			// here.
			if (Unit.ValueFromString((String)value, out doubleValue))
				return new ValidationResult(true, null);

			return new ValidationResult(false, Intl.Format("Concept.Utils.Wpf.PhysicalUnitEditor.ValueConvertionNotValid", "Value is not valid for the physical unit [{0}]", Unit.Symbol));
		}

		#endregion
	}

	#endregion

	#region DoubleToPhysicalUnitStringConverter

	/// <summary>Converts a double value to a string expressed in a physical unit and back</summary>
	[ValueConversion(typeof(Double), typeof(String))]
	public class DoubleToPhysicalUnitStringConverter : BaseConverterMarkupExtension
	{
		#region Properties

		/// <summary>Gets or sets the physical unit</summary>
		public PhysicalUnit Unit { get; set; }

		/// <summary>Gets or sets the string format specifier</summary>
		public StringFormatSpecifier StringFormatSpecifier { get; set; }

		/// <summary>
		/// Gets or sets the string format which will be used for the text when it displayed
		/// </summary>
		public String StringFormat { get; set; }

		#endregion

		/// <summary>The text last typed in the input, which Convert keeps (one editor's converter)</summary>
		String _typedText;

		#region Methods

		/// <summary>Converts a value.</summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		public override Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);

			// With no unit the number goes out through ToString and comes back through invariant
			// parsing.
			if (Unit == null)
				return ((Double)value).ToString(CultureInfo.InvariantCulture);

			// The text typed last is shown again while it still reads as this value, so the
			// value read back after each key does not reformat it ("1." or "2.50"), as
			// NumberToStringKeeperConverter does for the number editors.
			Double typedValue;
			if (_typedText != null && Unit.ValueFromString(_typedText, out typedValue) && typedValue == (Double)value)
				return _typedText;

			// A non-blank StringFormat takes precedence over StringFormatSpecifier.
			if (String.IsNullOrWhiteSpace(StringFormat))
				return Unit.ValueToString((Double)value, StringFormatSpecifier);
			else
				return Unit.ValueToString((Double)value, StringFormat);
		}

		/// <summary>Converts a value.</summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// A converted value. If the method returns null, the valid null value is used.
		/// </returns>
		public override Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
		{
			CheckConvertBackValueAndTargetType(value, targetType);
			_typedText = value as String;

			if (Unit == null)
				return Double.Parse((String)value, CultureInfo.InvariantCulture);

			return Unit.ValueFromString((String)value);
		}

		#endregion
	}

	#endregion
}
