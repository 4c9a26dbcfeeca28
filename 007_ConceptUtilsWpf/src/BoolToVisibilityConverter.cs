using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a bool variable into a WPF visibility. Returns System.Windows.Visibility.Visible when the bool value is equal to ValueWhenEnable; 
	/// "Collapsed by default" or a specified value otherwise.
	/// </summary>
	[ValueConversion(typeof(bool), typeof(object))]
	public class BoolToVisibilityConverter : BaseVisibilityConverter
	{
		#region Constructors

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		public BoolToVisibilityConverter()
		{
			// Defaults to true, so true shows the element. Set false in XAML to show it on false
			// instead.
			ValueWhenEnable = true;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The bool value for which the visibility is visible.
		/// </summary>
		public bool ValueWhenEnable { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts a Boolean variable in a WPF visibility variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// A null value passes the type check but fails this unboxing, so the source must
			// always supply a bool.
			if ((bool)value == ValueWhenEnable)
				return Visibility.Visible;
			return VisibilityWhenDisable;
		}

		/// <summary>
		/// Converts back the visibility of an UIElement in a Boolean variable.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// ConvertBack accepts a Visibility value or the UIElement itself.
			CheckConvertBackValueAndTargetType(value, targetType);
			if (value is Visibility)
				return ((Visibility)value == Visibility.Visible) == ValueWhenEnable;
			// Otherwise returns false only for a Visible UIElement. Null, other values and hidden or
			// collapsed elements all give true.
			UIElement element = value as UIElement;
			if (element != null && element.Visibility == Visibility.Visible)
				return false;
			return true;
		}

		#endregion
	}
}
