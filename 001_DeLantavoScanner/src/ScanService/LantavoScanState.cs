using System.Runtime.Serialization;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// The states a scan goes through.
    /// </summary>
    [DataContract]
    public enum LantavoScanState
    {
        /// <summary>
        /// No scan; a request may be given.
        /// </summary>
        [EnumMember]
        Idle = 0,

        /// <summary>
        /// A scan is requested and waits for the scanner's image format.
        /// </summary>
        [EnumMember]
        ScanRequested = 1,

        /// <summary>
        /// The scanner sends the rows.
        /// </summary>
        [EnumMember]
        ScanRunning = 2,

        /// <summary>
        /// The scan ended normally.
        /// </summary>
        [EnumMember]
        ScanFinished = 3,

        /// <summary>
        /// The scan failed.
        /// </summary>
        [EnumMember]
        ScanError = 4,
    }
}
