namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// What changed about a target (printer, scanner, folder connection); flags.
    /// </summary>
    [Flags]
    public enum LantavoTargetChangeTypes : long
    {
        /// <summary>Nothing changed.</summary>
        None = 0,

        /// <summary>Changed: add.</summary>
        Add = 1L << 0,

        /// <summary>Changed: add target.</summary>
        AddTarget = 1L << 1,

        /// <summary>Changed: availability.</summary>
        Availability = 1L << 2,

        /// <summary>Changed: available media.</summary>
        AvailableMedia = 1L << 3,

        /// <summary>Changed: check waiting reason for all job.</summary>
        CheckWaitingReasonForAllJob = 1L << 4,

        /// <summary>Changed: the host printer was set (installed, exchanged or removed).</summary>
        Clone = 1L << 5,

        /// <summary>Changed: counter.</summary>
        Counter = 1L << 6,

        /// <summary>Changed: devices available.</summary>
        DevicesAvailable = 1L << 7,

        /// <summary>Changed: feeder.</summary>
        Feeder = 1L << 8,

        /// <summary>Changed: folder.</summary>
        Folder = 1L << 9,

        /// <summary>The host printer was set: the same change as <see cref="Clone"/>.</summary>
        HostPrinterChanged = Clone,

        /// <summary>Changed: host printer name.</summary>
        HostPrinterName = 1L << 11,

        /// <summary>Changed: host printer setting.</summary>
        HostPrinterSetting = 1L << 12,

        /// <summary>Changed: host printer state changed.</summary>
        HostPrinterStateChanged = 1L << 13,

        /// <summary>Changed: initialized.</summary>
        Initialized = 1L << 14,

        /// <summary>Changed: job.</summary>
        Job = 1L << 15,

        /// <summary>Changed: job panel setting.</summary>
        JobPanelSetting = 1L << 16,

        /// <summary>Changed: job percentage complete.</summary>
        JobPercentageComplete = 1L << 17,

        /// <summary>The host printer was set: the same change as <see cref="Clone"/>.</summary>
        Load = Clone,

        /// <summary>Changed: located printer.</summary>
        LocatedPrinter = 1L << 19,

        /// <summary>Changed: max length setting changed.</summary>
        MaxLengthSettingChanged = 1L << 20,

        /// <summary>Changed: media info.</summary>
        MediaInfo = 1L << 21,

        /// <summary>Changed: organizational unit.</summary>
        OrganizationalUnit = 1L << 22,

        /// <summary>Changed: printer.</summary>
        Printer = 1L << 23,

        /// <summary>Changed: printer margin setting.</summary>
        PrinterMarginSetting = 1L << 24,

        /// <summary>Changed: printer media cut setting.</summary>
        PrinterMediaCutSetting = 1L << 25,

        /// <summary>Changed: printer media size setting.</summary>
        PrinterMediaSizeSetting = 1L << 26,

        /// <summary>Changed: printer state info.</summary>
        PrinterStateInfo = 1L << 27,

        /// <summary>Changed: simulation printer changed.</summary>
        SimulationPrinterChanged = 1L << 28,

        /// <summary>The target's state was reported: the same change as <see cref="PrinterStateInfo"/>.</summary>
        TargetChanged = PrinterStateInfo,

        /// <summary>The host printer was set: the same change as <see cref="Clone"/>.</summary>
        TargetCreated = Clone,

        /// <summary>The host printer was set: the same change as <see cref="Clone"/>.</summary>
        TargetExchanged = Clone,

        /// <summary>The host printer was set: the same change as <see cref="Clone"/>.</summary>
        TargetRemoved = Clone,

        /// <summary>Changed: update target.</summary>
        UpdateTarget = 1L << 33,

        /// <summary>Changed: update target state.</summary>
        UpdateTargetState = 1L << 34,

        /// <summary>Everything changed.</summary>
        All = Add | AddTarget | Availability | AvailableMedia | CheckWaitingReasonForAllJob | Clone | Counter |
            DevicesAvailable | Feeder | Folder | HostPrinterChanged | HostPrinterName | HostPrinterSetting |
            HostPrinterStateChanged | Initialized | Job | JobPanelSetting | JobPercentageComplete | Load |
            LocatedPrinter | MaxLengthSettingChanged | MediaInfo | OrganizationalUnit | Printer |
            PrinterMarginSetting | PrinterMediaCutSetting | PrinterMediaSizeSetting | PrinterStateInfo |
            SimulationPrinterChanged | TargetChanged | TargetCreated | TargetExchanged | TargetRemoved |
            UpdateTarget | UpdateTargetState,
    }
}
