/*
 * Binding converter that turns a file name into its absolute path, but only when that file exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class FilenameToFullFilePathConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;

            // Null, non-string input and missing files all give an empty string; relative names
            // resolve against the current directory.
            return fileName != null && File.Exists(fileName) ? Path.GetFullPath(fileName) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
