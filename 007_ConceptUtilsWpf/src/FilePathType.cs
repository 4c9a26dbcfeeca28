namespace Concept.Utils.Wpf
{
    /// <summary>
    /// How <see cref="FileNameArrayEditor"/> stores a chosen file: relevant (relative when below
    /// the application folder, absolute otherwise), always absolute, or always relative.
    /// </summary>
    public enum FilePathType
    {
        Relevant,
        Absolute,
        Relative
    }
}
