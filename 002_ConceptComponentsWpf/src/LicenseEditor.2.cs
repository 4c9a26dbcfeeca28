using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(License))]
    public class LicenseEditor : ContentControl
    {
        /// <summary>
        /// Only the default style key is set. All of the look comes from the theme style keyed on
        /// this type.
        /// </summary>
        static LicenseEditor()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseEditor), new FrameworkPropertyMetadata(typeof(LicenseEditor)));
        }
    }
}
