using System.Runtime.Serialization;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// What the active scanner is and can do.
    /// </summary>
    [DataContract]
    public class LantavoScannerInformation
    {
        /// <summary>
        /// The scanner's name.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// The scanner's colour depth in bits.
        /// </summary>
        [DataMember]
        public int ColorDepths { get; set; }

        /// <summary>
        /// Whether the scanner detects the paper size itself (it has no list of widths).
        /// </summary>
        [DataMember]
        public bool IsAdvancedPaperSizeDetectionSystem { get; set; }

        /// <summary>
        /// The longest sheet in mm.
        /// </summary>
        [DataMember]
        public double MaximumLength { get; set; }

        /// <summary>
        /// The widest sheet in mm.
        /// </summary>
        [DataMember]
        public double MaximumWidth { get; set; }

        /// <summary>
        /// The scanner's firmware version.
        /// </summary>
        [DataMember]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// The scanner's serial number.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
