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

        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }
    }
}
