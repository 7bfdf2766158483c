using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server.Logic.Model
{
    /// <summary>
    /// Contains data of a scan accounting entry: one scanned file of a scan job.
    /// </summary>
    public class LantavoScanAccountingDataEntry : LantavoBaseAccountingDataEntry
    {
        /// <summary>
        /// Gets or sets the job name (the id of the job).
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the name of the scanned file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the scanned size in millimetres.
        /// </summary>
        public LantavoMillimeterSize ScanSize { get; set; }

        /// <summary>
        /// Gets or sets the resolution the scan was written with, in dpi.
        /// </summary>
        public double Resolution { get; set; }

        /// <summary>
        /// Gets or sets the group of the mailbox the scan was sent to.
        /// </summary>
        public LantavoMailboxGroup Destination { get; set; }
    }
}
