namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The dithering of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeDithering
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeDithering()
        {
            Gamma = new LantavoPrintModeGamma();
            RainbowAngle = new LantavoCmykValue();
        }

        /// <summary>
        /// The dither pattern.
        /// </summary>
        [DataMember]
        public LantavoDitheringPattern Pattern { get; set; }

        /// <summary>
        /// The gamma.
        /// </summary>
        [DataMember]
        public LantavoPrintModeGamma Gamma { get; set; }

        /// <summary>
        /// The lines per inch.
        /// </summary>
        [DataMember]
        public int Lpi { get; set; }

        /// <summary>
        /// The number of micro clusters.
        /// </summary>
        [DataMember]
        public int NumberOfMicroClusters { get; set; }

        /// <summary>
        /// The screen angle of each colorant.
        /// </summary>
        [DataMember]
        public LantavoCmykValue RainbowAngle { get; set; }

        /// <summary>
        /// Whether the CMYK linearization is in the rainbow table.
        /// </summary>
        [DataMember]
        public bool CmykLinearizationInRainbow { get; set; }

        /// <summary>
        /// Whether the clusters lie on the raster.
        /// </summary>
        [DataMember]
        public bool ClusterOnRaster { get; set; }

        /// <summary>
        /// The maximum ink in percent.
        /// </summary>
        [DataMember]
        public int InkMax { get; set; }
    }
}
