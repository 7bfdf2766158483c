namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A histogram request ended.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyHistogramFinished : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="histogram">The histogram.</param>
        /// <param name="success">Whether it succeeded.</param>
        /// <param name="logFile">The engine's log of the call.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyHistogramFinished(LantavoHistogram histogram, bool success, string logFile, Guid requestId) {
            this.Info = requestId;
            this.Histogram = histogram;
            this.Success = success;
            this.LogFile = logFile;
        }

        /// <summary>
        /// The histogram.
        /// </summary>
        public LantavoHistogram Histogram { get; private set; }

        /// <summary>
        /// Whether it succeeded.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// The engine's log of the call.
        /// </summary>
        public string LogFile { get; private set; }
    }
}
