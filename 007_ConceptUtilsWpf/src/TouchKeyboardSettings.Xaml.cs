/*
 * Lists keyboard layouts embedded in this assembly and exposes them with a selected layout for
 * binding. The constructor fills AvailableLayouts once from manifest resource names, and
 * SelectedLayout is left for the XAML or the host to set.
 */
namespace Concept.Utils.Wpf
{
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    public partial class TouchKeyboardSettings : UserControl
    {
        public static readonly DependencyProperty SelectedLayoutProperty =
            DependencyProperty.Register("SelectedLayout", typeof(string), typeof(TouchKeyboardSettings));

        /// <summary>
        /// The default collection in this metadata is one instance shared by every control that has
        /// not assigned its own.
        /// </summary>
        public static readonly DependencyProperty AvailableLayoutsProperty =
            DependencyProperty.Register("AvailableLayouts", typeof(ObservableCollection<string>), typeof(TouchKeyboardSettings), new PropertyMetadata(new ObservableCollection<string>()));

        public TouchKeyboardSettings()
        {
            // Set before InitializeComponent so that bindings in the XAML resolve against this
            // control's own properties.
            this.DataContext = this;
            this.InitializeComponent();

            this.AvailableLayouts.Clear();
            var resourceNames = Assembly.GetAssembly(typeof(TouchKeyboardSettings)).GetManifestResourceNames();
            foreach (var resourceName in resourceNames)
            {
                if (resourceName.EndsWith(".klc"))
                {
                    var parts = resourceName.Split('.');
                    // The second-to-last dot segment is the layout name, e.g. "A.B.Name.klc" gives
                    // "Name".
                    this.AvailableLayouts.Add(parts[parts.Length - 2]);
                }
            }
        }

        public string SelectedLayout
        {
            get
            {
                return (string)this.GetValue(SelectedLayoutProperty);
            }

            set
            {
                this.SetValue(SelectedLayoutProperty, value);
            }
        }

        public ObservableCollection<string> AvailableLayouts
        {
            get
            {
                return (ObservableCollection<string>)this.GetValue(AvailableLayoutsProperty);
            }

            set
            {
                this.SetValue(AvailableLayoutsProperty, value);
            }
        }
    }
}
