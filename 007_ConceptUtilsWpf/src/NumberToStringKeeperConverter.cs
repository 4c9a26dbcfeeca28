/*
 * Keeps the text the user last typed. ConvertBack stores it and passes it on, and Convert returns
 * it instead of the source value while the subclass's CheckDisplayedValueValidity accepts it, so
 * input such as "1.50" is not reformatted. One string is held per converter instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	public abstract class NumberToStringKeeperConverter : IValueConverter
	{
		private string _stringValue;
		
		#region IValueConverter membres

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// IF the value is set by the user we try to keep the string value
			if (!string.IsNullOrEmpty(_stringValue) && CheckDisplayedValueValidity(value, _stringValue))
			{
				return _stringValue;
			}
			
			return value;
		}

		protected abstract bool CheckDisplayedValueValidity(object value, string stringValue);
		
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			_stringValue = value as string;
			return _stringValue;
		}

		#endregion
	}
}
