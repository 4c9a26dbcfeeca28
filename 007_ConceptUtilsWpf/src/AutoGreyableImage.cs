/*
 * Keeps an image in grayscale while it is disabled and in color while enabled. Callbacks
 * registered for IsEnabled and Source both call DrawGray or DrawColor, and the gray state is
 * detected by Source being a FormatConvertedBitmap whose own Source is the original bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Derived from Image class, it automatically converts the image into black&white (Grayscale) when the IsEnabled is false.
	/// </summary>
    [Obsolete("Use the default WPF Image control instead")]
	public class AutoGreyableImage : Image
	{
		static AutoGreyableImage()
		{
			// Override some dependency properties
			IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnAutoGreyScaleImageIsEnabledPropertyChanged)));
			SourceProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnAutoGreyScaleImageSourceChanged)));
		}

		#region DependencyProperty EventHandlers

		private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			var theElement = source as AutoGreyableImage;
			var theValue = Convert.ToBoolean(args.NewValue);
			if (theElement != null)
			{
				if (theElement.Source != null)
					if (!theValue)
						theElement.DrawGray();
					else
						theElement.DrawColor();
			}
		}

		private static void OnAutoGreyScaleImageSourceChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			var theElement = source as AutoGreyableImage;
			if (theElement != null)
			{
				if (theElement.Source != null)
					if (!theElement.IsEnabled)
						theElement.DrawGray();
					else
						theElement.DrawColor();
			}
		}

		#endregion

		private void DrawGray()
		{
			// Setting Source below re-enters the Source callback while the image is still
			// disabled; this check stops a second conversion.
			if (!(Source is FormatConvertedBitmap))
			{
				var theBitmap = new BitmapImage(new Uri(Source.ToString()));
				Source = new FormatConvertedBitmap(theBitmap, PixelFormats.Gray32Float, null, 0);
				// Gray32Float has no alpha channel, so using the original bitmap as the opacity
				// mask keeps transparent pixels transparent.
				OpacityMask = new ImageBrush(theBitmap);
				Opacity = 0.4;
			}
		}

		private void DrawColor()
		{
			// Restores the bitmap that DrawGray wrapped; the opacity and mask are reset even when
			// Source was already in color.
			if (Source is FormatConvertedBitmap)
				Source = ((FormatConvertedBitmap)Source).Source;

			OpacityMask = null;
			Opacity = 1;
		}
	}
}
