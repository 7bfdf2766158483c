namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The standard sizes of previews.
    /// </summary>
    [DataContract]
    public enum LantavoStandardPreviewSize
    {
        /// <summary>Small (128 x 96).</summary>
        [EnumMember]
        Small = 1,
        /// <summary>Medium (400 x 300).</summary>
        [EnumMember]
        Medium = 2,
        /// <summary>Large (1024 x 768).</summary>
        [EnumMember]
        Large = 3,
    }
}
