using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converter of values in which an IValueConverter can be used in XAML.
	/// This class has a reference code for setting the rules and attributes 
	/// to be set to work properly with MVVM or "simple" C# coded WPFapplications.
	/// </summary>
	public abstract class BaseConverterMarkupExtension : MarkupExtension, IValueConverter
	{
		#region Attributes

		#endregion

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Return the extension that must return a value in a XAML code. So return the "this".
		/// </summary>
		/// <param name="serviceProvider">The service that offers the value.</param>
		/// <returns>An object that is set as the value of the target property for this markup extension.</returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			//XAML : {inv:BoolToGridLengthMiddleConverter}, {inv:BoolToGridLengthMiddleConverter something}

			return this;
		}

		/// <summary>
		/// Check if the value and the TargetType of a Convertor are conform to the ValueConversion Attribute
		/// of the Convertor.
		/// </summary>
		/// <param name="value">The Value object to check.</param>
		/// <param name="targetType">The TargetType System.Type to check.</param>
		public void CheckConvertValueAndTargetType(object value, Type targetType)
		{
			// Reads the ValueConversion attribute declared on the concrete converter (inherited
			// ones count too). A converter without the attribute skips both checks and accepts any
			// value and target.
			Type used = this.GetType();
			object[] myAttribute = used.GetCustomAttributes(typeof(ValueConversionAttribute), true);
			if (myAttribute.Length != 0)
			{
				// Only the first returned attribute is used, so a converter should declare just
				// one.
				var convertValueType = (ValueConversionAttribute)myAttribute[0];
				Type sourceTypeAllowed = convertValueType.SourceType;
				// A null value always passes, so each converter's Convert must handle null itself;
				// several unbox right after this call and need a non-null source.
				if (value != null && !ConceptUtilsUtils.IsA(value.GetType(), sourceTypeAllowed))
				{
					throw new NotSupportedException("The converter \"" + this.GetType().ToString() + "\" only works with a value of type : " + sourceTypeAllowed.ToString() + " in its Convert() Method.");
					// ERROR
				}
				// The binding's target type is checked against the attribute's TargetType. Most
				// converters here declare typeof(object).
				if (!ConceptUtilsUtils.IsA(targetType, convertValueType.TargetType))
				{
					throw new NotSupportedException("The converter \"" + this.GetType().ToString() + "\" only works with a target of type : " + targetType.ToString() + " in its Convert() Method.");
					// ERROR
				}
			}
		}

		/// <summary>
		/// Check if the value and the TargetType of a Convertor are conform to the ValueConversion Attribute
		/// of the Convertor.
		/// </summary>
		/// <param name="value">The Value object to check.</param>
		/// <param name="targetType">The TargetType System.Type to check.</param>
		public void CheckConvertBackValueAndTargetType(object value, Type targetType)
		{
			// ConvertBack runs the check in reverse: the value is checked against TargetType and
			// the target against SourceType, because data flows from the target back to the
			// source.
			Type used = this.GetType();
			object[] myAttribute = used.GetCustomAttributes(typeof(ValueConversionAttribute), true);
			if (myAttribute.Length != 0)
			{
				var convertValueType = (ValueConversionAttribute)myAttribute[0];
				Type sourceTypeAllowed = convertValueType.SourceType;
				if (value != null && !ConceptUtilsUtils.IsA(value.GetType(), convertValueType.TargetType))
				{
					throw new NotSupportedException("The converter \"" + this.GetType().ToString() + "\" only works with a value of type : " + sourceTypeAllowed.ToString() + " in its ConvertBack() Method.");
					// ERROR
				}
				if (!ConceptUtilsUtils.IsA(targetType, sourceTypeAllowed))
				{
					throw new NotSupportedException("The converter \"" + this.GetType().ToString() + "\" only works with a target of type : " + targetType.ToString() + " in its ConvertBack() Method.");
					// ERROR
				}
			}
		}

		/// <summary>
		/// Convert a value from a DependencyProperty linked into a GUI, to another type allowed by the GUI.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws by default, so a converter that overrides only Convert fails loudly if a
			// two-way binding calls ConvertBack.
			throw new NotImplementedException("The converter \"" + this.GetType().ToString() + "\" doesn't implement the \"Convert()\" method!");
		}

		/// <summary>
		/// Convert a value from the GUI into a DependencyProperty of the GUI.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("The converter \"" + this.GetType().ToString() + "\" doesn't implement the \"ConvertBack()\" method!");
		}

		#endregion
	}
}
