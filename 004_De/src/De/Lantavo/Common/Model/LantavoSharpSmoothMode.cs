namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The mode of the sharpen and smooth filter.
    /// </summary>
    [DataContract]
    public enum LantavoSharpSmoothMode
    {
        /// <summary>
        /// No filter.
        /// </summary>
        [EnumMember]
        Off = 0,

        /// <summary>
        /// Sharpen.
        /// </summary>
        [EnumMember]
        Sharpen = 1,

        /// <summary>
        /// Same as Sharpen.
        /// </summary>
        Sharp = Sharpen,

        /// <summary>
        /// Smooth.
        /// </summary>
        [EnumMember]
        Smooth = 2,

        /// <summary>
        /// Adaptive sharpen and smooth.
        /// </summary>
        [EnumMember]
        Adaptive = 3,

        /// <summary>
        /// Same as Adaptive.
        /// </summary>
        SmartSmooth = Adaptive,
    }
}
