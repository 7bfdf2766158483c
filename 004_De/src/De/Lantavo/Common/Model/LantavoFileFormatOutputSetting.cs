namespace De.Lantavo.Common.Model
{
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// The file format a scan is written in and the compression of its pages.
    /// </summary>
    [DataContract]
    public class LantavoFileFormatOutputSetting
    {
        /// <summary>
        /// Creates the object with uncompressed pages.
        /// </summary>
        public LantavoFileFormatOutputSetting()
        {
            FileCompressionMono = new LantavoFileCompression();
            FileCompressionGray = new LantavoFileCompression();
            FileCompressionColor = new LantavoFileCompression();
        }

        /// <summary>
        /// The file format.
        /// </summary>
        [DataMember]
        public LantavoImageDataOutputFormat ImageDataFormat { get; set; }

        /// <summary>
        /// The compression of black and white pages.
        /// </summary>
        [DataMember]
        public LantavoFileCompression FileCompressionMono { get; set; }

        /// <summary>
        /// The compression of grey pages.
        /// </summary>
        [DataMember]
        public LantavoFileCompression FileCompressionGray { get; set; }

        /// <summary>
        /// The compression of colour pages.
        /// </summary>
        [DataMember]
        public LantavoFileCompression FileCompressionColor { get; set; }

        /// <summary>
        /// The graphics engine's writer type of the file format.
        /// </summary>
        public string GraphicsEngineIdentifier
        {
            get
            {
                switch (ImageDataFormat)
                {
                    case LantavoImageDataOutputFormat.JPEG:
                        return "jpg";
                    case LantavoImageDataOutputFormat.TIFF:
                        return "tif";
                    default:
                        return "pdf";
                }
            }
        }

        /// <summary>
        /// The kind of page a scan in the given colour mode gives.
        /// </summary>
        /// <param name="colorMode">The colour mode of the scan.</param>
        /// <returns>The kind of page.</returns>
        public static LantavoOutputColorType Convert(LantavoColorMode colorMode)
        {
            switch (colorMode)
            {
                case LantavoColorMode.Rgb24ColorMode:
                    return LantavoOutputColorType.Color;
                case LantavoColorMode.BlackAndWhiteColorMode:
                    return LantavoOutputColorType.Gray;
                default:
                    return LantavoOutputColorType.Mono;
            }
        }

        /// <summary>
        /// The writer parameters of a page of the given kind: its compression, and for PDF/A the
        /// archive flag.
        /// </summary>
        /// <param name="colorType">The kind of page.</param>
        /// <returns>The writer parameters, each with a trailing space.</returns>
        public string GetGraphicsEngineParameter(LantavoOutputColorType colorType)
        {
            LantavoFileCompression compression = colorType == LantavoOutputColorType.Color ? FileCompressionColor
                : colorType == LantavoOutputColorType.Gray ? FileCompressionGray : FileCompressionMono;
            string parameter = " /compression=" + compression.Method.ToString().ToLowerInvariant() + " ";
            if (compression.Method == LantavoFileCompressionMethod.HighQuality)
            {
                parameter += "/quality=" + compression.Value.ToString(CultureInfo.InvariantCulture) + " ";
            }

            if (ImageDataFormat == LantavoImageDataOutputFormat.PDFA)
            {
                parameter += "/pdfa=Y ";
            }

            return parameter;
        }
    }
}
