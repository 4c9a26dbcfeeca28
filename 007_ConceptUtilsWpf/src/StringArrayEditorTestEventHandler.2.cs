/*
 * Delegate signature: receives a sender object and StringArrayEditorTestEventArgs, returns
 * nothing.
 */
namespace Concept.Utils.Wpf
{
	public delegate void StringArrayEditorTestEventHandler(object sender, StringArrayEditorTestEventArgs e);
}
