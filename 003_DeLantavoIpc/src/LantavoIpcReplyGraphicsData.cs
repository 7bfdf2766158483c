namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A block of streamed image rows.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyGraphicsData : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="data">The rows.</param>
        /// <param name="endOfData">Whether it is the last block.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyGraphicsData(byte[] data, bool endOfData, Guid requestId) {
            this.Info = requestId;
            this.Data = data;
            this.EndOfData = endOfData;
        }

        /// <summary>
        /// The rows.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Whether it is the last block.
        /// </summary>
        public bool EndOfData { get; private set; }
    }
}
