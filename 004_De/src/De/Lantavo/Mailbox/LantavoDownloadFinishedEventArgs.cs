namespace De.Lantavo.Mailbox
{
    using System;
    using De.Lantavo.Common;

    /// <summary>
    /// Tells that a mailbox download has ended.
    /// </summary>
    public class LantavoDownloadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="request">The request of the download.</param>
        /// <param name="successful">Whether the download succeeded.</param>
        public LantavoDownloadFinishedEventArgs(LantavoMailboxRequest request, bool successful)
        {
            Request = request;
            Successful = successful;
        }

        /// <summary>Gets the request of the download.</summary>
        public LantavoMailboxRequest Request { get; }

        /// <summary>Gets whether the download succeeded.</summary>
        public bool Successful { get; }
    }
}
