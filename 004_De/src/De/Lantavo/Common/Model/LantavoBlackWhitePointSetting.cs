namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// One point (black or white) of a black and white point filter: its value, or how it is found from the image.
    /// </summary>
    [DataContract]
    public class LantavoBlackWhitePointSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoBlackWhitePointSetting()
        {
            Value = new LantavoColorQuad(-1, -1, -1, 0);
        }

        /// <summary>
        /// Whether the point is calculated from the histogram of the image.
        /// </summary>
        [DataMember]
        public bool IsAdaptive { get; set; }

        /// <summary>
        /// The value of the point, one per channel; a negative first channel means that the point is not set.
        /// </summary>
        [DataMember]
        public LantavoColorQuad Value { get; set; }

        /// <summary>
        /// Whether the point keeps its own colour; otherwise the first channel applies to all channels.
        /// </summary>
        [DataMember]
        public bool IsColorized { get; set; }

        /// <summary>
        /// The share of the image, in per mille, that an adaptive point cuts off.
        /// </summary>
        [DataMember]
        public double Fraction { get; set; }
    }
}
