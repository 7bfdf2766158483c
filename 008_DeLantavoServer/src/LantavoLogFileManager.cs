/*
 * Packs system or accounting log files into a temporary zip, hands it to the mailbox manager as an
 * upload and reports the outcome to the requesting client through the callback manager. The public
 * upload methods build the archive. DoUploadFile then copies it to the mailbox staging path, files
 * a mailbox request and stores that request with its request and client ids. When the mailbox
 * manager raises UploadFinished, the matching entry is looked up, the client is told whether the
 * upload succeeded, and the entry is removed. A missing or empty archive, a failed preparation or
 * a failed copy is instead reported to the client as unsuccessful straight away.
 */
namespace De.Lantavo.Server
{
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Mailbox;
    using Ninject;
    using System;
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public class LantavoLogFileManager : ILantavoLogFileManager
    {
        /// <summary>
        /// File containing a list of folders and files.
        /// </summary>
        private const string _systemLogFileListXml = "SystemLogFolders.xml";
        private readonly ILantavoSettingManager _settingManager;
        private readonly ILantavoAccountingLogManager _accountingLogManager;
        private readonly ILantavoMailboxManager _mailboxManager;
        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;

        /// <summary>
        /// Maps each filed mailbox request to its request id (Item1) and client id (Item2). An
        /// entry lives from DoUploadFile until the matching UploadFinished arrives.
        /// </summary>
        private readonly ConcurrentDictionary<LantavoMailboxRequest, Tuple<Guid, Guid>> _dictionaryMailboxRequestToRequestId;

        /// <summary>
        /// Subscribes to UploadFinished during construction, so completions are tracked for as long
        /// as the instance is attached to the mailbox manager.
        /// </summary>
        [Inject]
        public LantavoLogFileManager(
            ILantavoSettingManager settingManager,
            ILantavoAccountingLogManager accountingLogManager,
            ILantavoMailboxManager mailboxManager,
            ILantavoCallbackManager<ILantavoServiceCallback> callbackManager)
        {
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            _accountingLogManager = accountingLogManager ?? throw new ArgumentNullException(nameof(accountingLogManager));
            _mailboxManager = mailboxManager ?? throw new ArgumentNullException(nameof(mailboxManager));
            _mailboxManager.UploadFinished += this.MailboxManager_UploadFinished;
            _callbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
            _dictionaryMailboxRequestToRequestId = new ConcurrentDictionary<LantavoMailboxRequest, Tuple<Guid, Guid>>();
        }

        /// <summary>
        /// Static, so it can run before any instance exists. It passes SystemLogFolders.xml from
        /// the application base directory and the target folder to
        /// LantavoXmlManager.ReplaceXmlIfNecessary. UploadSystemLogFilesToMailbox later reads this
        /// file from the server data directory.
        /// </summary>
        public static void TryCreateProgramDataFiles(string targetFolder)
        {
            string sourceFolder = AppDomain.CurrentDomain.BaseDirectory;

            LantavoXmlManager.ReplaceXmlIfNecessary(_systemLogFileListXml, sourceFolder, targetFolder);
        }

        public void UploadSystemLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path)
        {
            string temporaryFileName = string.Empty;
            try
            {
                temporaryFileName = LantavoNewTools.GetTempFileName("zip");
                string baseDirectory = _settingManager.ServerDataDirectory;
                string fileListXml = Path.Combine(baseDirectory, _systemLogFileListXml);

                // create archive
                LantavoFileListHelper.CreateArchiveFromFileListXml(temporaryFileName, fileListXml, baseDirectory, true);

                // Local time to the minute, with an underscore between hour and minute instead of
                // a colon; the extension comes from the "zip" passed to FileUploadPreparations.
                string fileName = string.Format(CultureInfo.InvariantCulture, "SystemLog{0:yyyy-MM-ddTHH_mm}", DateTime.Now);

                ILantavoFileInfo temporaryFileInfo = new LantavoFileInfo(temporaryFileName);

                // A missing or zero-byte archive is not uploaded; the client gets an immediate
                // failure notification instead.
                if (File.Exists(temporaryFileName) && temporaryFileInfo.Size > 0)
                {
                    DoUploadFile(requestId, clientId, mailboxId, path, temporaryFileName, fileName);
                }
                else
                {
                    LantavoTracer.TraceError("System log archive {0} not created.", temporaryFileName);
                    this.NotifyClient(requestId, clientId, false);
                }
            }
            finally
            {
                // The temporary archive can be deleted because DoUploadFile has already copied it
                // to the staging path. The delete also runs when archiving throws.
                File.Delete(temporaryFileName);
            }
        }

