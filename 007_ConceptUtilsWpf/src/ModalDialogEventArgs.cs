/*
 * Carries the ModalDialogResult of a closed dialog to Closed and ModalClosed handlers.
 */
using System;

namespace Concept.Utils.Wpf
{
    public class ModalDialogEventArgs : EventArgs
    {
        public ModalDialogEventArgs(ModalDialogResult result)
        {
            Result = result;
        }

        public ModalDialogResult Result { get; set; }
    }
}
