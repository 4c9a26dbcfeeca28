using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Convert a full path of image into a image source readable by WPF
	/// </summary>
	[ValueConversion(typeof(string), typeof(System.Windows.Media.ImageSource))]
	public class PathToImageSourceConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Converts a full path of image into a image source readable by WPF.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the string value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CheckConvertValueAndTargetType(value, targetType);
			var stringPath = (string)value;
			// A blank path or a path to a file that does not exist gives null, so no image is
			// shown.
			if (!string.IsNullOrWhiteSpace(stringPath) && File.Exists(stringPath))
			{
				var bmp = new BitmapImage();
				// StreamSource must be set between BeginInit and EndInit; the image is created at
				// EndInit.
				using (var stream = new FileStream(stringPath, FileMode.Open, FileAccess.Read))
				{
					bmp.BeginInit();
					bmp.CacheOption = BitmapCacheOption.OnLoad;
					bmp.StreamSource = stream;
					bmp.EndInit();
				}
				return bmp;
			}
			return null;
		}
		#endregion
	}
}
