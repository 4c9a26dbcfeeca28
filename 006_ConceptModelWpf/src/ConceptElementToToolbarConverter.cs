/*
 * Supplies the toolbar content for a bound model element, and throws for any value that is not a
 * ConceptElement. An element's own IToolbarProvider toolbar comes first; otherwise the fallbacks
 * match the context menu converter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
  public class ConceptElementToToolBarConverter: BaseConverterMarkupExtension
  {
    #region BaseValueConverter Members

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        if (!(value is ConceptElement))
          throw new InvalidOperationException("The target must be a ConceptElement !");

        // Checks run in order, so the provider's toolbar overrides the kind-based defaults.
        if (value is IToolbarProvider) return (value as IToolbarProvider).Toolbar;
        else if (value is ConceptComponent) return ConceptModelWpfUtils.DefaultApplicationFunctionsForComponent(value as ConceptComponent);
        else if (value is ConceptList) return ConceptModelWpfUtils.DefaultApplicationFunctionsForList(value as ConceptList);
        else if (value is ConceptDynamicComponent) return ConceptModelWpfUtils.DefaultApplicationFunctionsForDynamicComponent;
      }

      // Null input or an unmatched element yields no toolbar content.
      return null;
    }

    #endregion
  }
}
