namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A request failed with an exception.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyError : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="error">The exception.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyError(Exception error, Guid requestId) {
            this.Info = requestId;
            this.Error = error;
        }

        /// <summary>
        /// The exception.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
