using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Converter of multiple values in which an IMultiValueConverter can be used in XAML.
	/// This class has a reference code for setting the rules and attributes 
	/// to be set to work properly with MVVM or "simple" C# coded WPFapplications.
	/// </summary>
	public abstract class BaseMultiConverterMarkupExtension : MarkupExtension, IMultiValueConverter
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
		/// Only the target type is checked. A ValueConversion attribute names one SourceType, while
		/// a multi-binding supplies several values of different types.
		/// </summary>
		public void CheckTargetType(Type targetType)
		{
			Type used = this.GetType();
			// Attributes inherited from base classes count. Without any attribute, every target
			// type is accepted.
			object[] myAttribute = used.GetCustomAttributes(typeof(ValueConversionAttribute), true);
			if (myAttribute.Length != 0)
			{
				var convertValueType = (ValueConversionAttribute)myAttribute[0];
				if (!ConceptUtilsUtils.IsA(targetType, convertValueType.TargetType))
				{
					throw new NotSupportedException("The converter \"" + this.GetType().ToString() + "\" only works with a target of type : " + targetType.ToString());
					// ERROR
				}
			}
		}

		/// <summary>
		/// Convert a value from a DependencyProperty linked into a GUI, to another type allowed by the GUI.
		/// </summary>
		/// <param name="values">The values to convert.</param>
		/// <param name="targetType">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws by default, so derived multi-converters must override what their bindings
			// use.
			throw new NotImplementedException("The converter \"" + this.GetType().ToString() + "\" doesn't implement the \"Convert()\" method!");
		}

		/// <summary>
		/// Convert a value from the GUI into a DependencyProperty of the GUI.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetTypes">The type of the value to get from the converter.</param>
		/// <param name="parameter">The parameters built in the converter using the ConverterParameter property of the Binding of the DependencyObject.</param>
		/// <param name="culture">The Culture where the conversion must be done.</param>
		/// <returns></returns>
		public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Called for two-way multi-bindings. It must return one value per target type, in
			// binding order.
			throw new NotImplementedException("The converter \"" + this.GetType().ToString() + "\" doesn't implement the \"ConvertBack()\" method!");
		}

		#endregion
	}
}
