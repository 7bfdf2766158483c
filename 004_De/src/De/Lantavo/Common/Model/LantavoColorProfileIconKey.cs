namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The icon shown for a colour profile.
    /// </summary>
    [DataContract]
    public enum LantavoColorProfileIconKey
    {
        /// <summary>No icon.</summary>
        [EnumMember]
        None = 0,
        /// <summary>The RGB icon.</summary>
        [EnumMember]
        SRGB = 1,
        /// <summary>The CMYK icon.</summary>
        [EnumMember]
        CMYK = 2,
    }
}
