namespace De.Lantavo.Common.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The status a scanner reports.
    /// </summary>
    [DataContract]
    public class LantavoScannerStatus
    {
        /// <summary>
        /// The firmware version of the scanner.
        /// </summary>
        [DataMember]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// The serial number of the scanner.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
