namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A favourite media of the host printer offered in the zoom settings.
    /// </summary>
    [DataContract]
    public class LantavoMediaZoom
    {
        /// <summary>
        /// Creates the object for no media.
        /// </summary>
        public LantavoMediaZoom()
        {
        }

        /// <summary>
        /// Creates the object for a media.
        /// </summary>
        /// <param name="mediaId">The id of the media.</param>
        public LantavoMediaZoom(long mediaId)
        {
            MediaId = mediaId;
        }

        /// <summary>
        /// The id of the media.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }
    }
}
