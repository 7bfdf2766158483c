namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether a page is mirrored.
    /// </summary>
    [DataContract]
    public enum LantavoMirroring
    {
        /// <summary>
        /// Not mirrored.
        /// </summary>
        [EnumMember]
        Automatic = 0,

        /// <summary>
        /// Same as Automatic.
        /// </summary>
        Disabled = Automatic,

        /// <summary>
        /// Same as Automatic.
        /// </summary>
        Normal = Automatic,

        /// <summary>
        /// Always mirrored.
        /// </summary>
        [EnumMember]
        FixedMirror = 1,
    }
}
