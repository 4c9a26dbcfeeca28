/*
 * Converts between stored PNG bytes and WPF images for bindings. Convert decodes a BinaryData into
 * the first frame of its PNG image, and ConvertBack encodes a BitmapSource as PNG into a new
 * PngData; any other input gives null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Concept.Utils.Wpf;
using System.Windows.Controls;
using System.IO;
using System.Windows;

namespace Concept.Model.Wpf
{
  public class BinaryDataToImageConverter: BaseConverterMarkupExtension
  {
    #region BaseValueConverter Members

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is BinaryData)
      {
        BinaryData bd = value as BinaryData;
        // The stream covers only the first Count bytes of the array.
        using (MemoryStream stream = new MemoryStream(bd.ToArray(), 0, bd.Count))
        {
          // OnLoad decodes the whole image now, so the returned frame stays usable after the using
          // block disposes the stream.
          PngBitmapDecoder src = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
          // Only the first frame is returned; any further frames are ignored.
          return src.Frames[0];
        }
      }
      else
        return null;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null value or a non-bitmap value leaves result null, so null is returned.
      BitmapSource bs = value as BitmapSource;
      byte[] data = null;
      PngData result = null;

      if (bs != null)
      {
        using (MemoryStream stream = new MemoryStream())
        {
          PngBitmapEncoder encoder = new PngBitmapEncoder();
          stream.Position = 0;
          encoder.Frames.Add(BitmapFrame.Create(bs));
          encoder.Save(stream);

          // ToArray copies the whole stream content whatever the current Position is.
          data = stream.ToArray();
          result = new PngData();
          result.AddRange(data);
        }
      }

      return result;
    }

    #endregion
  }
}
