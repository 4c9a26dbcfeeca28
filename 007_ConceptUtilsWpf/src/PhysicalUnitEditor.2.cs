/*
 * Double editor that finds the physical unit for its Value. It reflects on the source property
 * behind the Value binding and reads a dimension attribute there, unless
 * CustomPhysicalUnitDimension is set. It then picks that dimension's unit in a named or the
 * selected unit system and pushes the unit into one shared converter and one shared validation
 * rule. OnApplyTemplate replaces the text bindings of the input box and PART_TextBlockValue with
 * copies that use this converter. Value changes and coercion run ManageValueBinding, which
 * resolves each binding once. Setting CustomPhysicalUnitDimension resolves again, and the
 * selected-system change event reapplies the unit when no custom system is given.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Declares that the template may supply a TextBlock named PART_TextBlockValue; OnApplyTemplate
    /// skips its binding when the part is absent.
    /// </summary>
    [
        TemplatePart(Name = PartTextBlockValueName, Type = typeof(TextBlock))
    ]
    public class PhysicalUnitEditor : GenericNumberEditor<double>
    {
        #region Constructor
        
        private const double DefaultDragIncrement = 0.1D;
        private const string PartTextBlockValueName = "PART_TextBlockValue";

        static PhysicalUnitEditor()
        {
            ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(PhysicalUnitEditor), new UIPropertyMetadata(true));
            ShowUnitProperty = DependencyProperty.Register("ShowUnit", typeof(bool), typeof(PhysicalUnitEditor), new UIPropertyMetadata(true));
            StringFormatSpecifierProperty = DependencyProperty.Register("StringFormatSpecifier", typeof(StringFormatSpecifier), typeof(PhysicalUnitEditor), new UIPropertyMetadata(StringFormatSpecifier.G));
            // Changing the custom dimension calls the parameterless ManagePhysicalUnit, which
            // applies the unit again even for a binding already resolved. Resetting it to null
            // falls back to the attribute on the source property.
            CustomPhysicalUnitDimensionProperty = DependencyProperty.Register("CustomPhysicalUnitDimension", typeof(PhysicalUnitDimension), typeof(PhysicalUnitEditor), new PropertyMetadata(null, (s, e) => (s as PhysicalUnitEditor).ManagePhysicalUnit()));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new FrameworkPropertyMetadata(typeof(PhysicalUnitEditor)));
            DragIncrementProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new UIPropertyMetadata(DefaultDragIncrement));
            // Both callbacks only call ManageValueBinding. Coercion returns the value unchanged,
            // but it runs on each set, including one that leaves the value the same, so the
            // binding check also runs then.
            ValueProperty.OverrideMetadata(typeof(PhysicalUnitEditor), new FrameworkPropertyMetadata((s, e) => (s as PhysicalUnitEditor).OnValuePropertyChanged(e), (s, v) => (s as PhysicalUnitEditor).CoerceValue(v)));
        }

        #endregion

        #region Public Dependency Properties

        public static readonly DependencyProperty ShowTitleProperty;
        public static readonly DependencyProperty ShowUnitProperty;
        public static readonly DependencyProperty StringFormatSpecifierProperty;
        public static readonly DependencyProperty CustomPhysicalUnitDimensionProperty;

        /// <summary>
        /// A dependency property which provide the possibility to override the physical unit dimension if necessary 
        /// </summary>
        public PhysicalUnitDimension CustomPhysicalUnitDimension
        {
            get { return (PhysicalUnitDimension)GetValue(CustomPhysicalUnitDimensionProperty); }
            set { SetValue(CustomPhysicalUnitDimensionProperty, value); }
        }

        public StringFormatSpecifier StringFormatSpecifier
        {
            get { return (StringFormatSpecifier)GetValue(StringFormatSpecifierProperty); }
            set { SetValue(StringFormatSpecifierProperty, value); }
        } 
        
        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public bool ShowUnit
        {
            get { return (bool)GetValue(ShowUnitProperty); }
            set { SetValue(ShowUnitProperty, value); }
        }

        #endregion

        #region Public readonly properties

        /// <summary>
        /// Backs Unit, which holds the symbol of the current unit; UpdatePhysicalSystem is its only
        /// writer.
        /// </summary>
        private string _unit;
        public const string UnitPropertyName = "Unit";
        public string Unit
        {
            get { return _unit; }
            private set
            {
                // Notifies only on a real change: setting "m" twice raises one notification
                // through DoPropertyChanged.
                if (_unit != value)
                {
                    _unit = value;
                    DoPropertyChanged(UnitPropertyName);
                }
            }
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Unlike the double and integer editors, one rule instance is created lazily and returned
        /// on every read. UpdatePhysicalSystem sets its Unit, so every binding that holds this rule
        /// sees the current unit.
        /// </summary>
        private PhysicalUnitValidationRule _validationRule;
        public override ValidationRule BaseValidationRule => ValidationRule;
        private PhysicalUnitValidationRule ValidationRule => _validationRule ?? (_validationRule = new PhysicalUnitValidationRule());

        private DoubleToPhysicalUnitStringConverter _converter;
        /// <summary>
        /// Created once on first access. It takes StringFormatSpecifier and StringFormat as they
        /// are at that moment; nothing in this class updates them on the converter afterwards.
        /// </summary>
        private DoubleToPhysicalUnitStringConverter Converter => _converter ?? (_converter = new DoubleToPhysicalUnitStringConverter() { StringFormatSpecifier = StringFormatSpecifier, StringFormat = StringFormat });

        #endregion

        #region Private members

        private void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ManageValueBinding();
        }

        private object CoerceValue(object value)
        {
            ManageValueBinding();
            return value;
        }

        /// <summary>
        /// The last resolved dimension, which the selected-system handler reuses. _tempValueBinding
        /// remembers the binding that has already been resolved, so ManageValueBinding does not
        /// reflect over it again.
        /// </summary>
        private PhysicalUnitDimension _physicalUnitDimension;
        private Binding _tempValueBinding;
        private TextBlock _valueTextBlock;
        
        /// <summary>
        /// A binding already in use cannot be modified in WPF, so each template binding is copied
        /// with Path, RelativeSource and UpdateSourceTrigger, and the shared Converter is swapped
        /// in. Other settings of the template binding, such as Mode, Source or ElementName, are not
        /// carried over.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Runs first because InputTextBox, used below, comes from the base class.
            base.OnApplyTemplate();
            _valueTextBlock = GetTemplateChild(PartTextBlockValueName) as TextBlock;

            if (InputTextBox != null)
            {
                Binding originalBinding = BindingOperations.GetBinding(InputTextBox, TextBox.TextProperty);
                if (originalBinding != null)
                {
                    Binding binding = new Binding {
                        Path = originalBinding.Path,
                        RelativeSource = originalBinding.RelativeSource,
                        UpdateSourceTrigger = originalBinding.UpdateSourceTrigger,
                        Converter = Converter
                    };
                    // The original validation rules are copied so that input is still checked; the
                    // text block binding below only displays, so it gets none.
                    foreach (var validationRule in originalBinding.ValidationRules) binding.ValidationRules.Add(validationRule);
                    InputTextBox.SetBinding(TextBox.TextProperty, binding);
                }
            }

            if (_valueTextBlock != null)
            {
                Binding originalBinding = BindingOperations.GetBinding(_valueTextBlock, TextBlock.TextProperty);
                if (originalBinding != null)
                {
                    Binding binding = new Binding
                    {
                        Path = originalBinding.Path,
                        RelativeSource = originalBinding.RelativeSource,
                        UpdateSourceTrigger = originalBinding.UpdateSourceTrigger,
                        Converter = Converter
                    };
                    _valueTextBlock.SetBinding(TextBlock.TextProperty, binding);
                }
            }

            
        }
        /// <summary>
        /// Finds the PropertyInfo behind the Value binding by checking, in order, Source,
        /// RelativeSource, ElementName and then DataContext. For example, with Value="{Binding
        /// Length}" and no other settings, it looks up Length on the DataContext. It records the
        /// binding only when a property is found, so a failed attempt is retried on the next value
        /// change.
        /// </summary>
        private void ManageValueBinding()
        {
            Binding valueBinding = BindingOperations.GetBinding(this, ValueProperty);
            // This is a reference comparison: a binding that was already resolved is skipped, and
            // a replaced binding is resolved again.
            if (valueBinding != null && valueBinding != _tempValueBinding)
            {
                System.Reflection.PropertyInfo propertyInfo = null;
                if (valueBinding.Source != null)
                {
                    propertyInfo = GetPropertyFromBindingPath(valueBinding.Source, valueBinding.Path.Path);
                }
                else if (valueBinding.RelativeSource != null)
                {
                    // Before the binding has attached, DataItem can be null; then nothing is
                    // resolved and the next call tries again.
                    BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
                    if (bindingExpression?.DataItem != null) propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, valueBinding.Path.Path);
                }
                else if (valueBinding.ElementName != null)
                {
                    // FindName searches the name scope of this element.
                    object elt = FindName(valueBinding.ElementName);
                    if (elt != null) propertyInfo = GetPropertyFromBindingPath(elt, valueBinding.Path.Path);
                    else ConceptUtilsUtils.WriteDiagnostic(string.Format("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '{0}'!", valueBinding.ElementName));
                }
                else if (DataContext != null)
                {
                    propertyInfo = GetPropertyFromBindingPath(DataContext, valueBinding.Path.Path);
                }

                
                if (propertyInfo != null)
                {
                    ManagePhysicalUnit(propertyInfo);
                    _tempValueBinding = valueBinding;
                }
            }
        }

        /// <summary>
        /// Walks a dotted path one segment at a time, reading each property's value to reach the
        /// next segment's object, and returns the PropertyInfo of the last segment. For
        /// "Part.Length" it gets Part on the context, reads its value, then returns the Length
        /// property of that value's type. An unknown segment, or an indexer or attached-property
        /// segment that GetProperty cannot find, ends the loop with null.
        /// </summary>
        private System.Reflection.PropertyInfo GetPropertyFromBindingPath(object context, string path)
        {
            System.Reflection.PropertyInfo propertyInfo = null;
            object currentContext = context;

            string[] propertyPath = path.Split('.');
            foreach (var pathElement in propertyPath)
            {
                if (currentContext != null)
                {
                    propertyInfo = currentContext.GetType().GetProperty(pathElement);
                    if (propertyInfo != null) currentContext = propertyInfo.GetValue(currentContext, null);
                    else break;
                }
                else
                {
                    // Reached when an earlier segment's value is null while segments remain; the
                    // message logs the whole path and the type of the starting context.
                    ConceptUtilsUtils.WriteDiagnostic(string.Format("PhysicalUnitEditor - The following binding path '{0}' cannot be resolved in DataContext '{1}'!", path, context.GetType().Name));
                    return null;
                }
            }
            return propertyInfo;
        }

        /// <summary>
        /// Uses the same lookup order as ManageValueBinding, but without the once-per-binding check
        /// and without recording the binding, so a new CustomPhysicalUnitDimension always takes
        /// effect.
        /// </summary>
        private void ManagePhysicalUnit()
        {
            Binding valueBinding = BindingOperations.GetBinding(this, ValueProperty);

            if (valueBinding != null)
            {
                System.Reflection.PropertyInfo propertyInfo = null;
                if (valueBinding.Source != null)
                {
                    propertyInfo = GetPropertyFromBindingPath(valueBinding.Source, valueBinding.Path.Path);
                }
                else if (valueBinding.RelativeSource != null)
                {
                    BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
                    if (bindingExpression?.DataItem != null) propertyInfo = GetPropertyFromBindingPath(bindingExpression.DataItem, valueBinding.Path.Path);
                }
                else if (valueBinding.ElementName != null)
                {
                    object elt = FindName(valueBinding.ElementName);
                    if (elt != null) propertyInfo = GetPropertyFromBindingPath(elt, valueBinding.Path.Path);
                    else ConceptUtilsUtils.WriteDiagnostic(string.Format("PhysicalUnitEditor - Cannot resolve the binding because none element have the following name '{0}'!", valueBinding.ElementName));
                }
                else if (DataContext != null)
                {
                    propertyInfo = GetPropertyFromBindingPath(DataContext, valueBinding.Path.Path);
                }

                if (propertyInfo != null) ManagePhysicalUnit(propertyInfo);
            }
        }

        private void ManagePhysicalUnit(System.Reflection.PropertyInfo propertyInfo)
        {
            // A custom dimension wins over the attribute on the source property; with neither, the
            // next line throws NotSupportedException.
            _physicalUnitDimension = CustomPhysicalUnitDimension ?? ConceptUtilsUtils.GetAttributePhysicalUnitDimension(propertyInfo);
            if (_physicalUnitDimension == null) throw new System.NotSupportedException("A physical unit dimension has to be set, either as a metadata on the source property of the PhysicalUnitEditor Value binding, \r\n                    or by setting the CustomPhysicalUnitDimension property of the PhysicalUnitEditor");
            if (_physicalUnitDimension != null)
            {

                PhysicalUnitSystem physicalSystem;

                //in the case the user specify a specific physical system for this editor
                string customPhysicalSystem = GetValue(PhysicalUnitUtils.PhysicalSystem) as string;
                // A system name set on this element has priority. An unknown name is logged and
                // the method returns, leaving the current unit in place.
                if(!string.IsNullOrEmpty(customPhysicalSystem))
                {
                    physicalSystem = PhysicalUnitSystems.Find(customPhysicalSystem);
                    if(physicalSystem == null)
                    {
                        ConceptUtilsUtils.WriteDiagnostic($"{nameof(PhysicalUnitEditor)} - The following physical system '{customPhysicalSystem}' does not exist.");
                        return;
                    }
                }
                else //in the case the user does not specify a custom physical system, the default one is used
                {
                    // Removing the handler before adding it keeps one subscription, even though
                    // this method runs again for each new binding or dimension.
                    physicalSystem = PhysicalUnitSystems.Selected;

                    //Handle physical system changed only if there is no custom physical system
                    PhysicalUnitSystems.SelectedChanged.Event -= PhysicalUnitSystems_SelectedChanged;
                    PhysicalUnitSystems.SelectedChanged.Event += PhysicalUnitSystems_SelectedChanged;
                }

                // Gets this dimension's unit in the chosen system; a missing unit keeps the old
                // unit, as in the global handler below.
                PhysicalUnit physicalUnit = _physicalUnitDimension.Unit[physicalSystem];

                // Fills Title with the source property name only when no title is set yet.
                if (string.IsNullOrEmpty(Title)) Title = propertyInfo.Name;

                if (physicalUnit != null) UpdatePhysicalSystem(physicalUnit);
                else ConceptUtilsUtils.WriteDiagnostic($"{nameof(PhysicalUnitEditor)} - Physical dimension does not exist in the system '{physicalSystem}'.");
            }
            else
            {
                Converter.Unit = null;
                ValidationRule.Unit = null;
            }
        }

        /// <summary>
        /// Reuses the dimension resolved last, with the newly selected system.
        /// </summary>
        private void PhysicalUnitSystems_SelectedChanged(object sender, System.EventArgs e)
        {
            PhysicalUnit physicalUnit = _physicalUnitDimension.Unit[PhysicalUnitSystems.Selected];
            if (physicalUnit != null) UpdatePhysicalSystem(physicalUnit);
            else ConceptUtilsUtils.WriteDiagnostic($"{nameof(PhysicalUnitEditor)} - Physical dimension does not exist in the system '{PhysicalUnitSystems.Selected}'.");
        }

        /// <summary>
        /// Stores the unit in the shared converter and validation rule, then forces both text
        /// bindings to read from the source again. This redraws the text with the new unit even
        /// though Value did not change. Before the template is applied, both expressions are null;
        /// OnApplyTemplate later builds its bindings with the converter, which already holds the
        /// unit.
        /// </summary>
        private void UpdatePhysicalSystem(PhysicalUnit unit)
        {
            Unit = unit.Symbol;
            Converter.Unit = unit;
            ValidationRule.Unit = unit;
            BindingExpression be1 = InputTextBox?.GetBindingExpression(TextBox.TextProperty);
            if (be1 == null)
            {
            }
            else be1.UpdateTarget();

            BindingExpression be2 = _valueTextBlock?.GetBindingExpression(TextBlock.TextProperty);
            if (be2 == null)
            {
            }
            else be2.UpdateTarget();
        }
        
        #endregion
    }
}
