namespace Concept.Utils
{
    /// <summary>
    /// Represents a class providing details about its current object member
    /// </summary>
    public interface IDetailsProvider
    {
        /// <summary>
        /// Gets the current details of the object member
        /// </summary>
        IntlText Details { get; }
    }
}
