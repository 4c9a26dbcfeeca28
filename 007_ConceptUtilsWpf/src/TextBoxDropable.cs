using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Textbox, but with all the Drag & Drop events ignored
	/// </summary>
	public class TextBoxDropable : TextBox
	{
		/// <summary>
		/// Drag events are swallowed so the base TextBox never accepts dragged text.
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
