namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The file format a scan is written in.
    /// </summary>
    [DataContract]
    public enum LantavoImageDataOutputFormat
    {
        /// <summary>
        /// JPEG.
        /// </summary>
        [EnumMember]
        JPEG,

        /// <summary>
        /// TIFF.
        /// </summary>
        [EnumMember]
        TIFF,

        /// <summary>
        /// PDF.
        /// </summary>
        [EnumMember]
        PDF,

        /// <summary>
        /// PDF/A.
        /// </summary>
        [EnumMember]
        PDFA,
    }
}
