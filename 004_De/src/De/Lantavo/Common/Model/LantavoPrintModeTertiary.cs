namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The tertiary (black generation) part of the colour separation of a print mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeTertiary
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeTertiary()
        {
            Width = new LantavoBlackColorValue();
            ShiftStartBlackOnly = new LantavoBlackColorValue();
            ShiftStart = new LantavoBlackColorValue();
            WeightingFunctionExponent = new LantavoBlackColorValue();
            CymkGrayLimitBlackOnly = new LantavoCmykValue();
            CmykBlackEnlarge = new LantavoCmykValue();
        }

        /// <summary>
        /// The width of the tertiary area.
        /// </summary>
        [DataMember]
        public LantavoBlackColorValue Width { get; set; }

        /// <summary>
        /// Whether the extended tertiary is on.
        /// </summary>
        [DataMember]
        public bool ExtendedActive { get; set; }

        /// <summary>
        /// The shifted start where only black is printed.
        /// </summary>
        [DataMember]
        public LantavoBlackColorValue ShiftStartBlackOnly { get; set; }

        /// <summary>
        /// The shifted start.
        /// </summary>
        [DataMember]
        public LantavoBlackColorValue ShiftStart { get; set; }

        /// <summary>
        /// The exponent of the weighting function.
        /// </summary>
        [DataMember]
        public LantavoBlackColorValue WeightingFunctionExponent { get; set; }

        /// <summary>
        /// The start of the tertiary area.
        /// </summary>
        [DataMember]
        public double Start { get; set; }

        /// <summary>
        /// The end of the tertiary area.
        /// </summary>
        [DataMember]
        public double Stop { get; set; }

        /// <summary>
        /// The limits of the colorants in grey where only black is printed.
        /// </summary>
        [DataMember]
        public LantavoCmykValue CymkGrayLimitBlackOnly { get; set; }

        /// <summary>
        /// The enlargement of the colorants in black.
        /// </summary>
        [DataMember]
        public LantavoCmykValue CmykBlackEnlarge { get; set; }
    }
}
