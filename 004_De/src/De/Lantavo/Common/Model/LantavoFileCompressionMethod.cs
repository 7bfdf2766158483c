namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How the pages of an output file are compressed.
    /// </summary>
    [DataContract]
    public enum LantavoFileCompressionMethod
    {
        /// <summary>
        /// Uncompressed.
        /// </summary>
        [EnumMember]
        None,

        /// <summary>
        /// Lossy, at a quality value.
        /// </summary>
        [EnumMember]
        HighQuality,

        /// <summary>
        /// CCITT group 4 (black and white).
        /// </summary>
        [EnumMember]
        Group4,

        /// <summary>
        /// LZW.
        /// </summary>
        [EnumMember]
        LZW,

        /// <summary>
        /// Run length.
        /// </summary>
        [EnumMember]
        RLE,
    }
}
