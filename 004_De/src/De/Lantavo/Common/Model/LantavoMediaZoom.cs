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
        /// Creates the object for no media, without zoom (factor 1).
        /// </summary>
        public LantavoMediaZoom()
        {
            ZoomX = 1d;
            ZoomY = 1d;
        }

        /// <summary>
        /// Creates the object for a media.
        /// </summary>
        /// <param name="mediaId">The id of the media.</param>
        public LantavoMediaZoom(long mediaId)
            : this()
        {
            MediaId = mediaId;
        }

        /// <summary>
        /// The id of the media.
        /// </summary>
        [DataMember]
        public long MediaId { get; set; }

        /// <summary>
        /// The additional scale factor across the media.
        /// </summary>
        [DataMember]
        public double ZoomX { get; set; }

        /// <summary>
        /// The additional scale factor along the media.
        /// </summary>
        [DataMember]
        public double ZoomY { get; set; }
    }
}
