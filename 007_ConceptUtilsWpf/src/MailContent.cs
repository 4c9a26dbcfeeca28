/*
 * Holds the parts of an e-mail: sender, receiver, subject, body, and an optional attachment file
 * with the name shown for it.
 */
namespace Concept.Utils.Wpf
{
    public class MailContent
    {
        #region Constructors

        /// <summary>
        /// The two attachment arguments default to null when omitted.
        /// </summary>
        public MailContent(string sender, string receiver, string subject, string body, string attachmentPath = null, string attachName = null)
        {
            Sender = sender;
            Receiver = receiver;
            Subject = subject;
            Body = body;
            AttachmentPath = attachmentPath;
            AttachName = attachName;
        }

        /// <summary>
        /// Leaves the sender and both attachment properties null.
        /// </summary>
        public MailContent(string receiver, string subject, string body)
            : this(null, receiver, subject, body)
        { }

        /// <summary>
        /// Only the receiver is set; every other property is null.
        /// </summary>
        public MailContent(string receiver)
            : this(null, receiver, null, null)
        { }
        #endregion

        public string Sender { get; set; }
        public string Receiver { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Attachment file path
        /// </summary>
        public string AttachmentPath { get; set; }
        /// <summary>
        /// The attachment name seen in the email
        /// </summary>
        public string AttachName { get; set; }
    }
}
