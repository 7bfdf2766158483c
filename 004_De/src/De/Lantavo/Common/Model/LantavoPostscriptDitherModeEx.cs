namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The dither mode of PostScript and PDF rendered in black and white.
    /// </summary>
    [DataContract]
    public enum LantavoPostscriptDitherModeEx
    {
        /// <summary>
        /// No dither mode is set.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Threshold.
        /// </summary>
        [EnumMember]
        ThresholdNew = 1,

        /// <summary>
        /// Same as ThresholdNew.
        /// </summary>
        Mode1 = ThresholdNew,

        /// <summary>
        /// Non clustered dots.
        /// </summary>
        [EnumMember]
        NonClusteredDot = 2,

        /// <summary>
        /// Clustered dots.
        /// </summary>
        [EnumMember]
        ClusteredDot = 3,

        /// <summary>
        /// White noise.
        /// </summary>
        [EnumMember]
        WhiteNoise = 4,

        /// <summary>
        /// Same as WhiteNoise.
        /// </summary>
        Mode4 = WhiteNoise,

        /// <summary>
        /// Blue noise.
        /// </summary>
        [EnumMember]
        BlueNoise = 5,

        /// <summary>
        /// Dot diffusion.
        /// </summary>
        [EnumMember]
        DotDiffusion = 6,

        /// <summary>
        /// Draft.
        /// </summary>
        [EnumMember]
        SpectoDraft = 7,
    }
}
