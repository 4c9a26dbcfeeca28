using System;

namespace Concept.Components
{
    /// <summary>
    /// Static error channel shared by the components of this library.
    /// </summary>
    public static class ConceptComponentController
    {
        /// <summary>
        /// Occurs when [OnError].
        /// </summary>
        public static event EventHandler<EventArgsString> OnError;

        /// <summary>
        /// Raises the error.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">The message.</param>
        internal static void RiseError(object sender, string message)
        {
            // With no subscriber attached, the message is discarded without any exception.
            if (OnError != null)
            {
                OnError(sender, new EventArgsString(message));
            }
        }
    }
}
