namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Where the text of a stamp stands relative to its image.
    /// </summary>
    [DataContract]
    public enum LantavoTextImagePlacement
    {
        /// <summary>
        /// Text left of the image.
        /// </summary>
        [EnumMember]
        TextLeftImage,

        /// <summary>
        /// Text right of the image.
        /// </summary>
        [EnumMember]
        TextRightImage,

        /// <summary>
        /// Text above the image.
        /// </summary>
        [EnumMember]
        TextOverImage,

        /// <summary>
        /// Text below the image.
        /// </summary>
        [EnumMember]
        TextUnderImage,

        /// <summary>
        /// Same as TextUnderImage.
        /// </summary>
        TextBottomImageTop = TextUnderImage,

        /// <summary>
        /// Text over the image.
        /// </summary>
        [EnumMember]
        TextSuperimposingImage,
    }
}
