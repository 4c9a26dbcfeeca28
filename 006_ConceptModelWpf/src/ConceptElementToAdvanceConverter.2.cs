/*
 * Maps a bound model element to its advancement percentage. A null value, or an element that is
 * not an IAdvanceProvider, gives 0, and any value that is not a ConceptElement throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
  /// <summary>Convertisseur d'élément du modèle vers un pourcentage d'avancement</summary>
  public class ConceptElementToAdvanceConverter : BaseConverterMarkupExtension
  {
    #region BaseValueConverter Members

    public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value != null)
      {
        if (!(value is ConceptElement))
          throw new InvalidOperationException("The target must be a ConceptElement !");

        if (value is IAdvanceProvider) return (value as IAdvanceProvider).AdvancePercent;
      }

      // Boxed int 0 is returned both for null and for elements that do not report an advancement.
      return 0;
    }

    #endregion
  }
}
