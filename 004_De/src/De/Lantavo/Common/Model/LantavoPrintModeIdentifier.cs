namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Names a print mode of a media: the media, the print mode and its version, and the print-mode tag it was chosen by.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeIdentifier
    {
        /// <summary>
        /// Creates an identifier that names no print mode.
        /// </summary>
        public LantavoPrintModeIdentifier()
        {
            MediaGroupId = -1;
            MediaId = -1;
            MediaVersionId = -1;
            PrintModeId = -1;
            PrintModeVersionId = -1;
            TagType = LantavoTagType.Default;
        }

        /// <summary>
        /// The id of the media group; -1 for none.
        /// </summary>
        [DataMember]
        public long MediaGroupId { get; set; }

        /// <summary>
        /// The id of the media; -1 for none.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }

        /// <summary>
        /// The id of the media version; -1 for none.
        /// </summary>
        [DataMember]
        public long MediaVersionId { get; set; }

        /// <summary>
        /// The id of the print mode; -1 while the mode is given only by its tag.
        /// </summary>
        [DataMember]
        public long PrintModeId { get; set; }

        /// <summary>
        /// The id of the print mode version; -1 for none.
        /// </summary>
        [DataMember]
        public long PrintModeVersionId { get; set; }

        /// <summary>
        /// The id of the print-mode tag the mode was chosen by.
        /// </summary>
        [DataMember]
        public int TagId { get; set; }

        /// <summary>
        /// Whether the mode was chosen directly (<see cref="LantavoTagType.Default"/>) or by a system or user tag.
        /// </summary>
        [DataMember]
        public LantavoTagType TagType { get; set; }

        /// <summary>
        /// Takes over every value of <paramref name="other"/>.
        /// </summary>
        public void UpdateFrom(LantavoPrintModeIdentifier other)
        {
            if (other == null)
            {
                return;
            }

            MediaGroupId = other.MediaGroupId;
            MediaId = other.MediaId;
            MediaVersionId = other.MediaVersionId;
            PrintModeId = other.PrintModeId;
            PrintModeVersionId = other.PrintModeVersionId;
            TagId = other.TagId;
            TagType = other.TagType;
        }

        /// <summary>
        /// Tells whether another identifier names the same print mode version of the same media version.
        /// </summary>
        /// <param name="other">The other identifier.</param>
        public bool IsSamePrintMode(LantavoPrintModeIdentifier other)
        {
            return other != null && MediaGroupId == other.MediaGroupId && MediaId == other.MediaId && MediaVersionId == other.MediaVersionId
                && PrintModeId == other.PrintModeId && PrintModeVersionId == other.PrintModeVersionId;
        }
    }
}
