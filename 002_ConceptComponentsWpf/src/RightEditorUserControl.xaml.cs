using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for RightEditorUserControl.xaml
	/// </summary>
	public partial class RightEditorUserControl : UserControl
	{
		public RightEditorUserControl()
		{
			// Loads the content defined in XAML; this control has no code-behind logic.
			this.InitializeComponent();
		}
	}
}
