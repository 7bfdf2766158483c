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
            ScanSize = new LantavoMillimeterSize();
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

        /// <summary>
        /// The id of the stamp preset put on the scan.
        /// </summary>
        [DataMember]
        public int StampId { get; set; }

        /// <summary>
        /// The label above the scan.
        /// </summary>
        [DataMember]
        public string TopLabel { get; set; }

        /// <summary>
        /// The size of the scanned area.
        /// </summary>
        [DataMember]
        public LantavoMillimeterSize ScanSize { get; set; }

        /// <summary>
        /// The e-mail address the scan is sent to.
        /// </summary>
        [DataMember]
        public string RecipientEmail { get; set; }

        /// <summary>
        /// The name of the output file, without its extension.
        /// </summary>
        [DataMember]
        public string FileName { get; set; }

        /// <summary>
        /// The folder in the mailbox the output file is uploaded to.
        /// </summary>
        [DataMember]
        public string FileDestinationFolder { get; set; }

        /// <summary>
        /// The id of the mailbox the output file is uploaded to; 0 for no upload.
        /// </summary>
        [DataMember]
        public int FileMailboxId { get; set; }

        /// <summary>
        /// Whether the scans are written into one file of several pages.
        /// </summary>
        [DataMember]
        public bool DoMultipage { get; set; }

        /// <summary>
        /// Whether the file name is numbered on instead of overwriting a file of the same name.
        /// </summary>
        [DataMember]
        public bool DoIncrementFileName { get; set; }
        /// <summary>
        /// How the scanner cuts the scanned sheet.
        /// </summary>
        [DataMember]
        public LantavoCutMode ScanMode { get; set; }

        /// <summary>
        /// Whether the scanner finds the height of the original itself.
        /// </summary>
        [DataMember]
        public bool AutomaticHeight { get; set; }

        /// <summary>
        /// Whether the scanner finds the width of the original itself.
        /// </summary>
        [DataMember]
        public bool AutomaticWidth { get; set; }

        /// <summary>
        /// Whether a skewed scan is straightened.
        /// </summary>
        [DataMember]
        public bool DoDeskew { get; set; }

        /// <summary>
        /// Whether the scan is inverted.
        /// </summary>
        [DataMember]
        public bool DoInvert { get; set; }

        /// <summary>
        /// Whether specks are removed from the scan.
        /// </summary>
        [DataMember]
        public bool DoDespeckle { get; set; }

        /// <summary>
        /// How the scan is mirrored.
        /// </summary>
        [DataMember]
        public LantavoMirroring Mirroring { get; set; }

        /// <summary>
        /// The factor the scan is scaled by.
        /// </summary>
        [DataMember]
        public double ScalingFactor { get; set; }
    }
}
