namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using Ninject;

    /// <summary>
    /// Server side of client file transfer. It wraps a transfer assistant whose receiver proxy
    /// turns each transfer step into a client callback, and it resolves fingerprints to stored
    /// files for sending back to clients.
    /// </summary>
    public sealed class LantavoFileTransferManager : ILantavoFileTransferManager, IDisposable
    {
        private readonly ILantavoFileTransferAssistant _fileTransferAssistant;
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoSheetManager _sheetManager;
        private bool _disposed;
        private readonly object _requestFileUploadLock = new object();

        /// <summary>
        /// initializes a new instance of the LantavoFileTransferManager class.
        /// </summary>
        [Inject]
        public LantavoFileTransferManager(ILantavoCallbackManager<ILantavoServiceCallback> callbackManager, ILantavoJobManager jobManager, ILantavoSettingManager settingManager, ILantavoFileSystemFactory fileSystemFactory, ILantavoSheetManager sheetManager)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            if (fileSystemFactory == null)
            {
                throw new ArgumentNullException("fileSystemFactory");
            }

            this._callbackManager = callbackManager ?? throw new ArgumentNullException("callbackManager");
            this._jobManager = jobManager ?? throw new ArgumentNullException("jobManager");

            // The sheet manager is optional only on offline servers. Elsewhere a null one throws,
            // so the fallback lookup below can always run.
            if (!LantavoNewToolsPortable.IsOffline(settingManager.ServerType) && sheetManager == null)
            {
                throw new ArgumentNullException("sheetManager");
            }

            _sheetManager = sheetManager;

            // Package size comes from the server settings and fixes the chunk size of every
            // package sent through CallSaveFilePackage.
            this._fileTransferAssistant = new LantavoFileTransferAssistant(
                new LantavoFileReceiverProxy(
                    this.CallInitiateFileInteraction,
                    this.CallBeginSaveFile,
                    this.CallEndSaveFile,
                    this.CallCancelSaveFile,
                    this.CallSaveFilePackage),
                fileSystemFactory,
                settingManager.ServerSetting.UploadPackageSize);
        }

        #region PROPERTIES

        #endregion

        #region METHODS

        #region INTERFACE ILantavoFileTransferManager

        /// <summary>
        /// A client requests the download of files from the server.
        /// If any file is not accessible and transferOnlyIfNoUnavailable is set, no file transfer will be started.
        /// </summary>
        public IEnumerable<string> RequestFileUpload(Guid clientId, Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (fileFingerprints == null)
            {
                throw new ArgumentNullException("fileFingerprints");
            }

            // Serialises whole upload requests, so two concurrent requests cannot interleave their
            // lookups and starts. The uploads themselves are started on a task and are not covered
            // by the lock.
            lock (this._requestFileUploadLock)
            {
                // Looks up all fingerprints in one call. A fingerprint missing from the result, or
                // mapped to null, counts as unavailable in the first pass.
                var localFilePaths = this._jobManager.GetFilePoolFilePathsByFingerprints(fileFingerprints, false);

                var availableFingerprints = new List<string>();

                var unavailableFingerprints = new List<string>();

                foreach (string fileFingerprint in fileFingerprints)
                {
                    string filePath;
                    if (localFilePaths.TryGetValue(fileFingerprint, out filePath) && filePath != null)
                    {
                        // Existence on disk is checked only when checkFiles is set. Otherwise a
                        // pool entry counts as available even if the file is gone.
                        if (checkFiles && !IsLocallyAccessible(filePath))
                        {
                            unavailableFingerprints.Add(fileFingerprint);
                            LantavoTracer.TraceWarning("unaccessible: {1} [{0}] {2}", "?", filePath, fileFingerprint);
                        }
                        else
                        {
                            availableFingerprints.Add(fileFingerprint);
                        }
                    }
                    else
                    {
                        unavailableFingerprints.Add(fileFingerprint);
                        // Could not be a warning as it might occur when calling GetUploadFiles at client (like PreviewManager) with LantavoInteractionCategory.SendFileBackToClient.                       
                    }
                }

                // Second pass: fingerprints not found in the job pool are retried through the
                // sheet manager. Any hit replaces the entry in localFilePaths, so the upload below
                // uses the sheet path.
                var unavailableFingerprintsInsideSheets = new List<string>();
                foreach (var fileFingerprint in unavailableFingerprints)
                {
                    var filePath = _sheetManager?.GetFilePoolFilePathByFingerprint(fileFingerprint);
                    if (filePath != null)
                    {
                        if (checkFiles && !IsLocallyAccessible(filePath))
                        {
                            unavailableFingerprintsInsideSheets.Add(fileFingerprint);
                            LantavoTracer.TraceWarning("unaccessible: {1} [{0}] {2}", "?", filePath, fileFingerprint);
                        }
                        else
                        {
                            availableFingerprints.Add(fileFingerprint);
                            localFilePaths[fileFingerprint] = filePath;
                        }
                    }
                    else
                    {
                        unavailableFingerprintsInsideSheets.Add(fileFingerprint);
                        // Could not be a warning as it might occur when calling GetUploadFiles at client (like PreviewManager) with LantavoInteractionCategory.SendFileBackToClient.                       
                    }
                }
                // Only fingerprints that failed both lookups remain unavailable. For example, 3
                // requested, 1 in the pool and 1 in a sheet leaves 1 unavailable.
                unavailableFingerprints = unavailableFingerprintsInsideSheets;

                // With transferOnlyIfNoUnavailable, a single missing file cancels all transfers,
                // and the unavailable list is still returned.
                if (0 != unavailableFingerprints.Count && transferOnlyIfNoUnavailable)
                {
                    LantavoTracer.TraceInfo("Transfer not started due to unavailable fingerprints.");
                    return unavailableFingerprints;
                }

                // Uploads start in the background, and the caller gets the unavailable list
                // without waiting for any transfer to finish.
                LantavoTaskExtensions.WaitNot(
                    Task.Run(() =>
                        {
                            foreach (string fileFingerprint in availableFingerprints)
                            {
                                // Every available fingerprint has a non-null entry in
                                // localFilePaths from one of the two passes, so this indexer
                                // lookup succeeds.
                                ILantavoFileInfoBasic fileInfoBasic = new LantavoFileInfo(localFilePaths[fileFingerprint], fileFingerprint);

                                this.InitiateFileInteraction(clientId, customId, uploadCategory, fileInfoBasic, null, null);
                            }
                        }),
                    "RequestFileUpload");

                return unavailableFingerprints;
            }
        }

        /// <summary>
        /// A client requests the given client or server file transfer by sending the client file information
        /// by prior calling the <see cref="InitiateFileInteraction"/> method. It is furthermore possible to
        /// specify a file detection option to declare how a file size has to be provided at the client side.
        /// The transfer process might involve some file copies from a network device to local device. Therefore
        /// the first transfer step is to configure the client to detect and provide the file sizes if needed.
        /// For an easy exchange of file size, the callback service interface provides the callback method
        /// <see cref="ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction"/> 
        /// to exchange the original client file information and the resulting file information,
        /// which so far provides informations about server mailbox of the transfered file and the internal
        /// file path. An additional <see cref="Action"/> is offered to deliver the internal interaction id.
        /// </summary>
        public Guid InitiateFileInteraction(Guid clientId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            return this._fileTransferAssistant.InitiateFileInteraction(clientId, customId, interactionCategory, fileInfoBasic, fileDetectionOption, handleInteractionId);
        }

        /// <summary>
        /// A client informs the server, if a previously initiated interaction will be carried out,
        /// or if the interaction is finished due to the server file or client information.
        /// The information transfer will be executed via service callback method
        /// <see cref="ILantavoServiceCallback.ServiceCallbackHandleJobFileConstructed"/>
        /// or via <see cref="ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction"/>, if further data is required.
        /// </summary>
        public void HandleProcessFileInteractionReply(Guid clientId, Guid interactionId, bool transferNeeded)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // False means the assistant has no record of this interaction id; that case is only
            // traced.
            if (!this._fileTransferAssistant.HandleProcessFileInteractionReply(interactionId, transferNeeded))
            {
                LantavoTracer.TraceThisCannotHappen("HandleProcessFileInteractionReply({0}, {1}, {2}) without InitiateFileInteraction.", clientId, interactionId, transferNeeded);
            }
        }

        public void CallProcessFileInteractionReply(Guid senderId, Guid interactionId, Guid? customId, bool transferNeeded)
        {
            this._callbackManager.Execute(senderId, service => service.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded));
        }

        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
        {
            this._fileTransferAssistant.HandleInitiateSaveFile(interactionId, customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
        }

        public void HandleBeginSaveFile(Guid interactionId)
        {
            this._fileTransferAssistant.HandleBeginSaveFile(interactionId);
        }

        public void HandleEndSaveFile(Guid interactionId)
        {
            this._fileTransferAssistant.HandleEndSaveFile(interactionId);
        }

        public void HandleCancelSaveFile(Guid interactionId)
        {
            this._fileTransferAssistant.HandleCancelSaveFile(interactionId);
        }

        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            this._fileTransferAssistant.HandleSaveFilePackage(interactionId, package);
        }

        #endregion INTERFACE ILantavoFileTransferManager

        /// <summary>
        /// Any path error or denied access counts as not accessible instead of propagating. A null
        /// path returns false without touching the file system.
        /// </summary>
        private static bool IsLocallyAccessible(string filePath)
        {
            if (filePath == null)
            {
                return false;
            }

            try
            {
                return File.Exists(filePath);
            }
            catch (ArgumentException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws an ArgumentException, if the file path is empty or invalid.");
                return false;
            }
            catch (PathTooLongException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a PathTooLongException, if the file path exceed the system-defined maximum length.");
                return false;
            }
            catch (NotSupportedException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a NotSupportedException, if the file path contains a colon in the middle of the string.");
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws an UnauthorizedAccessException, if the access to the file is denied.");
                return false;
            }
            catch (System.Security.SecurityException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a SecurityException, if the caller does not have the required permission.");
                return false;
            }
        }

        private void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            this._callbackManager.Execute(receiverId, service => service.ServiceCallbackInitiateFileInteraction(
                interactionId,
                customId,
                interactionCategory,
                LantavoFileInfoBasic.CreateFrom(fileInfoBasic),
                fileDetectionOption));
        }

        private void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            this._callbackManager.Execute(receiverId, service => service.ServiceCallbackBeginSaveFile(interactionId, customId));
        }

        private void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            this._callbackManager.Execute(receiverId, service => service.ServiceCallbackEndSaveFile(interactionId, customId));
        }

        private void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            this._callbackManager.Execute(receiverId, service => service.ServiceCallbackCancelSaveFile(interactionId, customId));
        }

        private void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
        {
            this._callbackManager.Execute(receiverId, service => service.ServiceCallbackSaveFilePackage(interactionId, customId, package));
        }

        #region DISPOSE

        /// <summary>
        /// Idempotent. The assistant is disposed only on explicit Dispose, and every later public
        /// interface call throws ObjectDisposedException; the Handle…SaveFile forwarders below do
        /// not check.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this._fileTransferAssistant?.Dispose();
            }

            this._disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion DISPOSE

        #endregion
    }
}
