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
            Title = new LantavoFileFormatOutputProperty<string>();
            Author = new LantavoFileFormatOutputProperty<string>();
            Subject = new LantavoFileFormatOutputProperty<string>();
            Keywords = new LantavoFileFormatOutputProperty<string>();
            Comment = new LantavoFileFormatOutputProperty<string>();
            Copyright = new LantavoFileFormatOutputProperty<string>();
            UserPassword = new LantavoFileFormatOutputProperty<string>();
            OwnerPassword = new LantavoFileFormatOutputProperty<string>();
            AllowPrinting = new LantavoFileFormatOutputProperty<bool>();
            AllowModification = new LantavoFileFormatOutputProperty<bool>();
            AllowGraphicExtraction = new LantavoFileFormatOutputProperty<bool>();
            AllowAnnotationsSignatures = new LantavoFileFormatOutputProperty<bool>();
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
        /// The document title.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Title { get; set; }

        /// <summary>
        /// The document author.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Author { get; set; }

        /// <summary>
        /// The document subject.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Subject { get; set; }

        /// <summary>
        /// The document keywords.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Keywords { get; set; }

        /// <summary>
        /// The document comment.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Comment { get; set; }

        /// <summary>
        /// The copyright notice.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> Copyright { get; set; }

        /// <summary>
        /// The password that opens a PDF.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> UserPassword { get; set; }

        /// <summary>
        /// The password that lifts a PDF's restrictions.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<string> OwnerPassword { get; set; }

        /// <summary>
        /// Whether a PDF may be printed.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<bool> AllowPrinting { get; set; }

        /// <summary>
        /// Whether a PDF may be changed.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<bool> AllowModification { get; set; }

        /// <summary>
        /// Whether graphics may be copied out of a PDF.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<bool> AllowGraphicExtraction { get; set; }

        /// <summary>
        /// Whether annotations and signatures may be added to a PDF.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputProperty<bool> AllowAnnotationsSignatures { get; set; }

        /// <summary>
        /// The colour depths the file format stores: JPEG no black and white, the others every depth.
        /// </summary>
        public LantavoColorDepths ColorDepths
        {
            get
            {
                return ImageDataFormat == LantavoImageDataOutputFormat.JPEG
                    ? LantavoColorDepths.Bits8 | LantavoColorDepths.Bits24
                    : LantavoColorDepths.Bits1 | LantavoColorDepths.Bits8 | LantavoColorDepths.Bits24;
            }
        }

        /// <summary>
        /// Takes over the file format, the compressions and the document properties of <paramref name="other"/>.
        /// </summary>
        /// <param name="other">The setting to copy.</param>
        public void UpdateFrom(LantavoFileFormatOutputSetting other)
        {
            if (other == null)
            {
                return;
            }

            LantavoFileFormatOutputSetting copy = other.DeepClone();
            foreach (System.Reflection.PropertyInfo property in typeof(LantavoFileFormatOutputSetting).GetProperties())
            {
                if (property.CanWrite && property.IsDefined(typeof(DataMemberAttribute), true))
                {
                    property.SetValue(this, property.GetValue(copy));
                }
            }
        }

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
        /// The extension (without the dot) of files written in the format.
        /// </summary>
        public string DefaultExtension => GraphicsEngineIdentifier;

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
