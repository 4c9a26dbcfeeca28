using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for UserEditorUserControl.xaml
	/// </summary>
	public partial class UserEditorUserControl : UserControl
	{
		public UserEditorUserControl()
		{
			// Loads the content defined in XAML; this control has no code-behind logic.
			this.InitializeComponent();
		}
	}
}
