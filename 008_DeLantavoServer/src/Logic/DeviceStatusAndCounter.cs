/*
 * Holds one snapshot of a device's status and counter values with a timestamp; it has only
 * auto-properties and no behaviour, so the code that fills it decides what each value means.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;

    public class DeviceStatusAndCounter
    {
        /// <summary>
        /// Nothing here enforces DateTimeKind.Utc; the setter accepts any DateTime.
        /// </summary>
        public DateTime TimeStampUtc { get; set; }

        #region Status

        public long ReadyStatus { get; set; }

        public long AvailableUnit { get; set; }

        public long PrinterStatus { get; set; }

        public long CecallCode { get; set; }

        public long Opcall { get; set; }

        public long OpcallSystem { get; set; }

        public long OpcallPaperjamCode { get; set; }

        public long OpcallDooropenCode { get; set; }

        public long OpcallToner { get; set; }

        public long Warning { get; set; }

        // folder
        public long FolderConnectionStatus { get; set; }

        public long FolderOnlineStatus { get; set; }

        public long FolderFullStatus { get; set; }

        public long FolderEmptyStatus { get; set; }

        /// <summary>
        /// The three folder error codes are short, while the other status values are long.
        /// </summary>
        public short FolderErrorCode1 { get; set; }

        public short FolderErrorCode2 { get; set; }

        public short FolderErrorCode3 { get; set; }

        public int ScannerErrors { get; set; }

        /// <summary>
        /// No constructor sets the sequence properties, so they stay null until assigned; check
        /// before enumerating.
        /// </summary>
        public IEnumerable<FeederInfo> PaperFeeders { get; set; }

        public IEnumerable<TonerCartridgeInfo> TonerCartridges { get; set; }

        public IEnumerable<TierInfo> TierCounter { get; set; }

        #endregion

        #region Counter

        public long TotalCounter { get; set; }

        /// <summary>
        /// Each UnitCounter letter pairs with the Counter of the same letter, A through G.
        /// </summary>
        public long UnitCounterA { get; set; }

        public long CounterA { get; set; }

        public long UnitCounterB { get; set; }

        public long CounterB { get; set; }

        public long UnitCounterC { get; set; }

        public long CounterC { get; set; }

        public long UnitCounterD { get; set; }

        public long CounterD { get; set; }

        public long UnitCounterE { get; set; }

        public long CounterE { get; set; }

        public long UnitCounterF { get; set; }

        public long CounterF { get; set; }

        public long UnitCounterG { get; set; }

        public long CounterG { get; set; }

        public IEnumerable<PmCounterInfo> PmCounters { get; set; }

        /// <summary>
        /// Scanned areas are doubles, while TotalScanCount is a whole count.
        /// </summary>
        public double ScannedAreaBw { get; set; }

        public double ScannedAreaColor { get; set; }

        public long TotalScanCount { get; set; }

        #endregion

        /// <summary>
        /// Null unless something assigns it.
        /// </summary>
        public RollInfo RollReplaced { get; set; }

        /// <summary>
        /// Defaults to the enum's zero value when never set.
        /// </summary>
        public DeviceMessageKinds MessageKind { get; set; }
    }
}
