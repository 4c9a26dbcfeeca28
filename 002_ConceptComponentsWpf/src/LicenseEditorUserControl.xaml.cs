/*
 * Code-behind for a user control that only loads its XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for LicenseEditorUserControl.xaml
    /// </summary>
    public partial class LicenseEditorUserControl : UserControl
    {
        public LicenseEditorUserControl()
        {
            InitializeComponent();
        }
    }
}
