using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	///   Interaction logic for ConceptPhysicalUnitViewUserControl.xaml
	/// </summary>
	public partial class ConceptPhysicalUnitViewUserControl : UserControl
	{
		public ConceptPhysicalUnitViewUserControl()
		{
			// Loads the XAML markup, which declares no content.
			InitializeComponent();
		}
	}
}
