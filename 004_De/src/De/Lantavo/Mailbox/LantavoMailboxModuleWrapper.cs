namespace De.Lantavo.Mailbox
{
    using System;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;

    /// <summary>
    /// The mailbox manager's hold on one mailbox module: it hands the module the actions to ask a client
    /// to log on and to store a changed mailbox, passes its requests on and its finished events out, and
    /// refuses requests once disposed.
    /// </summary>
    public sealed class LantavoMailboxModuleWrapper : IDisposable
    {
        private readonly ILantavoMailboxModule _module;
        private readonly Action<Guid, LantavoMailboxRequest, Uri> _authenticationNeeded;
        private readonly Action<LantavoMailboxInfo, bool> _updateMailboxInfo;
        private readonly int _authenticationTimeout;
        private bool _disposed;

        /// <summary>
        /// Wraps a module; see <see cref="ILantavoMailboxModule.Initialize"/> for the actions.
        /// </summary>
        public LantavoMailboxModuleWrapper(ILantavoMailboxModule module, Action<Guid, LantavoMailboxRequest, Uri> authenticationNeeded, Action<LantavoMailboxInfo, bool> updateMailboxInfo, int authenticationTimeout)
        {
            _module = module ?? throw new ArgumentNullException(nameof(module));
            _authenticationNeeded = authenticationNeeded;
            _updateMailboxInfo = updateMailboxInfo;
            _authenticationTimeout = authenticationTimeout;
        }

        /// <summary>Raised when a download out of the mailbox has ended.</summary>
        public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        /// <summary>Raised when an upload into the mailbox has ended.</summary>
        public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        /// <summary>
        /// Prepares the module and passes its finished events on.
        /// </summary>
        public void Initialize()
        {
            _module.DownloadFinished += Module_DownloadFinished;
            _module.UploadFinished += Module_UploadFinished;
            _module.Initialize(_authenticationNeeded, _updateMailboxInfo, _authenticationTimeout);
        }

        /// <summary>The mailbox as the module holds it.</summary>
        public LantavoMailboxInfo RetrieveMailboxInfo() => _module.MailboxInfo;

        /// <inheritdoc cref="ILantavoMailboxModule.SetUseSecureFileShredding"/>
        public void SetUseSecureFileShredding(bool useSecureFileShredding) => Module.SetUseSecureFileShredding(useSecureFileShredding);

        /// <inheritdoc cref="ILantavoMailboxModule.GetRootAsync"/>
        public Task<LantavoMailboxObject> GetRootAsync(Guid clientId) => Module.GetRootAsync(clientId);

        /// <inheritdoc cref="ILantavoMailboxModule.GetParentAsync"/>
        public Task<LantavoGetParentResult> GetParentAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request) => Module.GetParentAsync(mailboxObject, clientId, request);

        /// <inheritdoc cref="ILantavoMailboxModule.GetChildrenAsync"/>
        public Task<LantavoGetChildrenResult> GetChildrenAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request) => Module.GetChildrenAsync(mailboxObject, clientId, request);

        /// <inheritdoc cref="ILantavoMailboxModule.DownloadFile"/>
        public void DownloadFile(LantavoMailboxRequest request, Guid? interactionId, Action<bool> transferNeeded) => Module.DownloadFile(request, interactionId, transferNeeded);

        /// <inheritdoc cref="ILantavoMailboxModule.UploadFile"/>
        public void UploadFile(LantavoMailboxRequest request) => Module.UploadFile(request);

        /// <inheritdoc cref="ILantavoMailboxModule.TestConnectionAsync"/>
        public Task<LantavoTestConnectionResult> TestConnectionAsync(Guid clientId, LantavoMailboxRequest request) => Module.TestConnectionAsync(clientId, request);

        /// <inheritdoc cref="ILantavoMailboxModule.TestPathAsync"/>
        public Task<LantavoPathTestResult> TestPathAsync(Guid clientId, LantavoMailboxRequest request) => Module.TestPathAsync(clientId, request);

        /// <inheritdoc cref="ILantavoMailboxModule.FinishAuthentication"/>
        public void FinishAuthentication(Guid requestId, string authorizationCode, bool canceled) => Module.FinishAuthentication(requestId, authorizationCode, canceled);

        /// <summary>
        /// Gives the temporary file to write an upload to, and where it goes; null once disposed.
        /// </summary>
        public Task<LantavoMailboxUploadHelper> PrepareFileUploadAsync(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName)
        {
            return _disposed ? Task.FromResult<LantavoMailboxUploadHelper>(null) : _module.PrepareFileUploadAsync(fileDestinationFolder, fileName, outputFileTypeExtension, doIncrementFileName);
        }

        /// <inheritdoc cref="ILantavoMailboxModule.GetServerFullPath"/>
        public string GetServerFullPath(ILantavoFileInfoBasic fileInfoBasic) => Module.GetServerFullPath(fileInfoBasic);

        /// <inheritdoc cref="ILantavoMailboxModule.DeleteMailboxAsync"/>
        public Task DeleteMailboxAsync() => Module.DeleteMailboxAsync();

        /// <inheritdoc cref="ILantavoMailboxModule.EmptyMailboxAsync"/>
        public Task EmptyMailboxAsync() => Module.EmptyMailboxAsync();

        /// <inheritdoc cref="ILantavoMailboxModule.ZipMailboxAsync"/>
        public Task<bool> ZipMailboxAsync(string zipFilePath) => Module.ZipMailboxAsync(zipFilePath);

        /// <summary>
        /// Stops passing events on and disposes the module.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _module.DownloadFinished -= Module_DownloadFinished;
            _module.UploadFinished -= Module_UploadFinished;
            _module.Dispose();
        }

        /// <summary>The module; a disposed wrapper refuses requests (InvalidOperationException, as for a module that is gone).</summary>
        private ILantavoMailboxModule Module => _disposed ? throw new InvalidOperationException("The mailbox module has been disposed.") : _module;

        private void Module_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e) => DownloadFinished?.Invoke(this, e);

        private void Module_UploadFinished(object sender, LantavoUploadFinishedEventArgs e) => UploadFinished?.Invoke(this, e);
    }
}
