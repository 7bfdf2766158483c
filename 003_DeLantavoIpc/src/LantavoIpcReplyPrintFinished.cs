namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// A print request ended.
    /// </summary>
    [Serializable]
    public class LantavoIpcReplyPrintFinished : LantavoIpcCommandBase {
        /// <summary>
        /// Initializes the reply.
        /// </summary>
        /// <param name="printerReturnInfo">What the printer returned; null when the print failed.</param>
        /// <param name="success">Whether it succeeded.</param>
        /// <param name="logFile">The engine's log of the call.</param>
        /// <param name="requestId">The id of the request it answers.</param>
        public LantavoIpcReplyPrintFinished(LantavoPrinterReturnInfo printerReturnInfo, bool success, string logFile, Guid requestId) {
            this.Info = requestId;
            this.PrinterReturnInfo = printerReturnInfo;
            this.Success = success;
            this.LogFile = logFile;
        }

        /// <summary>
        /// What the printer returned; null when the print failed.
        /// </summary>
        public LantavoPrinterReturnInfo PrinterReturnInfo { get; private set; }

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
