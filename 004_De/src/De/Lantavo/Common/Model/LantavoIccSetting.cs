namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour management chosen for a job area: the profiles (by their ids) and the options.
    /// </summary>
    [DataContract]
    public class LantavoIccSetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoIccSetting()
        {
            RgbInputProfileId = -1;
            CmykInputProfileId = -1;
            LabProfileId = -1;
            GreyProfileId = -1;
        }

        /// <summary>
        /// The rendering intent.
        /// </summary>
        [DataMember]
        public LantavoRenderingIntent RenderingIntent { get; set; }

        /// <summary>
        /// The id of the profile for RGB input; -1 for none.
        /// </summary>
        [DataMember]
        public long RgbInputProfileId { get; set; }

        /// <summary>
        /// Whether a profile embedded in RGB input wins.
        /// </summary>
        [DataMember]
        public bool RgbUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The id of the profile for CMYK input; -1 for none.
        /// </summary>
        [DataMember]
        public long CmykInputProfileId { get; set; }

        /// <summary>
        /// Whether a profile embedded in CMYK input wins.
        /// </summary>
        [DataMember]
        public bool CmykUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The id of the Lab profile; -1 for none.
        /// </summary>
        [DataMember]
        public long LabProfileId { get; set; }

        /// <summary>
        /// The id of the grey profile; -1 for none.
        /// </summary>
        [DataMember]
        public long GreyProfileId { get; set; }

        /// <summary>
        /// Whether the output profile is applied after rendering.
        /// </summary>
        [DataMember]
        public bool UseX3Profile { get; set; }

        /// <summary>
        /// Whether the fast colour conversion is used.
        /// </summary>
        [DataMember]
        public bool UseFastColor { get; set; }

        /// <summary>
        /// Whether device CMYK input bypasses colour management.
        /// </summary>
        [DataMember]
        public bool DisableColorManagementForDeviceCmyk { get; set; }

        /// <summary>
        /// Whether overprinting is simulated.
        /// </summary>
        [DataMember]
        public bool EnableOverprint { get; set; }
    }
}
