/*
 * Supplies the context menu for a bound model element, and throws for any value that is not a
 * ConceptElement. An element's own IContextMenuProvider menu comes first; otherwise
 * ConceptModelWpfUtils builds defaults by element kind.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
  public class ConceptElementToContextMenuConverter : BaseConverterMarkupExtension
  {
    #region BaseValueConverter Members

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        if (!(value is ConceptElement))
          throw new InvalidOperationException("The target must be a ConceptElement !");
        
        // Checks run in order and the first match wins, so an element's own menu takes precedence
        // over the defaults for its kind.
        if (value is IContextMenuProvider) return (value as IContextMenuProvider).ContextMenu;
        else if (value is ConceptComponent) return ConceptModelWpfUtils.DefaultApplicationFunctionsForComponent(value as ConceptComponent);
        else if (value is ConceptList) return ConceptModelWpfUtils.DefaultApplicationFunctionsForList(value as ConceptList);
        else if (value is ConceptDynamicComponent) return ConceptModelWpfUtils.DefaultApplicationFunctionsForDynamicComponent;
      }
      // Reached for null and for elements matching none of the tests, so no menu is supplied.
      return null;
    }

    #endregion
  }
}
