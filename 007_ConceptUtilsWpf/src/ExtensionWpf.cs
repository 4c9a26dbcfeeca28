/*
 * Deep-copies a WPF element by writing it to a XAML string with XamlWriter and parsing that string
 * back into a new object of the same type.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.IO;

namespace Concept.Utils.Wpf
{
    public static class ExtensionWpf
    {

        /// <summary>
        /// http://stackoverflow.com/questions/3885877/wpf-clone-element-with-style-and-attached-properties
        /// </summary>
        public static T Clone<T>(this T element) where T : UIElement
        {
            if (element == null)
                return null;

            // Only what XamlWriter can save survives the round trip, and the copy is a new tree
            // with no parent. A null element returns null before any serialization.
            string xaml = XamlWriter.Save(element);

            XmlReaderSettings xrs = new XmlReaderSettings();

            StringReader sr = new StringReader((xaml));

            XmlReader xr = XmlReader.Create((sr) , xrs);

            T clonedElement = (T)XamlReader.Load(xr);

            return clonedElement;

        }
    }
}
