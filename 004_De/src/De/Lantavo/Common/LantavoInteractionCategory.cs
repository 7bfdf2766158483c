namespace De.Lantavo.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What a file interaction between the server and a client is for; it decides where a transferred
    /// file goes and whether and where its size is detected.
    /// </summary>
    [DataContract]
    public enum LantavoInteractionCategory
    {
        /// <summary>A job file whose size the server detects.</summary>
        [EnumMember] Job,
        /// <summary>
        /// Same as <see cref="Job"/>: the file routing takes a file to add into the file pool under this name and the
        /// file detail manager detects its size as a job file.
        /// </summary>
        [EnumMember] FileForAdd = Job,
        /// <summary>A stored file whose detail is already in the database.</summary>
        [EnumMember] Stored,
        /// <summary>A job file whose size the client detects.</summary>
        [EnumMember] ClientJob,
        /// <summary>A file added to a job without a size detection.</summary>
        [EnumMember] AddFileWithoutSizeDetection,
        /// <summary>
        /// A file transfer without a size detection on the client; same as <see cref="AddFileWithoutSizeDetection"/>: the
        /// offline file routing takes the file into the file pool under this name and the offline file detail manager
        /// waits for its download.
        /// </summary>
        [EnumMember] RequestFileTransferWithoutClientFileSizeDetection = AddFileWithoutSizeDetection,
        /// <summary>A file of an offline server that prints; the client detects its size.</summary>
        [EnumMember] OfflineWithPrint,
        /// <summary>
        /// A file transfer with the extended size detection on the client; same as <see cref="OfflineWithPrint"/>: the
        /// offline file routing has the client detect the file where it is and the offline file detail manager waits for
        /// no download.
        /// </summary>
        [EnumMember] RequestFileTransferWithExtendedClientFileSizeDetection = OfflineWithPrint,
        /// <summary>A file whose size is detected with the extended detection.</summary>
        [EnumMember] ExtendedFileSizeDetection,
        /// <summary>A file pushed to the client's own folder after its release.</summary>
        [EnumMember] PushToOwnFolderAfterRelease,
        /// <summary>A file sent back to the client.</summary>
        [EnumMember] SendFileBackToClient,
        /// <summary>A preview sent to the client.</summary>
        [EnumMember] Preview,
        /// <summary>The graphics engine package sent to the client.</summary>
        [EnumMember] GraphicsEngine,
        /// <summary>An image of the image presets sent to the client.</summary>
        [EnumMember] ImagePresetDownload,
        /// <summary>An image sent to the server.</summary>
        [EnumMember] RequestImageTransfer,
        /// <summary>A font sent to the server.</summary>
        [EnumMember] RequestFontTransfer,
        /// <summary>A colour profile sent to the server.</summary>
        [EnumMember] IccFile,
        /// <summary>A calibration colour profile sent to the client.</summary>
        [EnumMember] CalibrationIcc,
        /// <summary>A software update package sent to the server.</summary>
        [EnumMember] UpdatePackage,
        /// <summary>A file of a mailbox sent to the client.</summary>
        [EnumMember] Transfer,
        /// <summary>The cross informer is switched off.</summary>
        [EnumMember] CrossInformer_Off,
        /// <summary>The cross informer is switched on.</summary>
        [EnumMember] CrossInformer_On,
    }
}
