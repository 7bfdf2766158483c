namespace De.Lantavo.Server
{
    /// <summary>
    /// The licence features of scan jobs, as the scan job manager checks them.
    /// The indices these features have in the licence are not in the first commit, so each stands at
    /// -1, the index of no feature (as the feature mapping gives for an unknown feature): the licence
    /// manager licenses none of them.
    /// </summary>
    public static class LantavoFeatureLicense
    {
        /// <summary>
        /// Linking scans to a cloud service.
        /// </summary>
        public const int LinkToCloud = -1;

        /// <summary>
        /// Report jobs of scans.
        /// </summary>
        public const int ReportJobFunctionality = -1;

        /// <summary>
        /// Uploading files from the network.
        /// </summary>
        public const int UploadFileFromNetwork = -1;

        /// <summary>
        /// Uploading scans to Azure.
        /// </summary>
        public const int UploadToAzure = -1;

        /// <summary>
        /// Uploading scans to a cloud service.
        /// </summary>
        public const int UploadToCloudService = -1;
    }
}
