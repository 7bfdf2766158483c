namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Processes a scanned file into its output file; answered by a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandScanProcessing : LantavoIpcCommandBase {
        /// <summary>
        /// The scanned file.
        /// </summary>
        public string InputFile { get; set; }

        /// <summary>
        /// The scan job's file with its scan setting.
        /// </summary>
        public LantavoJobFile JobFile { get; set; }

        /// <summary>
        /// The file that is written.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// The ICC profile written into the output; null for none.
        /// </summary>
        public string ExtractedIccProfileFileName { get; set; }

        /// <summary>
        /// The stamp.
        /// </summary>
        public LantavoStampSetting StampSetting { get; set; }

        /// <summary>
        /// Whether the evaluation stamp is put on the output.
        /// </summary>
        public bool DoDemoStamp { get; set; }

        /// <summary>
        /// A border added around the scan; null for none.
        /// </summary>
        public LantavoMillimeterBorder AdditionalBorder { get; set; }

        /// <summary>
        /// Whether the output is appended to an existing file.
        /// </summary>
        public bool DoAppend { get; set; }
    }
}
