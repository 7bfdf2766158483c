namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// A request ended.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyCommandFinished : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="success">Whether it succeeded.</param>
        /// <param name="logFile">The engine's log of the call; empty or null for none.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyCommandFinished(bool success, string logFile, Guid requestId) {
            this.Info = requestId;
            this.Success = success;
            this.LogFile = logFile;
        }

        /// <summary>
        /// Whether it succeeded.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The engine's log of the call; empty or null for none.
        /// </summary>
        public string LogFile { get; private set; }
    }
}
