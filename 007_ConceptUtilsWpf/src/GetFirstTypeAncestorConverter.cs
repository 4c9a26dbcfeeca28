using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Returns which of two ancestor Types is found first above a DependencyObject.
	/// </summary>
	[ValueConversion(typeof(DependencyObject), typeof(object))]
	public class GetFirstTypeAncestorConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		/// <summary>
		/// The Type of the first possible ancestor.
		/// </summary>
		public Type AncestorType1 { get; set; }

		/// <summary>
		/// The Type of the second possible ancestor.
		/// </summary>
		public Type AncestorType2 { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts the first type of ancestor found by the VisualTreeHelpers.FindXAncestorOfType() method in this dependency object
		/// in the VisualTree in relation with the given Types for the first and the second possible ancestors.
		/// </summary>
		/// <param name="value">Value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			DependencyObject depObj = value as DependencyObject;
			DependencyObject depObjAnc1, depObjAnc2;

			// Both searches always run. The returned indexes are only compared when both ancestors
			// are found.
			int index1 = VisualTreeHelpers.FindVisualThenLogicalAncestorOfType(depObj, AncestorType1, out depObjAnc1);
			int index2 = VisualTreeHelpers.FindVisualThenLogicalAncestorOfType(depObj, AncestorType2, out depObjAnc2);

			// If neither ancestor is found, AncestorType2 is returned.
			if (depObjAnc1 == null)
				return AncestorType2;
			if (depObjAnc2 == null)
				return AncestorType1;

			// The lower index wins and a tie goes to AncestorType1. The result is the Type object,
			// not the ancestor found.
			if (index1 > index2)
				return AncestorType2;

			return AncestorType1;
		}
		#endregion
	}
}
