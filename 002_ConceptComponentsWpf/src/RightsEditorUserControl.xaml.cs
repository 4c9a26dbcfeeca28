/*
 * Code-behind that only loads the XAML of a rights editor control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for RightsEditorUserControl.xaml
	/// </summary>
	public partial class RightsEditorUserControl : UserControl
	{
		public RightsEditorUserControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Obsolete dependency property typed as RightsEditorUserControl itself, with a null
		/// default.
		/// </summary>
		[System.Obsolete("This property is no more used!")]
		public static readonly DependencyProperty RepositoryProperty = DependencyProperty
			.Register("Repository", typeof(RightsEditorUserControl), typeof(RightsEditorUserControl), new PropertyMetadata(null));
		[System.Obsolete("This property is no more used!")]
		public RightsEditorUserControl Repository
		{
			get { return (RightsEditorUserControl) GetValue(RepositoryProperty); }
			set { SetValue(RepositoryProperty, value); }
		}
	}
}
