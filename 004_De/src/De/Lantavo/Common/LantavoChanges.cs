namespace De.Lantavo.Common
{
    using System;

    /// <summary>
    /// What changed on the server; the flags gather per client until the session manager sends them
    /// with ServiceInformChanges.
    /// </summary>
    [Flags]
    public enum LantavoChanges : ulong
    {
        /// <summary>Nothing changed.</summary>
        None = 0,
        /// <summary>Changed: LoggedOnWatcher.</summary>
        LoggedOnWatcher = 1UL << 0,
        /// <summary>Changed: ISettingManager.</summary>
        ISettingManager = 1UL << 1,
        /// <summary>Changed: ScanCounter.</summary>
        ScanCounter = 1UL << 2,
        /// <summary>Changed: ScannerInformation.</summary>
        ScannerInformation = 1UL << 3,
        /// <summary>Changed: DatabaseTasksQueueCount.</summary>
        DatabaseTasksQueueCount = 1UL << 4,
        /// <summary>Changed: InstalledTargets.</summary>
        InstalledTargets = 1UL << 5,
        /// <summary>Changed: TemplateChangedForPrint.</summary>
        TemplateChangedForPrint = 1UL << 6,
        /// <summary>Changed: ChangeRole.</summary>
        ChangeRole = 1UL << 7,
        /// <summary>Changed: User.</summary>
        User = 1UL << 8,
        /// <summary>Changed: Printers.</summary>
        Printers = 1UL << 9,
        /// <summary>Changed: DomainSetting.</summary>
        DomainSetting = 1UL << 10,
        /// <summary>Changed: AccountingTierInfo.</summary>
        AccountingTierInfo = 1UL << 11,
        /// <summary>Changed: TechnicalLabelPresetSystemGroupChanged.</summary>
        TechnicalLabelPresetSystemGroupChanged = 1UL << 12,
        /// <summary>Changed: TagPrintModeSystemGroupChanged.</summary>
        TagPrintModeSystemGroupChanged = 1UL << 13,
        /// <summary>Changed: TagMediaSystemGroupChanged.</summary>
        TagMediaSystemGroupChanged = 1UL << 14,
        /// <summary>Changed: StoredJobList.</summary>
        StoredJobList = 1UL << 15,
        /// <summary>Changed: StampPresets.</summary>
        StampPresets = 1UL << 16,
        /// <summary>Changed: ServerStatusJobManagerInitializationIncremented.</summary>
        ServerStatusJobManagerInitializationIncremented = 1UL << 17,
        /// <summary>Changed: ScanQualityPreset.</summary>
        ScanQualityPreset = 1UL << 18,
        /// <summary>Changed: PsPresetList.</summary>
        PsPresetList = 1UL << 19,
        /// <summary>Changed: PrintScalingPlacementPresetList.</summary>
        PrintScalingPlacementPresetList = 1UL << 20,
        /// <summary>Changed: PrintQualityPresetList.</summary>
        PrintQualityPresetList = 1UL << 21,
        /// <summary>Changed: PendingJobsChanged.</summary>
        PendingJobsChanged = 1UL << 22,
        /// <summary>Changed: PageSizes.</summary>
        PageSizes = 1UL << 23,
        /// <summary>Changed: PageSizeMainGroups.</summary>
        PageSizeMainGroups = 1UL << 24,
        /// <summary>Changed: PageSizeGroups.</summary>
        PageSizeGroups = 1UL << 25,
        /// <summary>Changed: NotificationManager.</summary>
        NotificationManager = 1UL << 26,
        /// <summary>Changed: MediaSubsetsByMediaGroupIdChanged.</summary>
        MediaSubsetsByMediaGroupIdChanged = 1UL << 27,
        /// <summary>Changed: MaxImageHeight.</summary>
        MaxImageHeight = 1UL << 28,
        /// <summary>Changed: Mailboxes.</summary>
        Mailboxes = 1UL << 29,
        /// <summary>Changed: InstalledPrinter.</summary>
        InstalledPrinter = 1UL << 30,
        /// <summary>Changed: ImagePreset.</summary>
        ImagePreset = 1UL << 31,
        /// <summary>Changed: HpglPresets.</summary>
        HpglPresets = 1UL << 32,
        /// <summary>Changed: HotFolderPresets.</summary>
        HotFolderPresets = 1UL << 33,
        /// <summary>Changed: HostPrinterMediaChanged.</summary>
        HostPrinterMediaChanged = 1UL << 34,
        /// <summary>Changed: FoldingPresetManagerChanges.</summary>
        FoldingPresetManagerChanges = 1UL << 35,
        /// <summary>Changed: FinishedJobs.</summary>
        FinishedJobs = 1UL << 36,
        /// <summary>Changed: FILE_FORMAT_PRESET.</summary>
        FILE_FORMAT_PRESET = 1UL << 37,
        /// <summary>Changed: EmailPrintPreset.</summary>
        EmailPrintPreset = 1UL << 38,
        /// <summary>Changed: CustomStatusChanged.</summary>
        CustomStatusChanged = 1UL << 39,
        /// <summary>Changed: ConfigurationChanged.</summary>
        ConfigurationChanged = 1UL << 40,
        /// <summary>Changed: ColorProfile.</summary>
        ColorProfile = 1UL << 41,
        /// <summary>Changed: ChangeSessionSalt.</summary>
        ChangeSessionSalt = 1UL << 42,
        /// <summary>Changed: ChangeLicense.</summary>
        ChangeLicense = 1UL << 43,
        /// <summary>Changed: AvailableScanner.</summary>
        AvailableScanner = 1UL << 44,
        /// <summary>Changed: AvailablePrinterLastUpdate.</summary>
        AvailablePrinterLastUpdate = 1UL << 45,
        /// <summary>Changed: AccountingTierEntries.</summary>
        AccountingTierEntries = 1UL << 46,
        /// <summary>All job queues changed.</summary>
        AllQueueChanges = PendingJobsChanged | FinishedJobs | StoredJobList,
    }
}
