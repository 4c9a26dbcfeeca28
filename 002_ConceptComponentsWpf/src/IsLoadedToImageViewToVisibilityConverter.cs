/*
 * Multi-value converter that combines a loaded flag with a KeepingOpenChoices value. It shows its
 * element only for FullKeep while the flag is false, and collapses it in every other case.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    #region ProjectManagerViewToVisibilityConverter

    public class IsLoadedToImageViewToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2 && values[0] is bool && values[1] is KeepingOpenChoices)
            {
                bool isLoaded = (bool)values[0];
                KeepingOpenChoices keepOpen = (KeepingOpenChoices)values[1];
                // Dispose collapses whatever the flag is. For example, (false, FullKeep) gives
                // Visible, while (true, FullKeep) and (false, Dispose) give Collapsed. Any other
                // choice, and any wrong input, also falls through to Collapsed.
                if (keepOpen.Equals(KeepingOpenChoices.Dispose)) return Visibility.Collapsed;
                if (keepOpen.Equals(KeepingOpenChoices.FullKeep) && !isLoaded)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }
    }

    #endregion /ProjectManagerViewToVisibilityConverter
}
