namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The smallest feature kept when PostScript is rendered in black and white.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptMinFeatureSize
    {
        /// <summary>
        /// Not enhanced.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// One pixel.
        /// </summary>
        [EnumMember]
        Pixel1 = 1,

        /// <summary>
        /// Same as Pixel1.
        /// </summary>
        Size1 = Pixel1,

        /// <summary>
        /// Two pixels.
        /// </summary>
        [EnumMember]
        Pixel2 = 2,

        /// <summary>
        /// Three pixels.
        /// </summary>
        [EnumMember]
        Pixel3 = 3,

        /// <summary>
        /// Same as Pixel3.
        /// </summary>
        Size3 = Pixel3,
    }
}
