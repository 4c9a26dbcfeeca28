using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Returns ValueWhenEgal when the value is of the Type given as converter parameter, its inverse otherwise.
	/// </summary>
	[ValueConversion(typeof(object), typeof(object))]
	public class ObjectAndTypeToBoolConverter : BaseConverterMarkupExtension
	{
		#region Constructors

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		public ObjectAndTypeToBoolConverter()
		{
			// Defaults to true, so a match gives true unless ValueWhenEgal is set to false in
			// XAML.
			ValueWhenEgal = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The bool value returned when the value is of the given Type.
		/// </summary>
		public bool ValueWhenEgal { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts an object in a Boolean variable telling if it is of the Type given as parameter.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">The Type to check.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The type comes from ConverterParameter, typically written as {x:Type ...}. No
			// attribute check is made on the value.
			if (parameter is Type)
			{
				// A null value never matches and gives !ValueWhenEgal.
				if (value != null && ConceptUtilsUtils.IsA(value.GetType(), (Type)parameter))
					return ValueWhenEgal;
				return !ValueWhenEgal;
			}
			// A missing or non-Type parameter throws instead of returning a default.
			throw new NotSupportedException("The converter \"ObjectAndTypeToBoolConverter\" only works with a parameter of type : \"Type\".");
		}

		#endregion
	}
}
