namespace De.Lantavo.Mailbox
{
    using System;
    using De.Lantavo.Common;

    /// <summary>
    /// Tells that a mailbox upload has ended.
    /// </summary>
    public class LantavoUploadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="request">The request of the upload.</param>
        /// <param name="successful">Whether the upload succeeded.</param>
        public LantavoUploadFinishedEventArgs(LantavoMailboxRequest request, bool successful)
        {
            Request = request;
            Successful = successful;
        }

        /// <summary>Gets the request of the upload.</summary>
        public LantavoMailboxRequest Request { get; }

        /// <summary>Gets whether the upload succeeded.</summary>
        public bool Successful { get; }
    }
}
