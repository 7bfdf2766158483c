namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The last status the scanner reported.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyScannerStatus : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyScannerStatus(LantavoScannerStatus status, Guid requestId) {
            this.Info = requestId;
            this.Status = status;
        }

        /// <summary>
        /// The status.
        /// </summary>
        public LantavoScannerStatus Status { get; private set; }
    }
}
