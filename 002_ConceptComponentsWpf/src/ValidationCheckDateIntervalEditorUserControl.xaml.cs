/*
 * Code-behind that only initializes the XAML-defined editor for a date interval validation check.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for ValidationCheckDateIntervalEditorUserControl.xaml
	/// </summary>
	public partial class ValidationCheckDateIntervalEditorUserControl : UserControl
	{
		public ValidationCheckDateIntervalEditorUserControl()
		{
			this.InitializeComponent();
		}
	}
}
