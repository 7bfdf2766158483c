namespace De.Lantavo.Common.Model
{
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
    }
}
