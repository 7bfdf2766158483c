namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The medium loaded in a feeder.
    /// </summary>
    [DataContract]
    public class LantavoLoadedMedia
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoLoadedMedia()
        {
            RemainingPaper = new LantavoRemainingPaperBidi();
            MediaIdBidi = new LantavoMediaIdBidi();
            MediaTypeBidi = new LantavoMediaTypeBidi();
            MediaSize = new LantavoMediaSize();
        }

        /// <summary>
        /// The medium as the printer reports it.
        /// </summary>
        [DataMember]
        public LantavoMediaIdBidi MediaIdBidi { get; set; }

        /// <summary>
        /// The size of the medium.
        /// </summary>
        [DataMember]
        public LantavoMediaSize MediaSize { get; set; }

        /// <summary>
        /// How much of the medium is left.
        /// </summary>
        [DataMember]
        public LantavoRemainingPaperBidi RemainingPaper { get; set; }

        /// <summary>
        /// The media type the printer reports for the loaded media.
        /// </summary>
        [DataMember]
        public LantavoMediaTypeBidi MediaTypeBidi { get; set; }

        /// <summary>
        /// Sets the media id to the first of the given media whose media type is the loaded media type; leaves it
        /// as it is when none is.
        /// </summary>
        /// <param name="mediaInfoSubsets">The media the printer can print on.</param>
        public void AdjustMediaId(IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            LantavoMediaInfoSubset match = mediaInfoSubsets?.FirstOrDefault(x => string.Equals(x.MediaType?.MediaTypeParameter, MediaTypeBidi?.MediaTypeParameter));
            if (match != null)
            {
                MediaIdBidi.MediaId = match.Identifier.GetMediaIdAsString();
            }
        }
    }
}
