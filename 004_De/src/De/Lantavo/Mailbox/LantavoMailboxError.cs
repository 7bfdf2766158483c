namespace De.Lantavo.Mailbox
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The failure of a mailbox request, as the client is told.
    /// </summary>
    [Serializable]
    public class LantavoMailboxError : Exception
    {
        /// <summary>
        /// Creates the error.
        /// </summary>
        /// <param name="errorType">Why the request failed.</param>
        /// <param name="path">The path concerned; empty if none.</param>
        /// <param name="mailboxId">The id of the mailbox.</param>
        public LantavoMailboxError(LantavoMailboxErrorType errorType, string path, int mailboxId)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} '{1}' (mailbox {2})", errorType, path, mailboxId))
        {
            ErrorType = errorType;
            Path = path;
            MailboxId = mailboxId;
        }

        /// <summary>
        /// Restores the error from serialized data.
        /// </summary>
        protected LantavoMailboxError(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorType = (LantavoMailboxErrorType)info.GetInt32(nameof(ErrorType));
            Path = info.GetString(nameof(Path));
            MailboxId = info.GetInt32(nameof(MailboxId));
        }

        /// <summary>Gets why the request failed.</summary>
        public LantavoMailboxErrorType ErrorType { get; }

        /// <summary>Gets the path concerned.</summary>
        public string Path { get; }

        /// <summary>Gets the id of the mailbox.</summary>
        public int MailboxId { get; }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorType), (int)ErrorType);
            info.AddValue(nameof(Path), Path);
            info.AddValue(nameof(MailboxId), MailboxId);
        }
    }
}
