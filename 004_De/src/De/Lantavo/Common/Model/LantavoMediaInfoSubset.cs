namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What clients and job rules need to know of a media: its identifier, media type, order and whether it is
    /// loaded.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoSubset
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoMediaInfoSubset()
        {
            Identifier = new LantavoMediaIdentifier();
            MediaType = new LantavoMediaType();
        }

        /// <summary>
        /// The identifier of the media.
        /// </summary>
        [DataMember]
        public LantavoMediaIdentifier Identifier { get; set; }

        /// <summary>
        /// The media type of the media.
        /// </summary>
        [DataMember]
        public LantavoMediaType MediaType { get; set; }

        /// <summary>
        /// Who made the media.
        /// </summary>
        [DataMember]
        public LantavoMediaCreator Creator { get; set; }

        /// <summary>
        /// The place of the media in the lists; 0 and below for none.
        /// </summary>
        [DataMember]
        public int Order { get; set; }

        /// <summary>
        /// Whether the media is a favourite.
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Whether the media is loaded in the host printer.
        /// </summary>
        [DataMember]
        public bool IsLoaded { get; set; }
    }
}
