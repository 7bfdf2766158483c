namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The colour management that several job areas share; a flag the areas do not agree on is null,
    /// an id they do not agree on is -1.
    /// </summary>
    [DataContract]
    public class LantavoUnitaryIccSetting
    {
        /// <summary>
        /// Creates the object with no profiles.
        /// </summary>
        public LantavoUnitaryIccSetting()
        {
            RgbInputProfileId = -1;
            CmykInputProfileId = -1;
        }

        /// <summary>
        /// The rendering intent; the default one if the areas do not agree.
        /// </summary>
        [DataMember]
        public LantavoRenderingIntent RenderingIntent { get; set; }

        /// <summary>
        /// Whether a profile embedded in RGB input wins.
        /// </summary>
        [DataMember]
        public bool? RgbUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The id of the profile for RGB input; -1 for none.
        /// </summary>
        [DataMember]
        public long RgbInputProfileId { get; set; }

        /// <summary>
        /// Whether a profile embedded in CMYK input wins.
        /// </summary>
        [DataMember]
        public bool? CmykUseEmbeddedProfile { get; set; }

        /// <summary>
        /// The id of the profile for CMYK input; -1 for none.
        /// </summary>
        [DataMember]
        public long CmykInputProfileId { get; set; }

        /// <summary>
        /// Whether the output profile is applied after rendering.
        /// </summary>
        [DataMember]
        public bool? UseX3Profile { get; set; }

        /// <summary>
        /// Whether the fast colour conversion is used.
        /// </summary>
        [DataMember]
        public bool? UseFastColor { get; set; }

        /// <summary>
        /// Whether device CMYK input bypasses colour management.
        /// </summary>
        [DataMember]
        public bool? DisableColorManagementForDeviceCmyk { get; set; }

        /// <summary>
        /// Whether overprinting is simulated.
        /// </summary>
        [DataMember]
        public bool? EnableOverprint { get; set; }
    }
}
