namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Turns a grey image into black and white with a threshold that adapts to the neighbourhood of each pixel.
    /// </summary>
    [DataContract]
    public class LantavoFilterAutoThreshold
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterAutoThreshold()
        {
        }

        /// <summary>
        /// Whether the filter is on.
        /// </summary>
        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// The radius of the neighbourhood.
        /// </summary>
        [DataMember]
        public double Radius { get; set; }

        /// <summary>
        /// Whether the radius is given in pixels; otherwise in millimetres.
        /// </summary>
        [DataMember]
        public bool RadiusIsPixel { get; set; }

        /// <summary>
        /// The grey value below which a pixel is always black.
        /// </summary>
        [DataMember]
        public double ChopBlack { get; set; }

        /// <summary>
        /// The grey value above which a pixel is always white.
        /// </summary>
        [DataMember]
        public double ChopWhite { get; set; }

        /// <summary>
        /// The brightest grey that may still become black.
        /// </summary>
        [DataMember]
        public double MaximumBlack { get; set; }

        /// <summary>
        /// The darkest grey that may still become white.
        /// </summary>
        [DataMember]
        public double MinimumWhite { get; set; }

        /// <summary>
        /// The offset added to the threshold.
        /// </summary>
        [DataMember]
        public double Offset { get; set; }

        /// <summary>
        /// The contrast factor of the threshold.
        /// </summary>
        [DataMember]
        public double DifferenceFactor { get; set; }
    }
}
