namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Dithers a print object; answered by a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandDither : LantavoIpcCommandBase {
        /// <summary>
        /// The print object.
        /// </summary>
        public LantavoPrintObject PrintObject { get; set; }

        /// <summary>
        /// The dithered file that is written.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// The colour management.
        /// </summary>
        public LantavoIccContainer IccContainer { get; set; }

        /// <summary>
        /// The system wide settings of how files are read.
        /// </summary>
        public LantavoFileFormatSetting FileFormatSetting { get; set; }
    }
}
