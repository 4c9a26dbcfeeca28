/*
 * Turns a bound ConceptElement into the context menu to show: an element supplying its own menu
 * comes first, then a default menu chosen by element kind, and anything else gives null.
 */
using System;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Handles the conversion of a ConceptElement instance into a ContextMenu to display.
    /// This Object is a ContextMenuProvider.
    /// </summary>
    public class ConceptElementToContextMenuConverter : BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (!(value is ConceptElement))
                    throw new InvalidOperationException("The target must be a ConceptElement !");
                // Checked before the kind tests, so an element that provides its own menu
                // overrides the defaults below, even when it is also a component or list.
                if (value is IContextMenuProvider)
                    return (value as IContextMenuProvider).ContextMenu;
                if (value is ConceptComponent)
                    return ConceptModelWpfUtils.DefaultApplicationFunctionsForComponent(value as ConceptComponent);
                if (value is ConceptList)
                    return ConceptModelWpfUtils.DefaultApplicationFunctionsForList(value as ConceptList);
                if (value is ConceptDynamicComponent)
                    return ConceptModelWpfUtils.DefaultApplicationFunctionsForDynamicComponent;
            }
            return null;
        }
    }
}
