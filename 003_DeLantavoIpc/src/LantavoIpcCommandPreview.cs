namespace De.Lantavo.Ipc {
    using System;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Writes a preview of a page and streams its rows; answered by graphics data replies and a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandPreview : LantavoIpcCommandBase {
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
        /// The part of the page that is previewed.
        /// </summary>
        public LantavoMillimeterRectangle Rectangle { get; set; }

        /// <summary>
        /// The largest width of the preview in pixels; -1 for any.
        /// </summary>
        public long PreviewWidth { get; set; }

        /// <summary>
        /// The largest height of the preview in pixels; -1 for any.
        /// </summary>
        public long PreviewHeight { get; set; }

        /// <summary>
        /// The preview file that is written.
        /// </summary>
        public string OutputFile { get; set; }

        /// <summary>
        /// The resolution the page is read at.
        /// </summary>
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The bits a pixel of the streamed rows (24 for RGB, 8 for grey).
        /// </summary>
        public uint DataWidth { get; set; }
    }
}
