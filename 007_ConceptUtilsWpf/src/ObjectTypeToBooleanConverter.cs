using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Returns true when the value is of the NeededType.
	/// </summary>
	[ValueConversion(typeof(object), typeof(object))]
	public class ObjectTypeToBooleanConverter : BaseConverterMarkupExtension
	{
		#region Properties

		/// <summary>
		/// The Type of objects allowed.
		/// </summary>
		public Type NeededType { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts an object in a Boolean variable telling if it is of the NeededType.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// A null value always gives false, whatever NeededType is.
			return value != null && ConceptUtilsUtils.IsA(value.GetType(), NeededType);
		}

		#endregion
	}
}
