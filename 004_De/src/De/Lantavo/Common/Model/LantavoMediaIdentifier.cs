namespace De.Lantavo.Common.Model
{
    using System.Globalization;
    using System.Runtime.Serialization;

    /// <summary>
    /// Names a media: its group, id and version, the colorant it is meant for, and the tag it was chosen by.
    /// </summary>
    [DataContract]
    public class LantavoMediaIdentifier
    {
        /// <summary>
        /// Creates an identifier that names no media.
        /// </summary>
        public LantavoMediaIdentifier()
        {
            MediaGroupId = -1;
            MediaId = -1;
            MediaVersionId = -1;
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
        /// The colorant the media is meant for.
        /// </summary>
        [DataMember]
        public LantavoColorantColor ColorantType { get; set; }

        /// <summary>
        /// The id of the media tag the media was chosen by.
        /// </summary>
        [DataMember]
        public int TagId { get; set; }

        /// <summary>
        /// Whether the media was chosen directly (<see cref="LantavoTagType.Default"/>) or by a system or user tag.
        /// </summary>
        [DataMember]
        public LantavoTagType TagType { get; set; }

        /// <summary>
        /// The media id as the printer reports it for a loaded media.
        /// </summary>
        public string GetMediaIdAsString()
        {
            return MediaId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes over every value of <paramref name="other"/>.
        /// </summary>
        public void UpdateFrom(LantavoMediaIdentifier other)
        {
            if (other == null)
            {
                return;
            }

            MediaGroupId = other.MediaGroupId;
            MediaId = other.MediaId;
            MediaVersionId = other.MediaVersionId;
            ColorantType = other.ColorantType;
            TagId = other.TagId;
            TagType = other.TagType;
        }

        /// <summary>
        /// Whether <paramref name="other"/> names the same media for the same colorant.
        /// </summary>
        /// <param name="other">The identifier to compare with.</param>
        /// <param name="compareTag">Whether the tag the media was chosen by must match too.</param>
        public bool ValueEquals(LantavoMediaIdentifier other, bool compareTag)
        {
            return other != null
                && MediaGroupId == other.MediaGroupId
                && MediaId == other.MediaId
                && MediaVersionId == other.MediaVersionId
                && ColorantType == other.ColorantType
                && (!compareTag || (TagId == other.TagId && TagType == other.TagType));
        }

        /// <summary>
        /// Tells whether another identifier names the same media (media group and media id).
        /// </summary>
        /// <param name="other">The other identifier.</param>
        public bool IsSameMedia(LantavoMediaIdentifier other)
        {
            return other != null && MediaGroupId == other.MediaGroupId && MediaId == other.MediaId;
        }
    }
}
