namespace De.Lantavo.Mailbox
{
    /// <summary>
    /// The parent folder of a mailbox object, or why it could not be found.
    /// </summary>
    public class LantavoGetParentResult
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        /// <param name="parent">The parent folder; null on failure.</param>
        /// <param name="exception">Why it failed; null on success.</param>
        public LantavoGetParentResult(LantavoMailboxObject parent, LantavoMailboxError exception)
        {
            Parent = parent;
            Exception = exception;
        }

        /// <summary>Gets the parent folder; null on failure.</summary>
        public LantavoMailboxObject Parent { get; }

        /// <summary>Gets why it failed; null on success.</summary>
        public LantavoMailboxError Exception { get; }
    }
}
