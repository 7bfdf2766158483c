namespace De.Lantavo.Ipc {
    using System;

    /// <summary>
    /// Detects the type, pages and sizes of a file; answered by size detect and page detail replies.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandSizeDetect : LantavoIpcCommandBase {
        /// <summary>
        /// The file.
        /// </summary>
        public string InputFile { get; set; }

        /// <summary>
        /// Whether every page is examined in detail.
        /// </summary>
        public bool DoExtendedDetection { get; set; }

        /// <summary>
        /// Whether the colour of the pages is detected.
        /// </summary>
        public bool DoDetectColor { get; set; }
    }
}
