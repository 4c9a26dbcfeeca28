namespace Concept.Utils.Wpf
{
    /// <summary>
    /// How an <see cref="InPlaceEditor"/> enters edition: OneClick also lets a single click on its
    /// edit image start editing; a double click on the text always does.
    /// </summary>
    public enum EditionMode
    {
        OneClick,
        DoubleClick
    }
}
