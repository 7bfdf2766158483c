namespace De.Lantavo.Common.Model
{
    using System;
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
        public int Id { get; set; }

        /// <summary>
        /// Whether this is the version of its print mode in use.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool IsActive { get; set; }

        /// <summary>
        /// Whether the version was calibrated (an ICC file was made for it).
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool IsCalibrated { get; set; }

        /// <summary>
        /// When the version was made.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Tells whether another version prints with the same settings: resolutions, dither and render settings
        /// and the parameters of the print mode, and, when asked, the colour management too. Id, name, state and
        /// dates do not count.
        /// </summary>
        /// <param name="other">The other version.</param>
        /// <param name="compareColorManagement">Whether the colour management parameters count.</param>
        public bool HasSameSetting(LantavoPrintModeVersion other, bool compareColorManagement)
        {
            return other != null
                && ResolutionX == other.ResolutionX && ResolutionY == other.ResolutionY && RenderDpi == other.RenderDpi
                && DitherParameter == other.DitherParameter && ImageEnhancement == other.ImageEnhancement
                && SameContent(BasicParameter, other.BasicParameter) && SameContent(CmykProcessing, other.CmykProcessing)
                && SameContent(Overlap, other.Overlap) && SameContent(Dithering, other.Dithering)
                && SameContent(ColorSeparation, other.ColorSeparation)
                && (!compareColorManagement || SameContent(ColorManagementParameter, other.ColorManagementParameter));
        }

        private static bool SameContent<T>(T first, T second)
            where T : class
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            var serializer = new DataContractSerializer(typeof(T));
            using (var firstStream = new System.IO.MemoryStream())
            using (var secondStream = new System.IO.MemoryStream())
            {
                serializer.WriteObject(firstStream, first);
                serializer.WriteObject(secondStream, second);
                return System.Linq.Enumerable.SequenceEqual(firstStream.ToArray(), secondStream.ToArray());
            }
        }
    }
}
