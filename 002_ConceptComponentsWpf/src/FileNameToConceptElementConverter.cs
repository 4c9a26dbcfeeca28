/*
 * Converts a non-empty file path into the ConceptElement loaded from that file, using every
 * factory in PluginClassManager. ConvertBack turns an element back into its Name.
 */
using Concept.Model;
using Concept.Utils;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Components.Wpf
{
    [ValueConversion(typeof(ConceptElement), typeof(String))]
    public class FileNameToConceptElementConverter : Concept.Utils.Wpf.BaseConverterMarkupExtension
    {
        public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty string, null, or any non-string value is returned unchanged rather than
            // loaded.
            if (value is string && (string)value != string.Empty)
            {
                // Messages produced while loading go into this local collection; only the loaded
                // element is returned to the binding.
                IMessageCollector messageCollector= new MessageCollection();
                var c = ConceptElement.CreateObjectFromFile((string)value, PluginClassManager.AllFactories, messageCollector);
                return c;
            }
            return value;
        }

        /// <summary>
        /// Returns the file path held in the given element's Name, for the file name source. Values
        /// that are not elements pass through unchanged.
        /// </summary>
        public override object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ConceptElement)
            {
                var stringValue = ((ConceptElement)value).Name;
                return stringValue;
            }
            return value;
        }
    }
}
