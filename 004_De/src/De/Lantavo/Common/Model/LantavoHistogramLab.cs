namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The histogram of a page in Lab (a and b shifted by 128).
    /// </summary>
    [DataContract]
    public class LantavoHistogramLab : LantavoHistogram
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoHistogramLab()
        {
            LChannel = new LantavoHistogramChannel();
            AChannel = new LantavoHistogramChannel();
            BChannel = new LantavoHistogramChannel();
        }

        /// <summary>
        /// The lightness.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel LChannel { get; set; }

        /// <summary>
        /// The a channel.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel AChannel { get; set; }

        /// <summary>
        /// The b channel.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel BChannel { get; set; }
    }
}
