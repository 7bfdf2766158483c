namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The state a printer reports: its feeders, exit trays and media sizes.
    /// </summary>
    [DataContract]
    public class LantavoPrinterStateInfo
    {
        /// <summary>
        /// Creates the object with its default values.
        /// </summary>
        public LantavoPrinterStateInfo()
        {
            State = new LantavoPrinterStateBidi();
            Feeders = new List<LantavoFeeder>();
            ExitTray = new List<LantavoExitTray>();
            MediaSizes = new LantavoMediaSizeList();
            PrinterSpecific = new LantavoPrinterStatePrinterSpecific();
        }

        /// <summary>
        /// The feeders.
        /// </summary>
        [DataMember]
        public List<LantavoFeeder> Feeders { get; set; }

        /// <summary>
        /// The exit trays.
        /// </summary>
        [DataMember]
        public List<LantavoExitTray> ExitTray { get; set; }

        /// <summary>
        /// The media sizes.
        /// </summary>
        [DataMember]
        public LantavoMediaSizeList MediaSizes { get; set; }

        /// <summary>
        /// The printer's errors and activities.
        /// </summary>
        [DataMember]
        public LantavoPrinterStateBidi State { get; set; }

        /// <summary>
        /// The folder; null when the printer has none.
        /// </summary>
        [DataMember]
        public LantavoFinishingDevice Folder { get; set; }

        /// <summary>
        /// The state only some kinds of printer report.
        /// </summary>
        [DataMember]
        public LantavoPrinterStatePrinterSpecific PrinterSpecific { get; set; }
    }
}
