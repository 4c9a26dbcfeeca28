using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a console string into a WPF visibility. Returns System.Windows.Visibility.Visible when the string is not null or with at least one character; 
	/// "Collapsed by default" when the length of the string is equal to "0" or "Null".
	/// </summary>
	[ValueConversion(typeof(string), typeof(object))]
	public class StringEmptyToVisibilityConverter : BaseVisibilityConverter
	{
		#region Attributes

		#endregion

		#region Properties

		/// <summary>
		/// Invert the visibility renvoyed function of the string state.
		/// </summary>
		public bool Invert { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		public StringEmptyToVisibilityConverter()
		{ }

		#endregion

		#region Methods

		/// <summary>
		/// Converts a string variable in a WPF visibility variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// XOR with Invert. If false, null or "" gives VisibilityWhenDisable; if true, any
			// non-empty string does and "" gives Visible. A whitespace-only string counts as
			// non-empty.
			if (string.IsNullOrEmpty(value as string) ^ Invert)
				return VisibilityWhenDisable; // "Not" visible when string is null or empty.
			return Visibility.Visible;
		}

		#endregion
	}
}
