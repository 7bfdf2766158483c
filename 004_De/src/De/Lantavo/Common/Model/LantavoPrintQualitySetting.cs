namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The print quality of a job area: colour mode, colour management and the filter chain of each colour space.
    /// </summary>
    [DataContract]
    public class LantavoPrintQualitySetting
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrintQualitySetting()
        {
        }

        /// <summary>
        /// The colour mode.
        /// </summary>
        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// The colour space of colour management.
        /// </summary>
        [DataMember]
        public LantavoColorManagementColorSpace ColorManagementColorSpace { get; set; }

        /// <summary>
        /// The colour management.
        /// </summary>
        [DataMember]
        public LantavoIccSetting IccSetting { get; set; }

        /// <summary>
        /// The filters for RGB output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainRgb { get; set; }

        /// <summary>
        /// The filters for Lab output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainLab { get; set; }

        /// <summary>
        /// The filters for CMYK output.
        /// </summary>
        [DataMember]
        public LantavoFilterChain FilterChainCmyk { get; set; }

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

        /// <summary>
        /// Sets the colour management and every filter chain to new ones in their default state.
        /// </summary>
        public void CreateFilters()
        {
            IccSetting = new LantavoIccSetting();
            FilterChainRgb = new LantavoFilterChain();
            FilterChainLab = new LantavoFilterChain();
            FilterChainCmyk = new LantavoFilterChain();
            FilterChainGray = new LantavoFilterChain();
            FilterChainBlack = new LantavoFilterChain();
        }
    }
}
