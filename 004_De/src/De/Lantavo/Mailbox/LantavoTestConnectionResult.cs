namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// The outcome of a connection attempt to a mailbox.
    /// </summary>
    public class LantavoTestConnectionResult
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        /// <param name="connectionAttemptSuccessful">Whether the mailbox could be reached.</param>
        /// <param name="connectionException">Why it could not; null on success.</param>
        public LantavoTestConnectionResult(bool connectionAttemptSuccessful, LantavoMailboxError connectionException)
        {
            ConnectionAttemptSuccessful = connectionAttemptSuccessful;
            ConnectionException = connectionException;
        }

        /// <summary>Gets whether the mailbox could be reached.</summary>
        public bool ConnectionAttemptSuccessful { get; }

        /// <summary>Gets why it could not; null on success.</summary>
        public LantavoMailboxError ConnectionException { get; }
    }
}
