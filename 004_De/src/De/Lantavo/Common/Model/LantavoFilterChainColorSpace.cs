namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour space a filter chain works in.
    /// </summary>
    [DataContract]
    public enum LantavoFilterChainColorSpace
    {
        /// <summary>
        /// RGB colour.
        /// </summary>
        [EnumMember]
        Rgb = 0,

        /// <summary>
        /// Same as Rgb.
        /// </summary>
        TrueColor = Rgb,

        /// <summary>
        /// Grey values.
        /// </summary>
        [EnumMember]
        Gray = 1,

        /// <summary>
        /// Same as Gray.
        /// </summary>
        Grayscale = Gray,

        /// <summary>
        /// CIE Lab colour.
        /// </summary>
        [EnumMember]
        Lab = 2,

        /// <summary>
        /// CMYK colour.
        /// </summary>
        [EnumMember]
        Cmyk = 3,

        /// <summary>
        /// Black and white.
        /// </summary>
        [EnumMember]
        Monochrome = 4,
    }
}
