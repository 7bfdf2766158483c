namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Splits a PostScript or PDF file into page files for spooling; answered by a reply per page and a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandGffCallMultipagePs : LantavoIpcCommandBase {
        /// <summary>
        /// The print object of the file.
        /// </summary>
        public LantavoPrintObject PrintObject { get; set; }

        /// <summary>
        /// The colour management.
        /// </summary>
        public LantavoIccContainer IccSetting { get; set; }

        /// <summary>
        /// The system wide settings of how files are read.
        /// </summary>
        public LantavoFileFormatSetting FileFormatSetting { get; set; }
    }
}
