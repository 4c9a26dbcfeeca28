namespace Concept.Utils
{
    /// <summary>
    /// Represents an object able to collect messages.
    /// </summary>
    public interface IMessageCollector
    {
        /// <summary>
        /// Adds a <see cref="String"/> message to this collector.
        /// </summary>
        /// <param name="message"><see cref="String"/> to add to this collector.</param>
        void Add(string message);
    }
}
