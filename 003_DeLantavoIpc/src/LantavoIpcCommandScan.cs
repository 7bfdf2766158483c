namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Scans a sheet; answered by graphics data replies and a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandScan : LantavoIpcCommandBase {
        /// <summary>
        /// The setting the scan is run with.
        /// </summary>
        public LantavoScannerSetting ScanParameter { get; set; }

        /// <summary>
        /// The scanner.
        /// </summary>
        public LantavoScannerInfo ScannerInfo { get; set; }

        /// <summary>
        /// The file the scan is written to.
        /// </summary>
        public string OutputFileName { get; set; }

        /// <summary>
        /// Whether it is the main scan; otherwise a preview scan.
        /// </summary>
        public bool IsMainScan { get; set; }

        /// <summary>
        /// Whether the scan follows an earlier scan of the same sheet.
        /// </summary>
        public bool IsFollowUpScan { get; set; }
    }
}
