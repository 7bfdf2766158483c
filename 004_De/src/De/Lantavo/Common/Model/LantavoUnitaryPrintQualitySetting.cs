namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The print quality that several job areas share; what the areas do not agree on is null.
    /// </summary>
    [DataContract]
    public class LantavoUnitaryPrintQualitySetting
    {
        /// <summary>
        /// Creates the object with nothing shared.
        /// </summary>
        public LantavoUnitaryPrintQualitySetting()
        {
        }

        /// <summary>
        /// The colour space of colour management.
        /// </summary>
        [DataMember]
        public LantavoColorManagementColorSpace? ColorManagementColorSpace { get; set; }

        /// <summary>
        /// The colour management.
        /// </summary>
        [DataMember]
        public LantavoUnitaryIccSetting UnitaryIccSetting { get; set; }

        /// <summary>
        /// The filters for Lab output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainLab { get; set; }

        /// <summary>
        /// The filters for RGB output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainRgb { get; set; }

        /// <summary>
        /// The filters for grey output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainGray { get; set; }

        /// <summary>
        /// The filters for black and white output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainBlack { get; set; }
    }
}