        public void UploadAccountingLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path)
        {
            string temporaryFileName = string.Empty;
            try
            {
                // Here the temporary archive comes from the accounting log manager, with
                // DateTime.MinValue as the argument; the finally below still deletes it.
                temporaryFileName = this._accountingLogManager.RetrieveRawLogFileArchive(DateTime.MinValue);
                // The extension is stripped because FileUploadPreparations receives the extension
                // separately as "zip".
                string fileName = Path.GetFileNameWithoutExtension(_accountingLogManager.AccountingArchiveName(DateTime.Now));

                ILantavoFileInfo temporaryFileInfo = new LantavoFileInfo(temporaryFileName);

                if (File.Exists(temporaryFileName) && temporaryFileInfo.Size > 0)
                {
                    DoUploadFile(requestId, clientId, mailboxId, path, temporaryFileName, fileName);
                }
                else
                {
                    LantavoTracer.TraceError("Accounting log archive {0} not created.", temporaryFileName);
                    this.NotifyClient(requestId, clientId, false);
                }
            }
            finally
            {
                File.Delete(temporaryFileName);
            }
        }

        /// <summary>
        /// Stages the file and files the mailbox request. Only the four listed exception types
        /// become a failure notification; any other exception propagates to the caller.
        /// </summary>
        private void DoUploadFile(Guid requestId, Guid clientId, int mailboxId, string pathInMailbox, string sourceFile, string targetFileName)
        {
            LantavoMailboxUploadHelper helper = this._mailboxManager.FileUploadPreparations(pathInMailbox, targetFileName, "zip", mailboxId, false);

            if (helper != null)
            {
                try
                {
                    // Overwrites any file already at the staging path.
                    File.Copy(sourceFile, helper.TemporaryFullFilePath, true);

                    LantavoMailboxRequest request = new LantavoMailboxRequest(
                        LantavoMailboxRequestType.UploadLogZip,
                        new LantavoFileInfoBasic(helper.TemporaryFullFilePath),
                        new LantavoFileInfoBasic(helper.FinalMailboxId, helper.FinalFullFilePath));

                    // consider the scope
                    LantavoMailboxInfo mailbox = _mailboxManager.Presets.FirstOrDefault(x => x.Id == mailboxId);
                    // For Scan and ScanLocal mailboxes, the pathInMailbox argument is also set as
                    // the request's recipient email address.
                    if (mailbox != null && (mailbox.Group.Equals(LantavoMailboxGroup.Scan) || mailbox.Group.Equals(LantavoMailboxGroup.ScanLocal)))
                    {
                        request.CurrentRecipientEmailAddress = pathInMailbox;
                    }

                    // Stored before MailboxRequest is called, so an UploadFinished raised during
                    // that call already finds the entry. TryAdd leaves an existing entry for an
                    // equal key unchanged.
                    this._dictionaryMailboxRequestToRequestId.TryAdd(request, new Tuple<Guid, Guid>(requestId, clientId));

                    this._mailboxManager.MailboxRequest(request, Guid.Empty);
                }
                catch (UnauthorizedAccessException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (ArgumentException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (NotSupportedException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (IOException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
            }
            else
            {
                this.NotifyClient(requestId, clientId, false);
                LantavoTracer.TraceError("Error during file upload preparations.");
            }
        }

        /// <summary>
        /// Sends the result through the callback for clientId. ObjectDisposedException and
        /// InvalidOperationException are traced rather than thrown, so a failed notification does
        /// not break the upload path or the event handler.
        /// </summary>
        private void NotifyClient(Guid requestId, Guid clientId, bool success)
        {
            try
            {
                this._callbackManager.Execute(clientId, (service) => service.ServiceCallbackHandleServerFileUpload(requestId, success));
            }
            catch (ObjectDisposedException exception)
            {
                LantavoTracer.TraceError("Failed to send notification to client: {0}", exception.MessageAndType());
            }
            catch (InvalidOperationException exception)
            {
                LantavoTracer.TraceError("Failed to send notification to client: {0}", exception.MessageAndType());
            }
        }

        private void MailboxManager_UploadFinished(object sender, LantavoUploadFinishedEventArgs eventArgs)
        {
            try
            {
                if (eventArgs == null)
                {
                    return;
                }

                if (eventArgs.Request != null)
                {
                    // Requests that this class did not file are not in the dictionary and are
                    // ignored.
                    if (this._dictionaryMailboxRequestToRequestId.TryGetValue(eventArgs.Request, out Tuple<Guid, Guid> requestIds))
                    {
                        this.NotifyClient(requestIds.Item1, requestIds.Item2, eventArgs.Successful);

                        // Removed after notifying, so a later UploadFinished for the same request
                        // is ignored.
                        this._dictionaryMailboxRequestToRequestId.TryRemove(eventArgs.Request, out requestIds);
                    }
                }
            }
            catch (Exception exception)
            {
                // Catches every exception so a fault here does not propagate into the code that
                // raised the event.
                LantavoTracer.TraceException(exception);
            }
        }
    }
}
