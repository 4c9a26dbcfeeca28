/*
 * Turns a bound ConceptElement into its advance percentage for display; any non-null value that is
 * not a ConceptElement throws, and null also yields 0.
 */
using System;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Converter for a ConceptElement into its advance information.
    /// </summary>
    public class ConceptElementToAdvanceConverter: BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (!(value is ConceptElement))
                    throw new InvalidOperationException("The target must be a ConceptElement !");
                // A ConceptElement that does not implement IAdvanceProvider falls through and
                // shows 0.
                if (value is IAdvanceProvider)
                    return (value as IAdvanceProvider).AdvancePercent;
            }
            // In others cases.
            return 0;
        }
    }
}
