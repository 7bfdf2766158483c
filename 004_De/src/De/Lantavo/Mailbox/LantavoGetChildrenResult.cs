namespace De.Lantavo.Mailbox
{
    using System.Collections.Generic;

    /// <summary>
    /// The objects in a mailbox folder, or why they could not be listed.
    /// </summary>
    public class LantavoGetChildrenResult
    {
        /// <summary>
        /// Creates the result.
        /// </summary>
        /// <param name="children">The objects in the folder; null on failure.</param>
        /// <param name="exception">Why it failed; null on success.</param>
        public LantavoGetChildrenResult(IEnumerable<LantavoMailboxObject> children, LantavoMailboxError exception)
        {
            Children = children;
            Exception = exception;
        }

        /// <summary>Gets the objects in the folder; null on failure.</summary>
        public IEnumerable<LantavoMailboxObject> Children { get; }

        /// <summary>Gets why it failed; null on success.</summary>
        public LantavoMailboxError Exception { get; }
    }
}
