/*
 * Multi-value converter that shows an element only when both of its two bound values are present,
 * that is, neither null nor DependencyProperty.UnsetValue; otherwise it collapses the element.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    #region ProjectManagerErrorToVisibilityConverter

    public class HasProjectErrorToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2)
            {
                // UnsetValue is what a binding supplies before it resolves, so here it counts as
                // missing, just like null.
                if (values[0] == null || values[0] == DependencyProperty.UnsetValue) return Visibility.Collapsed;
                if (values[1] != null && values[1] != DependencyProperty.UnsetValue) return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    #endregion /ProjectManagerErrorToVisibilityConverter
}
