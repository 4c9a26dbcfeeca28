/*
 * Wraps a bound subject string in a one-element list for bindings that take a list of subjects;
 * only one-way conversion is supported.
 */
namespace Concept.Model.Wpf
{
  #region UsingDirectives

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Windows.Data;
    using System.Windows;

  #endregion


  public class SubjectToSubjectListConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,object parameter, CultureInfo culture)
        {
          // A value that is not a string yields a list holding one null.
          return new List<string>() { value as string };
        }

        public object ConvertBack(object value, Type targetType,object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
