/*
 * Prompts for one line of text in a modal dialog: Show fills a new InputBox and hands it to
 * ModalHelper, returning the edited text on a true result and null otherwise. The editor
 * notification selects and focuses the text box whenever the editor gets focus.
 */
using System.Windows.Controls;
using System.Windows;

namespace Concept.Utils.Wpf
{
	
	public partial class InputBox : UserControl, INotifiableEditor
	{
		public static string Show(string title, string description, string defaultText)
		{
			var inputBox = new InputBox();

			inputBox.Description = description;
			inputBox.InputText = defaultText;

			bool? result = ModalHelper.Show(inputBox,
			                                title);
			if (result == true)
			{
				return inputBox.InputText;
			}
			
			return null;
		}
		
		public InputBox()
		{
			InitializeComponent();
		}

		public string Description
		{
			get { return labelDescription.Text; }
			set { labelDescription.Text = value; }
		}

		public string InputText
		{
			get { return textBlocInput.Text; }
			set { textBlocInput.Text = value; }
		}
		
		void INotifiableEditor.Notification(EditorNotification notification, ref bool result)
		{
			if (notification == EditorNotification.GotFocus)
			{
				textBlocInput.SelectAll();
				textBlocInput.Focus();
			}
		}
	}
}
