namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// The format of a raster image file.
    /// </summary>
    public enum LantavoImageDataFormat
    {
        /// <summary>
        /// Detected from the file.
        /// </summary>
        Automatic,

        /// <summary>
        /// Windows bitmap.
        /// </summary>
        Bmp,

        /// <summary>
        /// GIF.
        /// </summary>
        Gif,

        /// <summary>
        /// JPEG.
        /// </summary>
        Jpeg,

        /// <summary>
        /// JPEG 2000.
        /// </summary>
        Jpeg2000,

        /// <summary>
        /// TIFF.
        /// </summary>
        Tiff,

        /// <summary>
        /// TIFF as written by 2000T+ scanners.
        /// </summary>
        Tiff2000TPlus,

        /// <summary>
        /// IFF.
        /// </summary>
        Iff,

        /// <summary>
        /// Targa.
        /// </summary>
        Tga,

        /// <summary>
        /// PCX.
        /// </summary>
        Pcx,

        /// <summary>
        /// Photo CD.
        /// </summary>
        Pcd,

        /// <summary>
        /// PNG.
        /// </summary>
        Png,

        /// <summary>
        /// LDF.
        /// </summary>
        Ldf,
    }
}
