namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// The progress of a request.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyProgress : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="progress">The progress in percent.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyProgress(double progress, Guid requestId) {
            this.Info = requestId;
            this.Progress = progress;
        }

        /// <summary>
        /// The progress in percent.
        /// </summary>
        public double Progress { get; private set; }
    }
}
