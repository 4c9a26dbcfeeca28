/*
 * Event signature and arguments for FileNameArrayEditor's CanAdd and CanDelete checks; handlers
 * clear Ok to veto.
 */
#region [ Using ]

using System;

#endregion

namespace Concept.Utils.Wpf
{
	public delegate void StringArrayEditorTestEventHandler(object sender, StringArrayEditorTestEventArgs args);

	public class StringArrayEditorTestEventArgs : EventArgs
	{
		public string CurrentValue { get; set; }
		public string NewValue { get; set; }
		public bool Ok { get; set; }
	}
}
