namespace De.Lantavo.Server.Azure.FileTransfer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Threading.Tasks;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Mailbox;

    /// <summary>
    /// The mailbox module of a file system. With a root folder it serves that folder of the server; without
    /// one (the "Local File System" mailbox) it stands for the files of the client's own file system, which
    /// reach the server through the file transfer: a download asks the client to send the file and saves it
    /// to the request's target.
    /// </summary>
    public sealed class LantavoServerFileSystemModule : ILantavoMailboxModule
    {
        private readonly string _rootPath;
        private readonly ILantavoFileTransferManager _fileTransferManager;
        private bool _useSecureFileShredding;

        /// <summary>
        /// Creates the module.
        /// </summary>
        /// <param name="mailboxInfo">The mailbox.</param>
        /// <param name="rootPath">The folder of the server the mailbox serves; null for the client's file system.</param>
        /// <param name="fileTransferManager">Receives the files of the client's file system; not needed with a root folder.</param>
        public LantavoServerFileSystemModule(LantavoMailboxInfo mailboxInfo, string rootPath, ILantavoFileTransferManager fileTransferManager)
        {
            MailboxInfo = mailboxInfo ?? throw new ArgumentNullException(nameof(mailboxInfo));
            if (rootPath == null && fileTransferManager == null)
            {
                throw new ArgumentNullException(nameof(fileTransferManager));
            }

            _rootPath = rootPath;
            _fileTransferManager = fileTransferManager;
        }

        /// <inheritdoc/>
        public event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        /// <inheritdoc/>
        public event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        /// <inheritdoc/>
        public LantavoMailboxInfo MailboxInfo { get; }

        /// <summary>
        /// Nothing to prepare: a file system needs no log on.
        /// </summary>
        public void Initialize(Action<Guid, LantavoMailboxRequest, Uri> authenticationNeeded, Action<LantavoMailboxInfo, bool> updateMailboxInfo, int authenticationTimeout)
        {
            if (_rootPath != null)
            {
                Directory.CreateDirectory(_rootPath);
            }
        }

        /// <inheritdoc/>
        public void SetUseSecureFileShredding(bool useSecureFileShredding)
        {
            _useSecureFileShredding = useSecureFileShredding;
        }

        /// <inheritdoc/>
        public Task<LantavoMailboxObject> GetRootAsync(Guid clientId)
        {
            return Task.FromResult(new LantavoMailboxObject(MailboxInfo.Id, _rootPath ?? string.Empty, true));
        }

        /// <inheritdoc/>
        public Task<LantavoGetParentResult> GetParentAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request)
        {
            string path = ServerPath(mailboxObject?.FullPath);
            if (path == null || !IsInside(path) || string.Equals(Full(path), Full(_rootPath), StringComparison.OrdinalIgnoreCase))
            {
                return Task.FromResult(new LantavoGetParentResult(null, Error(LantavoMailboxErrorType.PathNotFound, mailboxObject?.FullPath)));
            }

            return Task.FromResult(new LantavoGetParentResult(new LantavoMailboxObject(MailboxInfo.Id, Path.GetDirectoryName(Full(path)), true), null));
        }

        /// <inheritdoc/>
        public Task<LantavoGetChildrenResult> GetChildrenAsync(LantavoMailboxObject mailboxObject, Guid clientId, LantavoMailboxRequest request)
        {
            string path = ServerPath(mailboxObject?.FullPath);
            if (path == null || !IsInside(path) || !Directory.Exists(path))
            {
                return Task.FromResult(new LantavoGetChildrenResult(null, Error(LantavoMailboxErrorType.PathNotFound, mailboxObject?.FullPath)));
            }

            IEnumerable<LantavoMailboxObject> children = Directory.EnumerateDirectories(path).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Select(x => new LantavoMailboxObject(MailboxInfo.Id, x, true))
                .Concat(Directory.EnumerateFiles(path).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).Select(x => new LantavoMailboxObject(MailboxInfo.Id, x, false)))
                .ToList();
            return Task.FromResult(new LantavoGetChildrenResult(children, null));
        }

        /// <summary>
        /// Copies the request's source to its target: from the served folder directly, from the client's
        /// file system through the file transfer of the client's interaction. DownloadFinished tells the end.
        /// </summary>
        public void DownloadFile(LantavoMailboxRequest request, Guid? interactionId, Action<bool> transferNeeded)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string target = request.TargetMailboxObject?.FullPath;
            if (_rootPath == null)
            {
                if (interactionId == null || target == null)
                {
                    LantavoTracer.TraceWarning("Download {0} from the client's file system without an interaction or a target.", request.RequestId);
                    transferNeeded?.Invoke(false);
                    OnDownloadFinished(request, false);
                    return;
                }

                _fileTransferManager.HandleInitiateSaveFile(interactionId.Value, null, target, -1, successful => OnDownloadFinished(request, successful));
                transferNeeded?.Invoke(true);
                return;
            }

            transferNeeded?.Invoke(false);
            OnDownloadFinished(request, Copy(ServerPath(request.SourceMailboxObject?.FullPath), target));
        }

        /// <summary>
        /// Copies the request's source (a file of the server) into the served folder. The client's file
        /// system takes no uploads. UploadFinished tells the end.
        /// </summary>
        public void UploadFile(LantavoMailboxRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            string target = ServerPath(request.TargetMailboxObject?.FullPath);
            bool successful = _rootPath != null && MailboxInfo.CanBeWritten && target != null && IsInside(target) && Copy(request.SourceMailboxObject?.FullPath, target);
            OnUploadFinished(request, successful);
        }

        /// <summary>
        /// The client's file system counts as reachable; a served folder when it exists.
        /// </summary>
        public Task<LantavoTestConnectionResult> TestConnectionAsync(Guid clientId, LantavoMailboxRequest request)
        {
            bool reachable = _rootPath == null || Directory.Exists(_rootPath);
            return Task.FromResult(new LantavoTestConnectionResult(reachable, reachable ? null : Error(LantavoMailboxErrorType.PathNotFound, _rootPath)));
        }

        /// <summary>
        /// Tells whether the file of the request's test path exists in the served folder, with the next free
        /// name "name (n).ext".
        /// </summary>
        public Task<LantavoPathTestResult> TestPathAsync(Guid clientId, LantavoMailboxRequest request)
        {
            string path = ServerPath(request?.TestPathObject?.FullPath);
            if (path == null || !IsInside(path))
            {
                return Task.FromResult(new LantavoPathTestResult { MailboxException = Error(LantavoMailboxErrorType.PathNotFound, request?.TestPathObject?.FullPath) });
            }

            string schema = Path.GetFileNameWithoutExtension(path) + " ({0})" + Path.GetExtension(path);
            int counter = NextFreeCounter(Path.GetDirectoryName(path), schema);
            return Task.FromResult(new LantavoPathTestResult
            {
                FileAlreadyExists = File.Exists(path),
                SuggestedFileName = Path.GetFileName(path),
                NextBestFileName = string.Format(CultureInfo.InvariantCulture, schema, counter),
                NewNamingSchema = schema,
                NamingSchemaCounter = counter,
            });
        }

        /// <summary>
        /// Nothing to finish: a file system needs no log on.
        /// </summary>
        public void FinishAuthentication(Guid requestId, string authorizationCode, bool canceled)
        {
        }

        /// <summary>
        /// A temporary file of the server and the path the upload takes in the served folder (the next free
        /// "name (n).ext" if the name is taken and doIncrementFileName is set).
        /// </summary>
        public Task<LantavoMailboxUploadHelper> PrepareFileUploadAsync(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName)
        {
            string folder = ServerPath(fileDestinationFolder) ?? fileDestinationFolder;
            string finalPath = Path.Combine(folder, fileName + "." + outputFileTypeExtension);
            if (doIncrementFileName && File.Exists(finalPath))
            {
                string schema = fileName + " ({0})." + outputFileTypeExtension;
                finalPath = Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, schema, NextFreeCounter(folder, schema)));
            }

            return Task.FromResult(new LantavoMailboxUploadHelper(LantavoNewTools.GetTempFileName(outputFileTypeExtension, false), MailboxInfo.Id, finalPath));
        }

        /// <summary>
        /// The path of a file of the served folder; null for the client's file system.
        /// </summary>
        public string GetServerFullPath(ILantavoFileInfoBasic fileInfoBasic)
        {
            string path = ServerPath(fileInfoBasic?.FullPath);
            return path != null && IsInside(path) ? path : null;
        }

        /// <inheritdoc/>
        public Task DeleteMailboxAsync()
        {
            return Task.Run(() =>
            {
                if (_rootPath != null && Directory.Exists(_rootPath))
                {
                    Directory.Delete(_rootPath, true);
                }
            });
        }

        /// <inheritdoc/>
        public Task EmptyMailboxAsync()
        {
            return Task.Run(() =>
            {
                if (_rootPath != null && Directory.Exists(_rootPath))
                {
                    LantavoNewTools.CreateOrClearDirectory(_rootPath, _useSecureFileShredding);
                }
            });
        }

        /// <inheritdoc/>
        public Task<bool> ZipMailboxAsync(string zipFilePath)
        {
            return Task.Run(() =>
            {
                if (_rootPath == null || !Directory.Exists(_rootPath))
                {
                    return false;
                }

                ZipFile.CreateFromDirectory(_rootPath, zipFilePath);
                return true;
            });
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        private static string Full(string path) => Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        private static int NextFreeCounter(string folder, string schema)
        {
            int counter = 1;
            while (File.Exists(Path.Combine(folder, string.Format(CultureInfo.InvariantCulture, schema, counter))))
            {
                counter++;
            }

            return counter;
        }

        private LantavoMailboxError Error(LantavoMailboxErrorType errorType, string path) => new LantavoMailboxError(errorType, path ?? string.Empty, MailboxInfo.Id);

        /// <summary>A path of the mailbox as a path of the server (relative ones below the root); null for the client's file system.</summary>
        private string ServerPath(string path)
        {
            if (_rootPath == null || path == null)
            {
                return null;
            }

            return Path.IsPathRooted(path) ? path : Path.Combine(_rootPath, path);
        }

        private bool IsInside(string path)
        {
            string root = Full(_rootPath) + Path.DirectorySeparatorChar;
            return (Full(path) + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private bool Copy(string source, string target)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(source, target, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                LantavoTracer.TraceException(ex, "Cannot copy {0} to {1}", source, target);
                return false;
            }
        }

        private void OnDownloadFinished(LantavoMailboxRequest request, bool successful) => DownloadFinished?.Invoke(this, new LantavoDownloadFinishedEventArgs(request, successful));

        private void OnUploadFinished(LantavoMailboxRequest request, bool successful) => UploadFinished?.Invoke(this, new LantavoUploadFinishedEventArgs(request, successful));
    }
}
