using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a BitmapImage into a 16x16 WPF Image control displaying it.
	/// </summary>
	[ValueConversion(typeof(BitmapImage), typeof(object))]
	public class BitmapImageToImageConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		/// <summary>
		/// The Type of objects allowed.
		/// </summary>
		public Type NeededType { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Converts a BitmapImage variable in a WPF Image control.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			// A new Image is built on every conversion. A visual can have only one parent, so each
			// target gets its own instance.
			Image image = new Image();
			// The size is fixed at 16x16 whatever the bitmap's own size.
			image.Width = 16.0;
			image.Height = 16.0;
			image.Source = (BitmapImage)value;
			return image;
		}
		#endregion
	}
}
