using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a nullable value into a WPF visibility. Returns System.Windows.Visibility.Visible when the nullable value is valued; 
	/// "Collapsed by default" or a specified value when the nullable value is null.
	/// </summary>
	[ValueConversion(typeof(object), typeof(object))]
	public class NullableToVisibilityConverter : BaseVisibilityConverter
	{
		#region Attributes

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		public NullableToVisibilityConverter()
		{
			// Defaults to false: a valued object is Visible and null gets VisibilityWhenDisable.
			IsVisibleWhenNull = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set "true" to return a visibility visible for a null value, "false" to put a not visible visibility.
		/// </summary>
		public bool IsVisibleWhenNull { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts a nullable value in a WPF visibility variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// Equivalent to (value == null) != IsVisibleWhenNull giving VisibilityWhenDisable.
			// Example: with IsVisibleWhenNull true, the value "x" gives Collapsed and null gives
			// Visible.
			if ((value == null) && !IsVisibleWhenNull)
				return VisibilityWhenDisable; // "Not" visible when value is null
			else if ((value != null) && IsVisibleWhenNull)
				return VisibilityWhenDisable; // "Not" visible when value is valued
			else
				return Visibility.Visible;
		}

		#endregion
	}
}
