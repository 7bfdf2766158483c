namespace De.Lantavo.Server
{
    /// <summary>
    /// The licence features of the ways a job comes to the printer, as the engine job manager checks them.
    /// The indices these features have in the licence are not in the first commit, so each stands at
    /// -1, the index of no feature (as the feature mapping gives for an unknown feature): the licence
    /// manager licenses none of them.
    /// </summary>
    public static class LantavoLicenseKey
    {
        /// <summary>
        /// Printing from the client (also previews).
        /// </summary>
        public const int FromClientToPrinter = -1;

        /// <summary>
        /// Printing from the command guest client.
        /// </summary>
        public const int FromCommandoGuestClientToPrinter = -1;

        /// <summary>
        /// Printing from a generic client.
        /// </summary>
        public const int FromGenericClientToPrinter = -1;

        /// <summary>
        /// Printing from a generic guest client.
        /// </summary>
        public const int FromGenericGuestClientToPrinter = -1;

        /// <summary>
        /// Printing from a generic software client.
        /// </summary>
        public const int FromGenericSoftwareClientToPrinter = -1;

        /// <summary>
        /// Converting graphics to images (the CAD guest client).
        /// </summary>
        public const int FromGraphicsToImage = -1;

        /// <summary>
        /// Scan and e-mail jobs of the mailbox service.
        /// </summary>
        public const int FromMailboxService = -1;

        /// <summary>
        /// Importing page documents into the server.
        /// </summary>
        public const int FromPagedocumentFileWriterImportToServer = -1;

        /// <summary>
        /// Jobs of the scan service.
        /// </summary>
        public const int FromScanService = -1;

        /// <summary>
        /// E-mail from the touch client.
        /// </summary>
        public const int FromTouchClientEmail = -1;

        /// <summary>
        /// Fax from the touch client.
        /// </summary>
        public const int FromTouchClientFax = -1;

        /// <summary>
        /// Information jobs of the touch client.
        /// </summary>
        public const int FromTouchClientInformation = -1;

        /// <summary>
        /// Copying at the touch client.
        /// </summary>
        public const int FromTouchClientLocalCopy = -1;

        /// <summary>
        /// Printing at the touch client to the host printer.
        /// </summary>
        public const int FromTouchClientLocalPrint = -1;

        /// <summary>
        /// Scanning at the touch client to the host.
        /// </summary>
        public const int FromTouchClientLocalScan = -1;

        /// <summary>
        /// Printing at the touch client to another target.
        /// </summary>
        public const int FromTouchClientMobilePrint = -1;

        /// <summary>
        /// Scanning at the touch client to another target.
        /// </summary>
        public const int FromTouchClientMobileScan = -1;

        /// <summary>
        /// Printing from the web client.
        /// </summary>
        public const int FromWebClientToPrinter = -1;

        /// <summary>
        /// Printing PostScript and PDF files.
        /// </summary>
        public const int PostscriptPdf = -1;
    }
}
