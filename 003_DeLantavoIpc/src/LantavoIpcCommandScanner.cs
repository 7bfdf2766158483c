namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Controls the scanner; answered by a finished reply, or the scanner status for Status.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandScanner : LantavoIpcCommandBase {
        /// <summary>
        /// What the scanner does.
        /// </summary>
        public LantavoScannerCommand ScannerCommand { get; set; }

        /// <summary>
        /// The scanner.
        /// </summary>
        public LantavoScannerInfo ScannerInfo { get; set; }

        /// <summary>
        /// The additional scanner job parameters (Update).
        /// </summary>
        public string AdditionalJobParameter { get; set; }
    }
}
