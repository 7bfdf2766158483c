namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a stamp is merged into the page.
    /// </summary>
    [DataContract]
    public enum LantavoStampMergingMethod
    {
        /// <summary>
        /// Only the text and image are drawn.
        /// </summary>
        [EnumMember]
        TransparentText = 0,

        /// <summary>
        /// Same as TransparentText.
        /// </summary>
        Opaque = TransparentText,

        /// <summary>
        /// White parts of the stamp cover the page.
        /// </summary>
        [EnumMember]
        NoTransparency = 1,
    }
}
