namespace Concept.Utils.Wpf
{
    using System.IO;
    using System.Windows;
    using System.Windows.Markup;
    using System.Xml;

    public static class ExtensionWpf
    {
        /// <summary>
        /// Metodo de extencion para clonar objetos WPF como Button, Border Entre otros.
        /// </summary>
        public static T Clone<T>(this T element) where T : UIElement
        {
            if (element == null) return null;
            // Copies by writing the element to XAML and reading it back, so only what XamlWriter
            // serializes survives, and bindings and event handlers are not carried over.
            var xaml = XamlWriter.Save(element);
            var sr = new StringReader(xaml);
            var xr = XmlReader.Create(sr, new XmlReaderSettings());
            return (T)XamlReader.Load(xr);
        }
    }
}
