/*
 * Marks this logic-free control as the view for License objects; its look comes from a theme style
 * keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    [Concept.Model.ConceptViewAttribute(typeof(License))]
    public class LicenseEditor : ContentControl
    {
        static LicenseEditor()
        {            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseEditor), new FrameworkPropertyMetadata(typeof(LicenseEditor)));
        }
    }
}
