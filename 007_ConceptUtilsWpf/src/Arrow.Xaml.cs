/*
 * Code-behind for a user control whose content comes from its XAML.
 */
namespace Concept.Utils.Wpf
{
    using System.Windows.Controls;

    public partial class Arrow : UserControl
    {
        public Arrow()
        {
            this.InitializeComponent();
        }
    }
}
