namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The result of a size detection: first the file type and page count, then the finished detail.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplySizeDetect : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="finished">Whether the detection is finished.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        /// <param name="logFile">The engine's log of the call; empty for none.</param>
        public LantavoIpcReplySizeDetect(LantavoFileDetail fileDetail, bool finished, Guid requestId, string logFile) {
            this.Info = requestId;
            this.FileDetail = fileDetail;
            this.Finished = finished;
            this.LogFile = logFile;
        }

        /// <summary>
        /// The file detail.
        /// </summary>
        public LantavoFileDetail FileDetail { get; private set; }

        /// <summary>
        /// Whether the detection is finished.
        /// </summary>
        public bool Finished { get; private set; }

        /// <summary>
        /// The engine's log of the call; empty for none.
        /// </summary>
        public string LogFile { get; private set; }
    }
}
