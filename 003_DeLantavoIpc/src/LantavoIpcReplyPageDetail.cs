namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A page the size detection found.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyPageDetail : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="pageDetail">The page.</param>
        /// <param name="index">The index of the page within the page details.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyPageDetail(LantavoPageDetail pageDetail, int index, Guid requestId) {
            this.Info = requestId;
            this.PageDetail = pageDetail;
            this.Index = index;
        }

        /// <summary>
        /// The page.
        /// </summary>
        public LantavoPageDetail PageDetail { get; private set; }

        /// <summary>
        /// The index of the page within the page details.
        /// </summary>
        public int Index { get; private set; }
    }
}
