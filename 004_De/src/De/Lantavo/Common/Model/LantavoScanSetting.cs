namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How a scan is processed and written: resolution, colour mode, filters, rotation and file format.
    /// </summary>
    [DataContract]
    public class LantavoScanSetting
    {
        /// <summary>
        /// Creates the setting with the default file format.
        /// </summary>
        public LantavoScanSetting()
        {
            FileFormatOutputSetting = new LantavoFileFormatOutputSetting();
        }

        /// <summary>
        /// The resolution the scan is written at in dpi.
        /// </summary>
        [DataMember]
        public double OutputResolution { get; set; }

        /// <summary>
        /// The colour mode of the scan.
        /// </summary>
        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// The filters of a black and white or grey scan; null for none.
        /// </summary>
        [DataMember]
        public LantavoScanFilterChainMono FilterChainMono { get; set; }

        /// <summary>
        /// The filters of a colour scan; null for none.
        /// </summary>
        [DataMember]
        public LantavoScanFilterChainColor FilterChainColor { get; set; }

        /// <summary>
        /// The rotation of the scan.
        /// </summary>
        [DataMember]
        public LantavoRotation Rotation { get; set; }

        /// <summary>
        /// The file format the scan is written in.
        /// </summary>
        [DataMember]
        public LantavoFileFormatOutputSetting FileFormatOutputSetting { get; set; }

        /// <summary>
        /// The status of the scan this setting made.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses ScanStatus { get; set; }
    }
}
