using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// RichTextbox, but with all the Drag & Drop events ignored
	/// </summary>
	public class RichTextBoxDropable : RichTextBox
	{
		/// <summary>
		/// Drag events are swallowed so the base RichTextBox never accepts dragged content.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
		}

		protected override void OnDragOver(DragEventArgs e)
		{
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
		}

		protected override void OnDrop(DragEventArgs e)
		{
		}
	}
}
