/*
 * Multi-value converter that shows an element only when a project display item and a model element
 * have the same Name; any other input gives Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    #region ProjectManagerViewToVisibilityConverter

    public class CurrentElementToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length == 2)
            {
                // values[0] must be a ProjectDisplayItemBase and values[1] a ConceptElement; for
                // example, two items both named Demo give Visible. A wrong count, wrong types or
                // differing names all fall through to Collapsed.
                if (values[0] is ProjectDisplayItemBase && values[1] is Concept.Model.ConceptElement)
                {
                    ProjectDisplayItemBase display = (ProjectDisplayItemBase)values[0];
                    Concept.Model.ConceptElement component = (Concept.Model.ConceptElement)values[1];

                    if (display.Name == component.Name) return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }
    }

    #endregion /ProjectManagerViewToVisibilityConverter
}
