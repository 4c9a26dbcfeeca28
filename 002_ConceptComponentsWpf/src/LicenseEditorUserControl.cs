/*
 * Code-behind for a license editor view that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public partial class LicenseEditorUserControl : UserControl
    {
        public LicenseEditorUserControl()
        {
            this.InitializeComponent();
        }
    }
}
