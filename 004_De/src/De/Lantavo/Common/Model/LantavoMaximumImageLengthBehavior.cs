namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What happens to an image longer than the maximum image length.
    /// </summary>
    [DataContract]
    public enum LantavoMaximumImageLengthBehavior
    {
        /// <summary>The image is cut at the maximum length.</summary>
        [EnumMember]
        Cut = 0,
        /// <summary>The image is scaled down to the maximum length.</summary>
        [EnumMember]
        Minimize = 1,
    }
}
