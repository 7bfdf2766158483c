namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The events a notification can be sent for; a notification entry or placeholder names several at once.
    /// </summary>
    [Flags]
    public enum LantavoNotificationTypes : long
    {
        /// <summary>No event.</summary>
        None = 0,

        /// <summary>A feeder ran out of media.</summary>
        FeederEmpty = 1L << 0,

        /// <summary>A toner cartridge is empty.</summary>
        TonerEmpty = 1L << 1,

        /// <summary>The printer warms up.</summary>
        PrinterWarmup = 1L << 2,

        /// <summary>The printer starts cold.</summary>
        PrinterColdStart = 1L << 3,

        /// <summary>The printer reports an error.</summary>
        PrinterError = 1L << 4,

        /// <summary>A print or scan job has been processed by the server.</summary>
        PrintOrScanFinishedProcessing = 1L << 5,

        /// <summary>A print or scan job has been spooled.</summary>
        PrintOrScanFinishedSpool = 1L << 6,

        /// <summary>A print or scan job has been finished at the printer.</summary>
        PrintOrScanFinishedAtPrinter = 1L << 7,

        /// <summary>A metered report is due.</summary>
        Metered = 1L << 8,

        /// <summary>A counter reached its notification limit.</summary>
        Counter = 1L << 9,

        /// <summary>The web cleaner is nearly used up.</summary>
        WebStateWarning = 1L << 10,

        /// <summary>A toner cartridge is low.</summary>
        TonerLow = 1L << 11,

        /// <summary>The web cleaner is used up.</summary>
        WebStateEmpty = 1L << 12,

        /// <summary>The adapter is not in position.</summary>
        AdapterPositionError = 1L << 13,

        /// <summary>A reported problem is gone.</summary>
        Problem = 1L << 14,

        /// <summary>The printer sleeps or is paused.</summary>
        PrinterSleepOrPause = 1L << 15,

        /// <summary>A feeder reports a warning.</summary>
        FeederWarning = 1L << 16,

        /// <summary>A feeder's errors changed in another way.</summary>
        FeederInstable = 1L << 17,

        /// <summary>A toner cartridge's state changed in another way.</summary>
        TonerInstable = 1L << 18,

        /// <summary>No media is left (the name the messages use for FeederEmpty).</summary>
        NoPapers = FeederEmpty,

        /// <summary>A colorant is not known (the name the messages use for TonerEmpty).</summary>
        UnknownColorant = TonerEmpty,

        /// <summary>The waste toner box is full.</summary>
        WasteTonerBoxIsFull = 1L << 19,

        /// <summary>The web cartridge needs a new web (the name the messages use for WebStateWarning).</summary>
        WebCartridgeNewWebNeeded = WebStateWarning,

        /// <summary>Inks are low (the name the messages use for TonerLow).</summary>
        LowOnInks = TonerLow,

        /// <summary>The web cartridge is out of web (the name the messages use for WebStateEmpty).</summary>
        WebCartridgeOutOfWeb = WebStateEmpty,

        /// <summary>Media jammed.</summary>
        PaperJam = 1L << 20,

        /// <summary>A general error (the name the messages use for PrinterError).</summary>
        GeneralError = PrinterError,

        /// <summary>The meter report (the name the messages use for Metered).</summary>
        MeterReport = Metered,

        /// <summary>Maintenance is due (the name the messages use for Counter).</summary>
        MaintenanceDue = Counter,

        /// <summary>A hardware error.</summary>
        HardwareError = 1L << 21,

        /// <summary>A new job was received (the name the messages use for PrintOrScanFinishedProcessing).</summary>
        NewJobReceived = PrintOrScanFinishedProcessing,

        /// <summary>A job was printed (the name the messages use for PrintOrScanFinishedAtPrinter).</summary>
        JobPrintFinish = PrintOrScanFinishedAtPrinter,

        /// <summary>A job could not be printed.</summary>
        JobPrintError = 1L << 22,

        /// <summary>The events that concern a job.</summary>
        JobRelated = PrintOrScanFinishedProcessing | PrintOrScanFinishedSpool | PrintOrScanFinishedAtPrinter,
    }
}
