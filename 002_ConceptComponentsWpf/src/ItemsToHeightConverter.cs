/*
 * Converts an ItemCollection into a height of 30 units per item, so five items give 150.0; any
 * other value gives 0.0.
 */
using System;
using System.Windows.Markup;
using System.Globalization;
using Concept.Utils.Wpf;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public class ItemsToHeightConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ItemCollection)
            {
                return (value as ItemCollection).Count * 30.0;
            }
            else return 0.0;
        }
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse conversion is not supported and returns null.
            return null;
        }
    }
}
