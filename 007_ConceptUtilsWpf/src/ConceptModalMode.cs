namespace Concept.Utils.Wpf
{
    /// <summary>
    /// How <see cref="ModalHelper"/> shows modal content: in a pop-up
    /// <see cref="WindowEditSingleContent"/> (the default) or inline in a <see cref="FlatModalZone"/>.
    /// </summary>
    public enum ConceptModalMode
    {
        Popup,
        Flat
    }
}
