namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The histogram of a page in RGB.
    /// </summary>
    [DataContract]
    public class LantavoHistogramRgb : LantavoHistogram
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoHistogramRgb()
        {
            RedChannel = new LantavoHistogramChannel();
            GreenChannel = new LantavoHistogramChannel();
            BlueChannel = new LantavoHistogramChannel();
        }

        /// <summary>
        /// The red channel.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel RedChannel { get; set; }

        /// <summary>
        /// The green channel.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel GreenChannel { get; set; }

        /// <summary>
        /// The blue channel.
        /// </summary>
        [DataMember]
        public LantavoHistogramChannel BlueChannel { get; set; }
    }
}
