using System.Runtime.Serialization;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// The file a scan wrote.
    /// </summary>
    [DataContract]
    public class LantavoScanResult
    {
        /// <summary>
        /// Whether the scan succeeded.
        /// </summary>
        [DataMember]
        public bool ScanSuccessful { get; set; }

        /// <summary>
        /// The full path of the scanned file; empty for none.
        /// </summary>
        [DataMember]
        public string FullFileName { get; set; }

        /// <summary>
        /// The size of the scanned file in bytes.
        /// </summary>
        [DataMember]
        public long FileSize { get; set; }
    }
}
