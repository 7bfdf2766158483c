namespace De.Lantavo.Mailbox
{
    using System;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;

    /// <summary>
    /// One mailbox as its module serves it: browsing, copying files out of and into it, logging on, and
    /// its upkeep. The mailbox manager reaches it through a <see cref="LantavoMailboxModuleWrapper"/>.
    /// </summary>
    public interface ILantavoMailboxModule : IDisposable
    {
        /// <summary>Raised when a download out of the mailbox has ended.</summary>
        event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        /// <summary>Raised when an upload into the mailbox has ended.</summary>
        event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        /// <summary>Gets the mailbox.</summary>
        LantavoMailboxInfo MailboxInfo { get; }

        /// <summary>
        /// Prepares the module; authenticationNeeded asks a client to log on (client id, request, address),
        /// updateMailboxInfo stores a changed mailbox (true: with its user name and password).
        /// </summary>
        void Initialize(Action<Guid, LantavoMailboxRequest, Uri> authenticationNeeded, Action<LantavoMailboxInfo, bool> updateMailboxInfo, int authenticationTimeout);

        /// <summary>Whether deleted files are shredded.</summary>
        void SetUseSecureFileShredding(bool useSecureFileShredding);

        /// <summary>The root folder.</summary>
        Task<LantavoMailboxObject> GetRootAsync(Guid clientId);

        /// <summary>The parent folder of an object.</summary>
        Task<LantavoGetParentResult> GetParentAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request);

        /// <summary>The objects of a folder.</summary>
        Task<LantavoGetChildrenResult> GetChildrenAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request);

        /// <summary>Copies a file of the mailbox to the server; transferNeeded tells the client whether it has to send it.</summary>
        void DownloadFile(LantavoMailboxRequest request, Guid? interactionId, Action<bool> transferNeeded);

        /// <summary>Copies a file of the server into the mailbox.</summary>
        void UploadFile(LantavoMailboxRequest request);

        /// <summary>Tries to reach the mailbox.</summary>
        Task<LantavoTestConnectionResult> TestConnectionAsync(Guid clientId, LantavoMailboxRequest request);

        /// <summary>Tests whether a file can be written to the path of the request.</summary>
        Task<LantavoPathTestResult> TestPathAsync(Guid clientId, LantavoMailboxRequest request);

        /// <summary>Ends a log on with the authorization code the user got (or its cancellation).</summary>
        void FinishAuthentication(Guid requestId, string authorizationCode, bool canceled);

        /// <summary>Gives the temporary file to write an upload to, and where it goes in the mailbox.</summary>
        Task<LantavoMailboxUploadHelper> PrepareFileUploadAsync(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName);

        /// <summary>The path of a file of the mailbox on the server; null if it is not on the server.</summary>
        string GetServerFullPath(ILantavoFileInfoBasic fileInfoBasic);

        /// <summary>Removes the mailbox's content and the mailbox.</summary>
        Task DeleteMailboxAsync();

        /// <summary>Removes the mailbox's content.</summary>
        Task EmptyMailboxAsync();

        /// <summary>Packs the mailbox's content into a zip file; false if nothing could be packed.</summary>
        Task<bool> ZipMailboxAsync(string zipFilePath);
    }
}
