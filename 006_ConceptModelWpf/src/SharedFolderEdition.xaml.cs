/*
 * A user control whose only logic runs on load: it moves keyboard focus to the remote computer
 * name editor so typing can begin at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Interaction logic for SharedFolderEdition.xaml
    /// </summary>
    public partial class SharedFolderEdition : UserControl
    {
        public SharedFolderEdition()
        {
            InitializeComponent();
        }

        private void UserControlRemoteComputerLoaded(object sender, RoutedEventArgs e)
        {
            StringEditorRemoteComputerName.Focus();
        }
    }
}
