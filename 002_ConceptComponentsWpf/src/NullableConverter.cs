/*
 * Converts any value to a nullable bool, giving ValueWhenWhenNull for null input and its negation
 * for any non-null input.
 */
using System;
using System.Globalization;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
  public class NullableConverter : BaseConverterMarkupExtension
  {
    public bool ValueWhenWhenNull { get; set; }

    public override object Convert (object value, Type targetType, object parameter, CultureInfo culture)
    {
      return new Nullable<bool>(value == null ? ValueWhenWhenNull : !ValueWhenWhenNull);
    }
  }
}
