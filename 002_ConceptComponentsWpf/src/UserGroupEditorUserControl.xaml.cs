using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for UserGroupEditorUserControl.xaml
	/// </summary>
	public partial class UserGroupEditorUserControl : UserControl
	{
		public UserGroupEditorUserControl()
		{
			// Loads the content defined in XAML; this control has no code-behind logic.
			this.InitializeComponent();
		}
	}
}
