/*
 * Turns a bool into a star or zero grid length string, so a binding can show or collapse a row.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class BoolToGridHeightConverter : IValueConverter
    {
        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-bool values fall through to "0", which hides the row.
            return (value is bool) && ((bool)value) ? "*" : "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
