namespace De.Lantavo.Common.Model
{
    using System;

    /// <summary>
    /// The kinds of a job (flags; a job carries one kind and may carry Private).
    /// </summary>
    [Flags]
    public enum LantavoJobTypes : long
    {
        /// <summary>Kind: app import.</summary>
        AppImport = 1L << 0,

        /// <summary>Kind: calibration.</summary>
        Calibration = 1L << 1,

        /// <summary>Kind: copy color.</summary>
        CopyColor = 1L << 2,

        /// <summary>Kind: copy mono.</summary>
        CopyMono = 1L << 3,

        /// <summary>Kind: cut.</summary>
        Cut = 1L << 4,

        /// <summary>Kind: email.</summary>
        Email = 1L << 5,

        /// <summary>Kind: fax.</summary>
        Fax = 1L << 6,

        /// <summary>Kind: forward.</summary>
        Forward = 1L << 7,

        /// <summary>Kind: info.</summary>
        Info = 1L << 8,

        /// <summary>Kind: internal.</summary>
        Internal = 1L << 9,

        /// <summary>Kind: job item with tag or pass service.</summary>
        JobItemWithTagOrPassService = 1L << 10,

        /// <summary>Kind: job template.</summary>
        JobTemplate = 1L << 11,

        /// <summary>Kind: link to cloud service.</summary>
        LinkToCloudService = 1L << 12,

        /// <summary>Kind: local copy.</summary>
        LocalCopy = 1L << 13,

        /// <summary>Kind: local print.</summary>
        LocalPrint = 1L << 14,

        /// <summary>Kind: mail job.</summary>
        MailJob = 1L << 15,

        /// <summary>Kind: permanent job.</summary>
        PermanentJob = 1L << 16,

        /// <summary>Kind: phone.</summary>
        Phone = 1L << 17,

        /// <summary>Kind: print color.</summary>
        PrintColor = 1L << 18,

        /// <summary>Kind: print job.</summary>
        PrintJob = 1L << 19,

        /// <summary>Kind: print legacy.</summary>
        PrintLegacy = 1L << 20,

        /// <summary>Kind: print media.</summary>
        PrintMedia = 1L << 21,

        /// <summary>Kind: print mono.</summary>
        PrintMono = 1L << 22,

        /// <summary>Kind: print publisher.</summary>
        PrintPublisher = 1L << 23,

        /// <summary>Kind: print tray.</summary>
        PrintTray = 1L << 24,

        /// <summary>The job belongs to its owner only.</summary>
        Private = 1L << 25,

        /// <summary>Kind: readers card.</summary>
        ReadersCard = 1L << 26,

        /// <summary>Kind: renaming.</summary>
        Renaming = 1L << 27,

        /// <summary>Kind: report job scan job.</summary>
        ReportJobScanJob = 1L << 28,

        /// <summary>Kind: reprint.</summary>
        Reprint = 1L << 29,

        /// <summary>Kind: rerunable.</summary>
        Rerunable = 1L << 30,

        /// <summary>Kind: scan color.</summary>
        ScanColor = 1L << 31,

        /// <summary>Kind: scan job.</summary>
        ScanJob = 1L << 32,

        /// <summary>Kind: scan mono.</summary>
        ScanMono = 1L << 33,

        /// <summary>Kind: scan to print.</summary>
        ScanToPrint = 1L << 34,

        /// <summary>Kind: scanner tray copy.</summary>
        ScannerTrayCopy = 1L << 35,

        /// <summary>Kind: send.</summary>
        Send = 1L << 36,

        /// <summary>Kind: store.</summary>
        Store = 1L << 37,

        /// <summary>Kind: template.</summary>
        Template = 1L << 38,

        /// <summary>Kind: upload file from network.</summary>
        UploadFileFromNetwork = 1L << 39,

        /// <summary>Kind: upload from cloud service.</summary>
        UploadFromCloudService = 1L << 40,

        /// <summary>Kind: usable for later print.</summary>
        UsableForLaterPrint = 1L << 41,

        /// <summary>A colour or monochrome copy.</summary>
        Copy = CopyColor | CopyMono,

        /// <summary>Same as Fax.</summary>
        FaxJob = Fax,

        /// <summary>Same as Info.</summary>
        Information = Info,

        /// <summary>No kind.</summary>
        None = 0,

        /// <summary>A colour or monochrome print.</summary>
        Print = PrintColor | PrintMono,

        /// <summary>A colour or monochrome scan.</summary>
        Scan = ScanColor | ScanMono,
    }
}
