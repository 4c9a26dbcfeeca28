using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils.Wpf;


namespace Concept.Components.Wpf {
    /// <summary>
    /// Interaktionslogik für ConceptLoginViewUserControl.xaml
    /// </summary>
    public partial class ConceptLoginViewUserControl : System.Windows.Controls.UserControl 
    {

    /// <summary>
        ///   Call <see cref="InitializeComponent" /> during construction.
        /// </summary>
        public ConceptLoginViewUserControl()
        {
            // Holds no state or handlers of its own; everything it shows comes from its XAML.
            this.InitializeComponent();
        }

    }
}
