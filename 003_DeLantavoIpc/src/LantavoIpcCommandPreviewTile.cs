namespace De.Lantavo.Ipc {
    using System;
    using System.Collections.Generic;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Writes the tiles of a preview of a page; answered by a finished reply.
    /// </summary>
    [Serializable]
    public class LantavoIpcCommandPreviewTile : LantavoIpcCommandBase {
        /// <summary>
        /// The file.
        /// </summary>
        public string InputFile { get; set; }

        /// <summary>
        /// The type of the file.
        /// </summary>
        public LantavoFileType FileType { get; set; }

        /// <summary>
        /// The colour space of the preview.
        /// </summary>
        public LantavoColorManagementColorSpace ColorSpace { get; set; }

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
        /// The tiles that are written.
        /// </summary>
        public List<LantavoGffPreviewTile> Tiles { get; set; }

        /// <summary>
        /// The resolution the page is read at.
        /// </summary>
        public LantavoResolution Resolution { get; set; }

        /// <summary>
        /// The resolution the tile rectangles are given in.
        /// </summary>
        public LantavoResolution OutputResolution { get; set; }

        /// <summary>
        /// How HP-GL is read.
        /// </summary>
        public LantavoHpglSetting HpglSetting { get; set; }

        /// <summary>
        /// How PostScript and PDF are rendered.
        /// </summary>
        public LantavoPsSetting PsSetting { get; set; }

        /// <summary>
        /// The system wide settings of how files are read.
        /// </summary>
        public LantavoFileFormatSetting FileFormatSetting { get; set; }

        /// <summary>
        /// The stamp; null for none.
        /// </summary>
        public LantavoStampSetting StampSetting { get; set; }

        /// <summary>
        /// An extra offset of the stamp; null for none.
        /// </summary>
        public LantavoMillimeterSize StampExtraOffset { get; set; }

        /// <summary>
        /// The colour mode of the preview.
        /// </summary>
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// The engine's cache of the detection pass; empty for none.
        /// </summary>
        public string ScanPassCache { get; set; }

        /// <summary>
        /// The colour management; null for none.
        /// </summary>
        public LantavoIccContainer IccContainer { get; set; }

        /// <summary>
        /// The scan setting of a scanned page; null for a printed page.
        /// </summary>
        public LantavoScanSetting ScanQualitySetting { get; set; }

        /// <summary>
        /// The print quality whose filters the preview shows; null for none.
        /// </summary>
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>
        /// The ratio of the output size to the page size.
        /// </summary>
        public double OutputSizeToCurrentSizeRatio { get; set; }

        /// <summary>
        /// The scaling of the page.
        /// </summary>
        public double Scaling { get; set; }
    }
}
