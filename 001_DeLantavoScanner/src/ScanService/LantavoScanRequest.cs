using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.ScanService
{
    /// <summary>
    /// A request for one scan.
    /// </summary>
    [DataContract]
    public class LantavoScanRequest
    {
        /// <summary>
        /// The colour mode asked for; a colour scan resets the scanner before and after it.
        /// </summary>
        [DataMember]
        public LantavoColorMode ColorMode { get; set; }

        /// <summary>
        /// Whether the scan is a preview only, which writes no file.
        /// </summary>
        [DataMember]
        public bool IsPreviewScan { get; set; }
    }
}
