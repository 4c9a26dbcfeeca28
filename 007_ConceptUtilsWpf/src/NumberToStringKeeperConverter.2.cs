/*
 * Keeps the text the user last typed and shows it again instead of reformatting the source value,
 * for as long as the subclass's CheckDisplayedValueValidity says that text still matches the
 * value. ConvertBack stores the string and Convert reads it back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public abstract class NumberToStringKeeperConverter : IValueConverter
    {
        private string _stringValue;

        protected abstract bool CheckDisplayedValueValidity(object value, string stringValue);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(_stringValue) && CheckDisplayedValueValidity(value, _stringValue) ? _stringValue : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _stringValue = value as string;
            return _stringValue;
        }
    }
}
