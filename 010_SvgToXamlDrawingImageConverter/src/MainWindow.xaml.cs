/*
 * Creates the main window and binds its markup to a new FilesManager as data context.
 */
using System.Windows;

namespace SvgToXamlDrawingImageConverter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.DataContext = new FilesManager();
            InitializeComponent();
        }
    }
}
