using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a ConceptSkins into a bool to define if the skin is current. 
	/// WARNING : Used twice for ComboBoxSkins and Menu BtnChangeSkins because we can't use 
	/// element binding in XAML style setters.
	/// </summary>
	[ValueConversion(typeof(ConceptSkin), typeof(object))]
	public class SkinToIsCurrentConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		#endregion

		#region Constructors

		#endregion

		#region Methods

		/// <summary>
		/// Convert a ConceptSkins variable into a bool variable.
		/// </summary>
		/// <param name="value">Value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// Compares against the static ConceptStyle.SelectedSkin at conversion time. A later
			// change of selection shows only when the binding is re-evaluated.
			return ConceptStyle.SelectedSkin == (ConceptSkin)value;
		}
		#endregion
	}
}
