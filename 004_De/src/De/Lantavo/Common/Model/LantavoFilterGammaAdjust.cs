namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Adjusts gamma, brightness, contrast and saturation of an image.
    /// </summary>
    [DataContract]
    public class LantavoFilterGammaAdjust
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoFilterGammaAdjust()
        {
            Gamma = new LantavoColorQuad(1, 1, 1, 1);
            Saturation = new LantavoLabSaturation();
        }

        /// <summary>
        /// The gamma of each channel; 1 leaves it unchanged.
        /// </summary>
        [DataMember]
        public LantavoColorQuad Gamma { get; set; }

        /// <summary>
        /// Whether the gamma values apply to cyan, magenta and yellow.
        /// </summary>
        [DataMember]
        public bool GammaIsCmy { get; set; }

        /// <summary>
        /// The brightness adjustment; 0 leaves it unchanged.
        /// </summary>
        [DataMember]
        public double Brightness { get; set; }

        /// <summary>
        /// The adjustment along the green to red axis.
        /// </summary>
        [DataMember]
        public double GammaGreenRed { get; set; }

        /// <summary>
        /// The adjustment along the blue to yellow axis.
        /// </summary>
        [DataMember]
        public double GammaBlueYellow { get; set; }

        /// <summary>
        /// The contrast adjustment; 0 leaves it unchanged.
        /// </summary>
        [DataMember]
        public int Contrast { get; set; }

        /// <summary>
        /// The saturation of the a and b channels.
        /// </summary>
        [DataMember]
        public LantavoLabSaturation Saturation { get; set; }
    }
}
