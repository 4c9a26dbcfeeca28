using System;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// A host that shows content modally (<see cref="WindowEditSingleContent"/> or
    /// <see cref="FlatModalZone"/>) and tells when it is closed.
    /// </summary>
    public interface IModalDialog
    {
        event EventHandler<ModalDialogEventArgs> ModalClosed;
    }
}
