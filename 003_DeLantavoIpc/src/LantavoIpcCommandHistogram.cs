namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Counts the colours of a page; answered by a histogram finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandHistogram : LantavoIpcCommandBase {
        /// <summary>
        /// The file.
        /// </summary>
        public string InputFile { get; set; }

        /// <summary>
        /// The type of the file.
        /// </summary>
        public LantavoFileType FileType { get; set; }

        /// <summary>
        /// The format of a raster file.
        /// </summary>
        public LantavoImageDataFormat ImageDataFormat { get; set; }

        /// <summary>
        /// The index of the page.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The part of the page that is counted; an empty rectangle counts all of it.
        /// </summary>
        public LantavoMillimeterRectangle Rectangle { get; set; }

        /// <summary>
        /// The resolution the page is read at.
        /// </summary>
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The colour space the colours are counted in (Rgb or CieLab).
        /// </summary>
        public LantavoColorManagementColorSpace ColorSpace { get; set; }

        /// <summary>
        /// The colour management; null for none.
        /// </summary>
        public LantavoIccContainer IccContainer { get; set; }
    }
}
