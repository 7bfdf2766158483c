namespace De.Lantavo.Mailbox
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What a mailbox request asks for.
    /// </summary>
    [DataContract]
    public enum LantavoMailboxRequestType
    {
        /// <summary>The root folder of the mailbox.</summary>
        [EnumMember] Root,

        /// <summary>The parent folder of an object.</summary>
        [EnumMember] Parent,

        /// <summary>The objects in a folder.</summary>
        [EnumMember] Children,

        /// <summary>Copies a file of the mailbox (source) to the server (target).</summary>
        [EnumMember] Download,

        /// <summary>Copies a file of the server (source) into the mailbox (target).</summary>
        [EnumMember] Upload,

        /// <summary>Logs on to the mailbox.</summary>
        [EnumMember] Login,

        /// <summary>Logs off the mailbox.</summary>
        [EnumMember] Logout,

        /// <summary>Tests whether a file can be written to a path of the mailbox.</summary>
        [EnumMember] TestPath,

        /// <summary>The download of a file added to a job (the same request as <see cref="Download"/>).</summary>
        DownloadFile = Download,

        /// <summary>The upload of a scanned file (the same request as <see cref="Upload"/>).</summary>
        Write = Upload,

        /// <summary>The upload of a log archive (the same request as <see cref="Upload"/>).</summary>
        UploadLogZip = Upload,
    }
}
