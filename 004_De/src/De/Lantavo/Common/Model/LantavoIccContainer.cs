namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour management of one engine call: the colour space, the ICC profile files and the rendering options.
    /// </summary>
    [DataContract]
    public class LantavoIccContainer
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoIccContainer()
        {
        }

        /// <summary>
        /// Whether colour management is on.
        /// </summary>
        [DataMember]
        public bool UseIcc { get; set; }

        /// <summary>
        /// The colour space the data is managed in.
        /// </summary>
        [DataMember]
        public LantavoColorManagementColorSpace ColorSpace { get; set; }

        /// <summary>
        /// The output colour space when the data is not converted to Lab.
        /// </summary>
        [DataMember]
        public LantavoColorManagementColorSpace FallbackOutputColorSpace { get; set; }

        /// <summary>
        /// The rendering intent.
        /// </summary>
        [DataMember]
        public LantavoRenderingIntent RenderingIntent { get; set; }

        /// <summary>
        /// The profile file for RGB input.
        /// </summary>
        [DataMember]
        public string RgbInputIccProfileFileName { get; set; }

        /// <summary>
        /// Whether a profile embedded in RGB input wins over the file.
        /// </summary>
        [DataMember]
        public bool RgbUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The profile file for CMYK input.
        /// </summary>
        [DataMember]
        public string CmykInputIccProfileFileName { get; set; }

        /// <summary>
        /// Whether a profile embedded in CMYK input wins over the file.
        /// </summary>
        [DataMember]
        public bool CmykUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The profile file extracted from the input file; empty for none.
        /// </summary>
        [DataMember]
        public string ExtractedIccProfileFileName { get; set; }

        /// <summary>
        /// The profile file of the scanner; empty for none.
        /// </summary>
        [DataMember]
        public string ScannerIcc { get; set; }

        /// <summary>
        /// The profile file of the output device.
        /// </summary>
        [DataMember]
        public string OutputProfile { get; set; }

        /// <summary>
        /// Whether greys are kept neutral.
        /// </summary>
        [DataMember]
        public bool CompensateGrey { get; set; }

        /// <summary>
        /// Whether the darkest black of the output is searched.
        /// </summary>
        [DataMember]
        public bool FindDarkestBlack { get; set; }

        /// <summary>
        /// Whether pure black is kept.
        /// </summary>
        [DataMember]
        public bool KeepBlack { get; set; }

        /// <summary>
        /// Whether device CMYK input bypasses colour management.
        /// </summary>
        [DataMember]
        public bool DisableColorManagementForDeviceCmyk { get; set; }

        /// <summary>
        /// Whether overprinting of spot colours is simulated.
        /// </summary>
        [DataMember]
        public bool EnableOverprint { get; set; }

        /// <summary>
        /// Whether the fast colour conversion is used.
        /// </summary>
        [DataMember]
        public bool UseFastColor { get; set; }

        /// <summary>
        /// Whether the output profile is applied after rendering (as for PDF/X-3).
        /// </summary>
        [DataMember]
        public bool UseX3Profile { get; set; }
    }
}
