namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Prints a print task; answered by a print finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandGffCallPrint : LantavoIpcCommandBase {
        /// <summary>
        /// The printer.
        /// </summary>
        public LantavoPrinterInfo Printer { get; set; }

        /// <summary>
        /// The print task.
        /// </summary>
        public LantavoPrintTask PrintTask { get; set; }

        /// <summary>
        /// Whether a border line is printed for debugging.
        /// </summary>
        public bool AddDebugBorderline { get; set; }

        /// <summary>
        /// The print mode's own setup.
        /// </summary>
        public string PrintModeSetup { get; set; }
    }
}
