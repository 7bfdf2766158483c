namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The ICC rendering intent.
    /// </summary>
    [DataContract]
    public enum LantavoRenderingIntent
    {
        /// <summary>
        /// No intent is set.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Perceptual.
        /// </summary>
        [EnumMember]
        Perceptual = 1,

        /// <summary>
        /// Same as Perceptual.
        /// </summary>
        Color = Perceptual,

        /// <summary>
        /// Relative colorimetric.
        /// </summary>
        [EnumMember]
        Relative = 2,

        /// <summary>
        /// Saturation.
        /// </summary>
        [EnumMember]
        Saturation = 3,

        /// <summary>
        /// Absolute colorimetric.
        /// </summary>
        [EnumMember]
        Absolute = 4,

        /// <summary>
        /// Same as Absolute.
        /// </summary>
        AbsoluteColometric = Absolute,
    }
}
