namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Prints a separator sheet; answered by a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandSeparatorSheet : LantavoIpcCommandBase {
        /// <summary>
        /// The printer.
        /// </summary>
        public LantavoPrinterInfo Printer { get; set; }

        /// <summary>
        /// The print task the sheet separates.
        /// </summary>
        public LantavoPrintTask PrintTask { get; set; }

        /// <summary>
        /// The text of the sheet.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// The height of the sheet in millimetres.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The print mode's own setup.
        /// </summary>
        public string PrintModeSetup { get; set; }
    }
}
