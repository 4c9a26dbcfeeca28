using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	// ReSharper disable InconsistentNaming
	/// <summary>
	/// Values which specifies how the Dialog is closed.
	/// </summary>
	public enum ModalDialogResult : int
	{
        /// <summary>
        /// Default Dialog Button for OK.
        /// </summary>
        OK = 1,
        /// <summary>
        /// Default Dialog Button for Cancel.
        /// </summary>
        Cancel = 2,
		/// <summary>
		/// Default Dialog Button for Closing.
		/// </summary>
		Close = 7
	}
}
