/*
 * Multi-value converter that shows its element when the first bound boolean is true or the second
 * value is non-null. It collapses the element only when the flag is false and the second value is
 * null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    #region ProjectManagerInEditionOrLoadedToVisibilityConverter

    public class ProjectManagerInEditionOrLoadedToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unlike the other converters, this one throws NotSupportedException unless it gets
            // exactly two values with a bool first; for example, an unresolved UnsetValue in the
            // first slot throws.
            if (values.Count() == 2 && values[0] is bool)
            {
                if ((bool)values[0] || values[1] != null)
                {
                    return Visibility.Visible;
                }
                else
                    return Visibility.Collapsed;
            }
            else
                throw new NotSupportedException("BoolAndNullableToVisibilityConverter values are not of the correct type!");
        }
    }

    #endregion /ProjectManagerInEditionOrLoadedToVisibilityConverter
}
