namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The histogram of one channel: how many pixels have each of the 256 values.
    /// </summary>
    [DataContract]
    public class LantavoHistogramChannel
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoHistogramChannel()
        {
            HistogramData = new int[256];
        }

        /// <summary>
        /// The number of pixels of each value, indexed by the value.
        /// </summary>
        [DataMember]
        public int[] HistogramData { get; set; }
    }
}
