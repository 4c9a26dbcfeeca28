using System.Windows;

namespace SvgToXamlDrawingImageConverter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
