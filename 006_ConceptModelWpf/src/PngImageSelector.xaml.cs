/*
 * Backs a control that edits a PngData value: the browse command lets the user pick a .png file,
 * loads it as a bitmap and stores its PNG-encoded bytes in PngData, which binds two-way by default
 * so the choice reaches the source. BinaryDataToImageConverter works both ways: Convert decodes
 * stored bytes into the first PNG frame for display, and ConvertBack re-encodes a bitmap into a
 * new PngData.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// A selector for image provider.
    /// </summary>
    [ConceptView(typeof(PngData), "PngData", "Title", "")]
    public partial class PngImageSelector
    {
        #region PngData

        /// <summary>
        /// Registration name of PngDataProperty, matching the CLR property that wraps it.
        /// </summary>
        public const string PngDataPropertyName = "PngData";
        public PngData PngData
        {
            get { return (PngData)GetValue(PngDataProperty); }
            set { SetValue(PngDataProperty, value); }
        }
        // DependencyProperty PngData
        public static readonly DependencyProperty PngDataProperty = DependencyProperty.Register(PngDataPropertyName, typeof(PngData), typeof(PngImageSelector), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        #endregion PngData
    
        #region Title

        public const string TitlePropertyName = "Title";
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        // DependencyProperty Title
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(TitlePropertyName, typeof(string), typeof(PngImageSelector), new UIPropertyMetadata(null));

        #endregion Title

        #region CommandBrowse

        /// <summary>
        /// Created lazily on the first read of CommandBrowse; only Executed is handled, with no
        /// CanExecuteChecking handler attached.
        /// </summary>
        private WpfCommand _commandBrowse = null;
        public WpfCommand CommandBrowse
        {
            get
            {
                if (null == _commandBrowse)
                {
                    _commandBrowse = new WpfCommand();
                    _commandBrowse.Executed += (sender, e) =>
                                                    {
                                                        OpenFileDialog openFileDialog = new OpenFileDialog();
                                                        openFileDialog.Filter = "Concept image (*.png)|*.png";
                                                        // ShowDialog returns a nullable bool; only an
                                                        // explicit true goes on, so cancelling leaves
                                                        // PngData unchanged.
                                                        if (openFileDialog.ShowDialog() == true)
                                                        {
                                                            // The absolute file path becomes the image URI; the
                                                            // file is decoded and re-encoded rather than its
                                                            // bytes copied.
                                                            BitmapImage image = new BitmapImage(new Uri(openFileDialog.FileName,
                                                                    UriKind.Absolute));
                                                            var binaryDataToImageConverter = new BinaryDataToImageConverter();
                                                            // ConvertBack uses only its value, so passing null
                                                            // for parameter and culture is fine here.
                                                            this.PngData = binaryDataToImageConverter.ConvertBack(image, typeof(PngData), null, null) as PngData;
                                                        }
                                                    };
                }
                return _commandBrowse;
            }
        }
        #endregion CommandBrowse

        #region constructors

        public PngImageSelector()
        {
            InitializeComponent();
        }

        #endregion constructors
    }
   
    /// <summary>
    /// Converter for a PngData binary data stream into a ImageSource instance.
    /// </summary>
    public class BinaryDataToImageConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not BinaryData, including null, converts to null.
            BinaryData binaryData = value as BinaryData;
            if (binaryData != null)
            {
                using (MemoryStream pngStream = new MemoryStream(binaryData.ToArray(), 0, binaryData.Count))
                {
                    // BitmapCacheOption.OnLoad makes the decoder read all pixels before the using
                    // block disposes the stream, so the returned frame stays usable.
                    return new PngBitmapDecoder(pngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                }
            }
            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null when the value is not a BitmapSource; otherwise a new PngData holding
            // the encoded bytes.
            BitmapSource bitmapSource = value as BitmapSource;
            byte[] pngBuffer = null;
            PngData pngData = null;
            if (bitmapSource != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    stream.Position = 0;
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    // A single frame is encoded, matching Convert, which reads back only
                    // Frames[0].
                    encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                    encoder.Save(stream);
                    // ToArray copies the whole stream regardless of Position, giving exactly the
                    // written PNG bytes.
                    pngBuffer = stream.ToArray();
                    pngData = new PngData();
                    pngData.AddRange(pngBuffer);
                }
            }
            return pngData;
        }
    }
}
