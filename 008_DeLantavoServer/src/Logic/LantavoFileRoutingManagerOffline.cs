/*
 * Routes offline file interactions: an incoming interaction card is dispatched by its category to
 * a handler that adds a job file, asks for client file size detection, or requests a mailbox
 * download into the file pool, the image preset folder or the font preset folder. Every download
 * request that is issued is first registered in a concurrent catalog keyed by the mailbox request
 * id. When the mailbox manager raises DownloadFinished, the card is taken out of that catalog and
 * dispatched by category a second time, to a finisher. The finisher reports to the file detail
 * manager or registers an image or font entry. Derived classes can extend both dispatches by
 * overriding the two virtual switch methods and returning true for the categories they handle.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using Ninject;

    /// <summary>
    /// Holds no per-interaction state besides the catalog, so one instance serves all clients and
    /// interactions.
    /// </summary>
    public class LantavoFileRoutingManagerOffline : ILantavoFileRoutingManager
    {
        #region FIELDS

        private readonly ILantavoCallbackManager<ILantavoServiceCallback> _callbackManager;
        private readonly ILantavoFilePoolManager _filePoolManager;
        private readonly ILantavoFileDetailManagerOffline _fileDetailManagerOffline;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoImagePresetManager _imagePresetManager;
        private readonly ILantavoFontPresetManager _fontPresetManager;
        /// <summary>
        /// Maps a mailbox request id to the card waiting for that download. Entries are added in
        /// RequestDownload, which runs inside Task.Run work, and removed in
        /// MailboxManager_DownloadFinished, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileInteractionCard> _interactionCardCatalog;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// initializes a new instance of the LantavoFileRoutingManagerOffline class.
        /// </summary>
        [Inject]
        public LantavoFileRoutingManagerOffline(ILantavoCallbackManager<ILantavoServiceCallback> callbackManager, ILantavoMailboxManager mailboxManager, ILantavoFilePoolManager filePoolManager, ILantavoFileDetailManagerOffline fileDetailManagerOffline, ILantavoJobManager jobManager, ILantavoImagePresetManager imagePresetManager, ILantavoFontPresetManager fontPresetManager)
        {
            _callbackManager = callbackManager ?? throw new ArgumentNullException("callbackManager");
            MailboxManager = mailboxManager ?? throw new ArgumentNullException("mailboxManager");
            _filePoolManager = filePoolManager ?? throw new ArgumentNullException("filePoolManager");
            _fileDetailManagerOffline = fileDetailManagerOffline ?? throw new ArgumentNullException("fileDetailManagerOffline");
            _jobManager = jobManager ?? throw new ArgumentNullException("jobManager");
            _imagePresetManager = imagePresetManager ?? throw new ArgumentNullException("imagePresetManager");
            _fontPresetManager = fontPresetManager ?? throw new ArgumentNullException("fontPresetManager");

            // Every download finished by the mailbox manager comes back through
            // MailboxManager_DownloadFinished, which looks the request up in
            // _interactionCardCatalog.
            MailboxManager.DownloadFinished += this.MailboxManager_DownloadFinished;
            _interactionCardCatalog = new ConcurrentDictionary<Guid, LantavoFileInteractionCard>();
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Gets the mailbox manager.
        /// </summary>
        /// <value>
        /// The mailbox manager.
        /// </value>
        protected ILantavoMailboxManager MailboxManager { get; }

        #endregion

        #region METHODS

        #region Initiators

        /// <summary>
        /// A null card throws, but an unknown category is only traced, so callers get no signal
        /// that nothing happened.
        /// </summary>
        public void HandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            bool handled = this.DoHandleInitiateFileInteraction(interactionCard);
            if (!handled)
            {
                LantavoTracer.TraceError("unhandled {0}: '{1}'", nameof(LantavoInteractionCategory), interactionCard.InteractionCategory);
            }
        }

        /// <summary>
        /// Returns false when no case matches; a null card also ends here, because the
        /// null-conditional yields a null category that matches no case.
        /// </summary>
        protected virtual bool DoHandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            switch (interactionCard?.InteractionCategory)
            {
                case LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection:
                    this.HandleFileForAddWithoutSizeDetection(interactionCard);
                    return true;

                case LantavoInteractionCategory.RequestFileTransferWithExtendedClientFileSizeDetection:
                    this.HandleExtendedFileSizeDetectionInClient(interactionCard);
                    return true;

                case LantavoInteractionCategory.RequestImageTransfer:
                    this.HandleStampImage(interactionCard);
                    return true;

                case LantavoInteractionCategory.RequestFontTransfer:
                    this.HandleStampFont(interactionCard);
                    return true;
            }

            return false;
        }

        #endregion

        #region Finishers

        /// <summary>
        /// Mirrors the initiator switch but has no case for extended client size detection, since
        /// that initiator hands the card to the file detail manager without calling
        /// RequestDownload; such a card reaching here returns false.
        /// </summary>
        protected virtual bool DoFinishMailboxManagerDownload(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            switch (interactionCard?.InteractionCategory)
            {
                case LantavoInteractionCategory.RequestImageTransfer:
                    this.FinishStampImage(interactionCard, successful, filePath);
                    return true;

                case LantavoInteractionCategory.RequestFontTransfer:
                    this.FinishStampFont(interactionCard, successful, filePath);
                    return true;

                case LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection:
                    this.FinishFileForAddWithoutSizeDetection(interactionCard, successful, filePath);
                    return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Both arguments must be non-null. The card's FileInfoBasic is the download source and the
        /// given path is the target.
        /// </summary>
        protected void RequestDownload(LantavoFileInteractionCard interactionCard, string targetFileFullPath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (targetFileFullPath == null)
            {
                throw new ArgumentNullException("targetFileFullPath");
            }

            ILantavoFileInfoBasic sourceFileInfoBasic = interactionCard.FileInfoBasic;
            ILantavoFileInfoBasic targetFileInfoBasic = new LantavoFileInfoBasic(targetFileFullPath);

            LantavoMailboxRequest mailboxRequest = new LantavoMailboxRequest(LantavoMailboxRequestType.DownloadFile, sourceFileInfoBasic, targetFileInfoBasic);
            // The card is registered before the request is sent, so that a DownloadFinished event
            // for this request can always find it. If TryAdd fails, no download is requested and
            // the card is only traced, so its finisher will never run.
            if (this._interactionCardCatalog.TryAdd(mailboxRequest.RequestId, interactionCard))
            {
                this.MailboxManager.MailboxRequest(mailboxRequest, interactionCard.ClientId, interactionCard.InteractionId, interactionCard.CustomId);
            }
            else
            {
                // This cannot happen as Fingerprints are unique in an offline scenario. Nevertheless trace.
                LantavoTracer.TraceThisCannotHappen("duplicate InteractionCard for RequestId {0}", mailboxRequest.RequestId);
            }
        }

        /// <summary>
        /// A null card is ignored without tracing. The body runs in Task.Run, so exceptions inside
        /// it do not reach this method's caller directly.
        /// </summary>
        protected void DoHandleFileForAdd(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null)
            {
                return;
            }

            LantavoTaskExtensions.WaitNot(
                Task.Run(
                    () =>
                        {
                            // TemplateId.Value throws when the template id is null; callers must
                            // check it first, as HandleFileForAddWithoutSizeDetection does.
                            LantavoJobFile jobFile = this._jobManager.ConstructNewJobFile(null, interactionCard.FileInfoBasic.DisplayFullPath, interactionCard.TemplateId.Value);
                            jobFile.FileFingerprint = interactionCard.FileInfoBasic.Fingerprint;

                            // The client learns of the constructed job file before the server
                            // decides whether a transfer is needed.
                            this._callbackManager.Execute(interactionCard.ClientId, service => service.ServiceCallbackHandleJobFileConstructed(interactionCard.InteractionId, interactionCard.CustomId, jobFile));

                            string checkServerFilePath = null;
                            checkServerFilePath = this.MailboxManager.GetServerFullPath(interactionCard.FileInfoBasic);

                            // For 'ServerMailbox' the 'file to add' is already stored on a mailbox presumably accessible locally.
                            if (checkServerFilePath != null && interactionCard.FileInfoBasic.MailboxId != (int)LantavoViewMailboxId.Upload)
                            {
                                // Reply false tells the client no transfer is needed. The add is
                                // then finished at once with the server path and success true, so
                                // no download is requested and no catalog entry is made.
                                this._callbackManager.Execute(interactionCard.ClientId, service => service.ServiceCallbackProcessFileInteractionReply(interactionCard.InteractionId, interactionCard.CustomId, false));
                                this.DoFinishFileForAdd(interactionCard, true, checkServerFilePath);
                                return;
                            }

                            // Otherwise we need to download the file to our local file pool.
                            string sourceFileExtension = this.MailboxManager.GetExtension(interactionCard.FileInfoBasic);
                            // The pool name is the fingerprint plus the source extension, e.g.
                            // fingerprint "abc" with ".pdf" gives "abc.pdf", so the same
                            // fingerprint always maps to the same pool file.
                            string targetFileName = interactionCard.FileInfoBasic.Fingerprint + sourceFileExtension;

                            string targetFileFullPath = this._filePoolManager.CombinePathWithFileName(targetFileName);

                            // Within this class only HandleFileForAddWithoutSizeDetection calls
                            // this method, so this branch is taken for its cards. The detail
                            // manager is told the pool target before the download starts; derived
                            // callers with other categories skip this step.
                            if (interactionCard.InteractionCategory == LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection)
                            {
                                this._fileDetailManagerOffline.RequestClientFileSizeDetection(interactionCard, targetFileFullPath);
                            }

                            // From here the flow continues in MailboxManager_DownloadFinished,
                            // which calls FinishFileForAddWithoutSizeDetection and then
                            // DoFinishFileForAdd.
                            this.RequestDownload(interactionCard, targetFileFullPath);
                        }),
                "DoHandleFileForAdd");
        }

        /// <summary>
        /// Forwards failed downloads as well; the detail manager receives the successful flag and
        /// decides what to do. A null card is ignored.
        /// </summary>
        protected void DoFinishFileForAdd(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            if (interactionCard == null)
            {
                return;
            }

            this._fileDetailManagerOffline.DownloadComplete(interactionCard, filePath, successful);
        }

        /// <summary>
        /// Produces "LantavoInteractionCategory 'X': &lt;message&gt;" with the inner format
        /// applied first.
        /// </summary>
        protected static string InteractionCategoryMessage(LantavoInteractionCategory interactionCategory, string format, params object[] args)
        {
            // The inner format is applied first and its result becomes the third argument of the
            // outer one. For example, category RequestImageTransfer with "'{0}' expected." and
            // RequestFontTransfer gives "LantavoInteractionCategory 'RequestImageTransfer':
            // 'RequestFontTransfer' expected.".
            return LantavoNewToolsPortable.ExceptionFormat("{0} '{1}': {2}", nameof(LantavoInteractionCategory), interactionCategory, LantavoNewToolsPortable.ExceptionFormat(format, args));
        }

        protected static string InteractionCategoryMessage(LantavoInteractionCategory interactionCategory, LantavoInteractionCategory expectedCategory)
        {
            return InteractionCategoryMessage(interactionCategory, "'{0}' expected.", expectedCategory);
        }

        #endregion

        /// <summary>
        /// Repeats the category check the dispatcher already made, so a direct call with the wrong
        /// card still fails with a clear message. The template id check protects the later
        /// TemplateId.Value read in DoHandleFileForAdd.
        /// </summary>
        private void HandleFileForAddWithoutSizeDetection(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection),
                    "interactionCard");
            }

            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The ID of the template must not be null."),
                    "interactionCard");
            }

            this.DoHandleFileForAdd(interactionCard);
        }

        /// <summary>
        /// Any exception thrown here during a finish reaches the try/catch in
        /// MailboxManager_DownloadFinished and is traced rather than propagated.
        /// </summary>
        private void FinishFileForAddWithoutSizeDetection(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection),
                    "interactionCard");
            }

            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, "The ID of the template must not be null."),
                    "interactionCard");
            }

            // The path passed on is the download target that RequestDownload chose, taken from the
            // finished request.
            this.DoFinishFileForAdd(interactionCard, successful, filePath);
        }

        /// <summary>
        /// Requests no download; the card's own FullPath, not a pool path, is given to the file
        /// detail manager for client-side size detection.
        /// </summary>
        private void HandleExtendedFileSizeDetectionInClient(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestFileTransferWithExtendedClientFileSizeDetection)
            {
                throw new ArgumentException(
                    InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestFileTransferWithExtendedClientFileSizeDetection),
                    "interactionCard");
            }

            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException(
                    "The ID of the template must not be null.",
                    "interactionCard");
            }

            this._fileDetailManagerOffline.RequestClientFileSizeDetection(interactionCard, interactionCard.FileInfoBasic.FullPath);
        }

        /// <summary>
        /// The file name is resolved synchronously, so a missing name throws to the caller. Only
        /// path building and the download request run in the background task.
        /// </summary>
        private void HandleStampImage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestImageTransfer)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestImageTransfer), "interactionCard");
            }

            string fileName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("The basic file information must contain a file name.", "interactionCard");
            }

            LantavoTaskExtensions.WaitNot(
                Task.Run(() =>
                    {
                        // Unlike the file pool, the image preset target keeps the original file
                        // name rather than the fingerprint.
                        string localFileFullPath = this._imagePresetManager.CombinePathWithFileName(fileName);
                        this.RequestDownload(interactionCard, localFileFullPath);
                    }),
                "HandleStampImage");
        }

        private void FinishStampImage(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestImageTransfer)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestImageTransfer), "interactionCard");
            }

            // An image entry is added only after a successful download; on failure nothing is
            // registered and nothing is reported.
            bool added = successful ? this._imagePresetManager.AddImageEntry(filePath) : false;
        }

        private void HandleStampFont(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestFontTransfer)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestFontTransfer), "interactionCard");
            }

            // Same synchronous name check as HandleStampImage, so a bad card fails before any
            // background work starts.
            string fileName = this.MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("The basic file information must contain a file name.", "interactionCard");
            }

            LantavoTaskExtensions.WaitNot(
                Task.Run(() =>
                {
                    // The font preset target also keeps the original file name.
                    string localFileFullPath = this._fontPresetManager.CombinePathWithFileName(fileName);
                    this.RequestDownload(interactionCard, localFileFullPath);
                }),
                "HandleStampFont");
        }

        private void FinishStampFont(LantavoFileInteractionCard interactionCard, bool successful, string filePath)
        {
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.RequestFontTransfer)
            {
                throw new ArgumentException(InteractionCategoryMessage(interactionCard.InteractionCategory, LantavoInteractionCategory.RequestFontTransfer), "interactionCard");
            }

            // A font entry is added only on success, as with images.
            bool added = successful ? this._fontPresetManager.AddFontEntry(filePath) : false;
        }

        /// <summary>
        /// The whole body sits in try/catch so that no finisher exception escapes into the mailbox
        /// manager that raised the event.
        /// </summary>
        private void MailboxManager_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
        {
            // No exception may be thrown out in event handler!
            try
            {
                // A null event args or request cannot be matched to a card, so the event is
                // dropped after tracing.
                if (e?.Request == null)
                {
                    LantavoTracer.TraceError("invalid {0}", nameof(LantavoDownloadFinishedEventArgs));
                    return;
                }

                // TryRemove lets each card be finished at most once; a repeated event for the same
                // RequestId finds no entry and falls to the else branch.
                if (this._interactionCardCatalog.TryRemove(e.Request.RequestId, out LantavoFileInteractionCard interactionCard) && interactionCard != null)
                {
                    if (!e.Successful)
                    {
                        // A failed download is only traced at debug level here and is still
                        // dispatched, with successful false, so each finisher sees the failure.
                        LantavoTracer.TraceDebug("Download failed for {0} [MailboxId={1}]", interactionCard.FileInfoBasic.FullPath, interactionCard.FileInfoBasic.MailboxId);
                    }

                    // The request's target mailbox object supplies the local path the finishers
                    // register or report.
                    bool handled = this.DoFinishMailboxManagerDownload(interactionCard, e.Successful, e.Request.TargetMailboxObject.FullPath);
                    if (!handled)
                    {
                        LantavoTracer.TraceError("unhandled {0}: '{1}'", nameof(LantavoInteractionCategory), interactionCard.InteractionCategory);
                    }
                }
                else
                {
                    // Also reached when the catalog held the id with a null card.
                    LantavoTracer.TraceThisCannotHappen("no InteractionCard for RequestId {0}", e.Request.RequestId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are traced and swallowed; the card has already been removed, so the
                // interaction will not be retried here.
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
