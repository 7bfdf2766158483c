namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Sharpens or smooths an image.
    /// </summary>
    [DataContract]
    public class LantavoFilterSharpSmooth
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterSharpSmooth()
        {
        }

        /// <summary>
        /// Whether the image is sharpened, smoothed or both.
        /// </summary>
        [DataMember]
        public LantavoSharpSmoothMode Mode { get; set; }

        /// <summary>
        /// The radius of the filter in micrometres; 0 selects the simple filter.
        /// </summary>
        [DataMember]
        public double FilterRadius { get; set; }

        /// <summary>
        /// The strength of sharpening in percent.
        /// </summary>
        [DataMember]
        public double SharpValue { get; set; }

        /// <summary>
        /// The strength of smoothing in percent.
        /// </summary>
        [DataMember]
        public double SmoothValue { get; set; }

        /// <summary>
        /// Whether only the luminosity is filtered.
        /// </summary>
        [DataMember]
        public bool LuminosityOnly { get; set; }

        /// <summary>
        /// Whether the filter is steered by grey.
        /// </summary>
        [DataMember]
        public bool GreySteered { get; set; }

        /// <summary>
        /// Whether greys are treated the simple way.
        /// </summary>
        [DataMember]
        public bool SimpleGrey { get; set; }

        /// <summary>
        /// How the colour channels are treated.
        /// </summary>
        [DataMember]
        public LantavoDescreenMode DescreenMode { get; set; }

        /// <summary>
        /// How RGB values out of range are brought back.
        /// </summary>
        [DataMember]
        public LantavoClampRgb RgbClampMode { get; set; }

        /// <summary>
        /// The contrast up to which the adaptive filter smooths.
        /// </summary>
        [DataMember]
        public double AdaptiveSmoothLimit { get; set; }

        /// <summary>
        /// The contrast from which the adaptive filter sharpens.
        /// </summary>
        [DataMember]
        public double AdaptiveSharpLimit { get; set; }

        /// <summary>
        /// The strength of adaptive smoothing.
        /// </summary>
        [DataMember]
        public double AdaptiveSmoothLevel { get; set; }

        /// <summary>
        /// The strength of adaptive sharpening.
        /// </summary>
        [DataMember]
        public double AdaptiveSharpLevel { get; set; }

        /// <summary>
        /// The transfer factor of the adaptive filter.
        /// </summary>
        [DataMember]
        public double TransferFactor { get; set; }

        /// <summary>
        /// The primal transfer of the adaptive filter.
        /// </summary>
        [DataMember]
        public double PrimalTransfer { get; set; }
    }
}
