namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A page file of a multipage separation is written.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyMultipagePs : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="pageFilePath">The page file.</param>
        /// <param name="pageIndex">The index of the page.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyMultipagePs(string pageFilePath, int pageIndex, Guid requestId) {
            this.Info = requestId;
            this.PageFilePath = pageFilePath;
            this.PageIndex = pageIndex;
        }

        /// <summary>
        /// The page file.
        /// </summary>
        public string PageFilePath { get; private set; }

        /// <summary>
        /// The index of the page.
        /// </summary>
        public int PageIndex { get; private set; }
    }
}
