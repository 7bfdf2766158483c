namespace De.Lantavo.Common
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The shared texts of the program, read from LantavoCommonResource.resx in the current UI culture.
    /// </summary>
    public static class LantavoCommonResource
    {
        /// <summary>Gets the resource manager of the texts.</summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(LantavoCommonResource));

        /// <summary>Gets or sets the culture the texts are read in; null means the current UI culture.</summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>Gets the text "{0} is already initialized.".</summary>
        public static string SingletonAlreadyInitialized => GetString(nameof(SingletonAlreadyInitialized));

        /// <summary>Gets the text "{0} is not initialized.".</summary>
        public static string SingletonNotInitialized => GetString(nameof(SingletonNotInitialized));

        /// <summary>Gets the text telling that a worker thread ended with an exception.</summary>
        public static string ThreadEndedWithException => GetString(nameof(ThreadEndedWithException));

        /// <summary>Gets the text telling that there is no host printer.</summary>
        public static string NoHostprinter => GetString(nameof(NoHostprinter));

        /// <summary>Gets the text telling that a printer info file is not valid.</summary>
        public static string PrinterInfoXmlNotValid => GetString(nameof(PrinterInfoXmlNotValid));

        /// <summary>Gets the name of the stamp preset that stamps nothing.</summary>
        public static string StampPreset_NoStamp_Name => GetString(nameof(StampPreset_NoStamp_Name));

        /// <summary>Gets the name of the stamp preset "Confidential".</summary>
        public static string StampPreset_Confidential_Name => GetString(nameof(StampPreset_Confidential_Name));

        /// <summary>Gets the name of the stamp preset "Demo".</summary>
        public static string StampPreset_Demo_Name => GetString(nameof(StampPreset_Demo_Name));

        /// <summary>Gets the name of the current-date placeholder.</summary>
        public static string CommonPlaceholder_CurrentDate_Name => GetString(nameof(CommonPlaceholder_CurrentDate_Name));

        /// <summary>Gets the description of the current-date placeholder.</summary>
        public static string CommonPlaceholder_CurrentDate_Description => GetString(nameof(CommonPlaceholder_CurrentDate_Description));

        /// <summary>Gets the name of the current-time placeholder.</summary>
        public static string CommonPlaceholder_CurrentTime_Name => GetString(nameof(CommonPlaceholder_CurrentTime_Name));

        /// <summary>Gets the description of the current-time placeholder.</summary>
        public static string CommonPlaceholder_CurrentTime_Description => GetString(nameof(CommonPlaceholder_CurrentTime_Description));

        /// <summary>Gets the name of the page-number placeholder.</summary>
        public static string StampPlaceholder_PageNumber_Name => GetString(nameof(StampPlaceholder_PageNumber_Name));

        /// <summary>Gets the description of the page-number placeholder.</summary>
        public static string StampPlaceholder_PageNumber_Description => GetString(nameof(StampPlaceholder_PageNumber_Description));

        /// <summary>Gets the name of the source-page-number placeholder.</summary>
        public static string StampPlaceholder_SourcePageNumber_Name => GetString(nameof(StampPlaceholder_SourcePageNumber_Name));

        /// <summary>Gets the description of the source-page-number placeholder.</summary>
        public static string StampPlaceholder_SourcePageNumber_Description => GetString(nameof(StampPlaceholder_SourcePageNumber_Description));

        /// <summary>Gets the name of the file-name placeholder.</summary>
        public static string StampPlaceholder_FileName_Name => GetString(nameof(StampPlaceholder_FileName_Name));

        /// <summary>Gets the description of the file-name placeholder.</summary>
        public static string StampPlaceholder_FileName_Description => GetString(nameof(StampPlaceholder_FileName_Description));

        /// <summary>Gets the name of the first accounting-tag placeholder.</summary>
        public static string CommonPlaceholder_AccountingTagOne_Name => GetString(nameof(CommonPlaceholder_AccountingTagOne_Name));

        /// <summary>Gets the description of the first accounting-tag placeholder.</summary>
        public static string CommonPlaceholder_AccountingTagOne_Description => GetString(nameof(CommonPlaceholder_AccountingTagOne_Description));

        /// <summary>Gets the name of the job-user placeholder.</summary>
        public static string CommonPlaceholder_JobUser_Name => GetString(nameof(CommonPlaceholder_JobUser_Name));

        /// <summary>Gets the description of the job-user placeholder.</summary>
        public static string CommonPlaceholder_JobUser_Description => GetString(nameof(CommonPlaceholder_JobUser_Description));

        /// <summary>Gets the name of the second accounting-tag placeholder.</summary>
        public static string CommonPlaceholder_AccountingTagTwo_Name => GetString(nameof(CommonPlaceholder_AccountingTagTwo_Name));

        /// <summary>Gets the description of the second accounting-tag placeholder.</summary>
        public static string CommonPlaceholder_AccountingTagTwo_Description => GetString(nameof(CommonPlaceholder_AccountingTagTwo_Description));

        /// <summary>Gets the name of the printer-name placeholder.</summary>
        public static string CommonPlaceholder_PrinterName_Name => GetString(nameof(CommonPlaceholder_PrinterName_Name));

        /// <summary>Gets the description of the printer-name placeholder.</summary>
        public static string CommonPlaceholder_PrinterName_Description => GetString(nameof(CommonPlaceholder_PrinterName_Description));

        /// <summary>Gets the name of the printer-serial-number placeholder.</summary>
        public static string CommonPlaceholder_PrinterSerialNumber_Name => GetString(nameof(CommonPlaceholder_PrinterSerialNumber_Name));

        /// <summary>Gets the description of the printer-serial-number placeholder.</summary>
        public static string CommonPlaceholder_PrinterSerialNumber_Description => GetString(nameof(CommonPlaceholder_PrinterSerialNumber_Description));

        /// <summary>Gets the name of the event-message placeholder.</summary>
        public static string NotificationPlaceholder_EventMessage_Name => GetString(nameof(NotificationPlaceholder_EventMessage_Name));

        /// <summary>Gets the description of the event-message placeholder.</summary>
        public static string NotificationPlaceholder_EventMessage_Description => GetString(nameof(NotificationPlaceholder_EventMessage_Description));

        /// <summary>Gets the name of the dealer-name placeholder.</summary>
        public static string NotificationPlaceholder_DealerName_Name => GetString(nameof(NotificationPlaceholder_DealerName_Name));

        /// <summary>Gets the description of the dealer-name placeholder.</summary>
        public static string NotificationPlaceholder_DealerName_Description => GetString(nameof(NotificationPlaceholder_DealerName_Description));

        /// <summary>Gets the name of the dealer-phone placeholder.</summary>
        public static string NotificationPlaceholder_DealerPhone_Name => GetString(nameof(NotificationPlaceholder_DealerPhone_Name));

        /// <summary>Gets the description of the dealer-phone placeholder.</summary>
        public static string NotificationPlaceholder_DealerPhone_Description => GetString(nameof(NotificationPlaceholder_DealerPhone_Description));

        /// <summary>Gets the name of the accounting-tier placeholder.</summary>
        public static string NotificationPlaceholder_TierInfo_Name => GetString(nameof(NotificationPlaceholder_TierInfo_Name));

        /// <summary>Gets the description of the accounting-tier placeholder.</summary>
        public static string NotificationPlaceholder_TierInfo_Description => GetString(nameof(NotificationPlaceholder_TierInfo_Description));

        /// <summary>Gets the name of the printer-IP placeholder.</summary>
        public static string CommonPlaceholder_PrinterIp_Name => GetString(nameof(CommonPlaceholder_PrinterIp_Name));

        /// <summary>Gets the description of the printer-IP placeholder.</summary>
        public static string CommonPlaceholder_PrinterIp_Description => GetString(nameof(CommonPlaceholder_PrinterIp_Description));

        /// <summary>Gets the name of the date-and-time placeholder.</summary>
        public static string CommonPlaceholder_DateTime_Name => GetString(nameof(CommonPlaceholder_DateTime_Name));

        /// <summary>Gets the description of the date-and-time placeholder.</summary>
        public static string CommonPlaceholder_DateTime_Description => GetString(nameof(CommonPlaceholder_DateTime_Description));

        /// <summary>Gets the name of the job-ticket placeholder.</summary>
        public static string CommonPlaceholder_JobTicket_Name => GetString(nameof(CommonPlaceholder_JobTicket_Name));

        /// <summary>Gets the description of the job-ticket placeholder.</summary>
        public static string CommonPlaceholder_JobTicket_Description => GetString(nameof(CommonPlaceholder_JobTicket_Description));

        /// <summary>Gets the name of the total-counter placeholder.</summary>
        public static string CommonPlaceholder_TotalRun_Name => GetString(nameof(CommonPlaceholder_TotalRun_Name));

        /// <summary>Gets the description of the total-counter placeholder.</summary>
        public static string CommonPlaceholder_TotalRun_Description => GetString(nameof(CommonPlaceholder_TotalRun_Description));

        /// <summary>Gets the name of the scan-count placeholder.</summary>
        public static string NotificationPlaceholder_ScanCount_Name => GetString(nameof(NotificationPlaceholder_ScanCount_Name));

        /// <summary>Gets the description of the scan-count placeholder.</summary>
        public static string NotificationPlaceholder_ScanCount_Description => GetString(nameof(NotificationPlaceholder_ScanCount_Description));

        /// <summary>Gets the name of the scan-length placeholder.</summary>
        public static string NotificationPlaceholder_ScanLength_Name => GetString(nameof(NotificationPlaceholder_ScanLength_Name));

        /// <summary>Gets the description of the scan-length placeholder.</summary>
        public static string NotificationPlaceholder_ScanLength_Description => GetString(nameof(NotificationPlaceholder_ScanLength_Description));

        /// <summary>Gets the name of the copy-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeCopy_Name => GetString(nameof(NotificationPlaceholder_VolumeCopy_Name));

        /// <summary>Gets the description of the copy-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeCopy_Description => GetString(nameof(NotificationPlaceholder_VolumeCopy_Description));

        /// <summary>Gets the name of the network-printing-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeNetworkPrinting_Name => GetString(nameof(NotificationPlaceholder_VolumeNetworkPrinting_Name));

        /// <summary>Gets the description of the network-printing-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeNetworkPrinting_Description => GetString(nameof(NotificationPlaceholder_VolumeNetworkPrinting_Description));

        /// <summary>Gets the name of the scan-to-file-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeScanToFile_Name => GetString(nameof(NotificationPlaceholder_VolumeScanToFile_Name));

        /// <summary>Gets the description of the scan-to-file-volume placeholder.</summary>
        public static string NotificationPlaceholder_VolumeScanToFile_Description => GetString(nameof(NotificationPlaceholder_VolumeScanToFile_Description));

        /// <summary>Gets the name of the counter-A placeholder.</summary>
        public static string CommonPlaceholder_CounterA_Name => GetString(nameof(CommonPlaceholder_CounterA_Name));

        /// <summary>Gets the description of the counter-A placeholder.</summary>
        public static string CommonPlaceholder_CounterA_Description => GetString(nameof(CommonPlaceholder_CounterA_Description));

        /// <summary>Gets the name of the counter-A-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterAUnit_Name => GetString(nameof(CommonPlaceholder_CounterAUnit_Name));

        /// <summary>Gets the description of the counter-A-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterAUnit_Description => GetString(nameof(CommonPlaceholder_CounterAUnit_Description));

        /// <summary>Gets the name of the counter-B placeholder.</summary>
        public static string CommonPlaceholder_CounterB_Name => GetString(nameof(CommonPlaceholder_CounterB_Name));

        /// <summary>Gets the description of the counter-B placeholder.</summary>
        public static string CommonPlaceholder_CounterB_Description => GetString(nameof(CommonPlaceholder_CounterB_Description));

        /// <summary>Gets the name of the counter-B-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterBUnit_Name => GetString(nameof(CommonPlaceholder_CounterBUnit_Name));

        /// <summary>Gets the description of the counter-B-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterBUnit_Description => GetString(nameof(CommonPlaceholder_CounterBUnit_Description));

        /// <summary>Gets the name of the counter-C placeholder.</summary>
        public static string CommonPlaceholder_CounterC_Name => GetString(nameof(CommonPlaceholder_CounterC_Name));

        /// <summary>Gets the description of the counter-C placeholder.</summary>
        public static string CommonPlaceholder_CounterC_Description => GetString(nameof(CommonPlaceholder_CounterC_Description));

        /// <summary>Gets the name of the counter-C-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterCUnit_Name => GetString(nameof(CommonPlaceholder_CounterCUnit_Name));

        /// <summary>Gets the description of the counter-C-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterCUnit_Description => GetString(nameof(CommonPlaceholder_CounterCUnit_Description));

        /// <summary>Gets the name of the counter-D placeholder.</summary>
        public static string CommonPlaceholder_CounterD_Name => GetString(nameof(CommonPlaceholder_CounterD_Name));

        /// <summary>Gets the description of the counter-D placeholder.</summary>
        public static string CommonPlaceholder_CounterD_Description => GetString(nameof(CommonPlaceholder_CounterD_Description));

        /// <summary>Gets the name of the counter-D-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterDUnit_Name => GetString(nameof(CommonPlaceholder_CounterDUnit_Name));

        /// <summary>Gets the description of the counter-D-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterDUnit_Description => GetString(nameof(CommonPlaceholder_CounterDUnit_Description));

        /// <summary>Gets the name of the counter-E placeholder.</summary>
        public static string CommonPlaceholder_CounterE_Name => GetString(nameof(CommonPlaceholder_CounterE_Name));

        /// <summary>Gets the description of the counter-E placeholder.</summary>
        public static string CommonPlaceholder_CounterE_Description => GetString(nameof(CommonPlaceholder_CounterE_Description));

        /// <summary>Gets the name of the counter-E-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterEUnit_Name => GetString(nameof(CommonPlaceholder_CounterEUnit_Name));

        /// <summary>Gets the description of the counter-E-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterEUnit_Description => GetString(nameof(CommonPlaceholder_CounterEUnit_Description));

        /// <summary>Gets the name of the counter-F placeholder.</summary>
        public static string CommonPlaceholder_CounterF_Name => GetString(nameof(CommonPlaceholder_CounterF_Name));

        /// <summary>Gets the description of the counter-F placeholder.</summary>
        public static string CommonPlaceholder_CounterF_Description => GetString(nameof(CommonPlaceholder_CounterF_Description));

        /// <summary>Gets the name of the counter-F-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterFUnit_Name => GetString(nameof(CommonPlaceholder_CounterFUnit_Name));

        /// <summary>Gets the description of the counter-F-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterFUnit_Description => GetString(nameof(CommonPlaceholder_CounterFUnit_Description));

        /// <summary>Gets the name of the counter-G placeholder.</summary>
        public static string CommonPlaceholder_CounterG_Name => GetString(nameof(CommonPlaceholder_CounterG_Name));

        /// <summary>Gets the description of the counter-G placeholder.</summary>
        public static string CommonPlaceholder_CounterG_Description => GetString(nameof(CommonPlaceholder_CounterG_Description));

        /// <summary>Gets the name of the counter-G-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterGUnit_Name => GetString(nameof(CommonPlaceholder_CounterGUnit_Name));

        /// <summary>Gets the description of the counter-G-unit placeholder.</summary>
        public static string CommonPlaceholder_CounterGUnit_Description => GetString(nameof(CommonPlaceholder_CounterGUnit_Description));

        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }
    }
}
