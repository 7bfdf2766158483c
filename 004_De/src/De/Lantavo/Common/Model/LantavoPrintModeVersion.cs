namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// One version of a print mode of a medium: resolutions and the parameters of dithering.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeVersion
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintModeVersion()
        {
            ColorManagementParameter = new LantavoPrintModeColorManagementParameter();
            BasicParameter = new LantavoPrintModeBasicSetting();
            CmykProcessing = new LantavoPrintModeCmykProcessing();
            Overlap = new LantavoPrintModeOverlapping();
            Dithering = new LantavoPrintModeDithering();
            ColorSeparation = new LantavoPrintModeColorSeparation();
            ImageEnhancement = -1;
        }

        /// <summary>
        /// The horizontal output resolution in dots per inch.
        /// </summary>
        [DataMember]
        public int ResolutionX { get; set; }

        /// <summary>
        /// The vertical output resolution in dots per inch.
        /// </summary>
        [DataMember]
        public int ResolutionY { get; set; }

        /// <summary>
        /// The resolution vector files are rendered at; 0 for the output resolution.
        /// </summary>
        [DataMember]
        public int RenderDpi { get; set; }

        /// <summary>
        /// The basic output.
        /// </summary>
        [DataMember]
        public LantavoPrintModeBasicSetting BasicParameter { get; set; }

        /// <summary>
        /// The CMYK processing.
        /// </summary>
        [DataMember]
        public LantavoPrintModeCmykProcessing CmykProcessing { get; set; }

        /// <summary>
        /// The overlapping of passes.
        /// </summary>
        [DataMember]
        public LantavoPrintModeOverlapping Overlap { get; set; }

        /// <summary>
        /// The dithering.
        /// </summary>
        [DataMember]
        public LantavoPrintModeDithering Dithering { get; set; }

        /// <summary>
        /// The colour separation.
        /// </summary>
        [DataMember]
        public LantavoPrintModeColorSeparation ColorSeparation { get; set; }

        /// <summary>
        /// A dither setup written by hand that replaces the settings above; empty for none.
        /// </summary>
        [DataMember]
        public string DitherParameter { get; set; }

        /// <summary>
        /// The image enhancement of the print mode; -1 for none.
        /// </summary>
        [DataMember]
        public int ImageEnhancement { get; set; }

        /// <summary>
        /// Whether the printer takes an image enhancement.
        /// </summary>
        [DataMember]
        public bool ImageEnhancementSpecified { get; set; }

        /// <summary>
        /// The name of the print mode shown to users.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The colour management of the print mode.
        /// </summary>
        [DataMember]
        public LantavoPrintModeColorManagementParameter ColorManagementParameter { get; set; }

        /// <summary>
        /// The id of the version within its print mode.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public long Id { get; set; }
    }
}
