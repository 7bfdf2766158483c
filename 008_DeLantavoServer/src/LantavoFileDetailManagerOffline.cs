/*
 * Tracks client-side file size detection for one interaction at a time. A request checks the
 * interaction card and, for offline-with-print, loads the stored file detail by fingerprint. It
 * then registers a detection card in a concurrent catalog keyed by interaction id and asks the
 * client, through a callback, to run detection. The client's init, per-page and finished reports
 * are queued on that card as subprocesses with order numbers 1, 2 + page index and 2 + page count;
 * they merge data into the card's FileDetail, store it and notify the client. A card leaves the
 * catalog only once both the finished report and the download completion are recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.Lantavo.Common;
using System.Threading.Tasks;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Server
{
    public class LantavoFileDetailManagerOffline : ILantavoFileDetailManagerOffline
    {
        #region Private field(s)

        /// <summary>
        /// Catalog keyed by InteractionId; TryAdd refuses a second card for the same id, and
        /// entries leave only through RemoveDetectionCard.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileDetailManagerDetectionCard> _detectionCardCatalog = new ConcurrentDictionary<Guid, LantavoFileDetailManagerDetectionCard>();

        #endregion

        #region Protected properties

        /// <summary>
        /// Used to look up stored file details by fingerprint, to store the final detail, and to
        /// build the job file and job page objects sent to clients.
        /// </summary>
        protected ILantavoJobManager JobManager { get; }

        protected ILantavoCallbackManager<ILantavoServiceCallback> CallbackManager { get; }

        protected ILantavoSettingManager SettingManager { get; }

        #endregion

        #region Construction

        /// <summary>
        /// Ninject constructor; each dependency is required, and a null one throws
        /// ArgumentNullException before any state is set.
        /// </summary>
        [Inject]
        public LantavoFileDetailManagerOffline(
            ILantavoJobManager jobManager,
            ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
            ILantavoSettingManager settingManager)
        {
            JobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
            CallbackManager = callbackManager ?? throw new ArgumentNullException(nameof(callbackManager));
            SettingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
        }

        #endregion

        #region ILantavoFileDetailManagerOffline Members

        /// <summary>
        /// Starts detection for an AddFileWithoutSizeDetection or OfflineWithPrint interaction; any
        /// other category, a null card or a null template id throws before anything is registered.
        /// On a duplicate interaction id, the method traces and returns without calling the client.
        /// </summary>
        public void RequestClientFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException(nameof(interactionCard));
            }
            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException("The ID of the template must not be null.", nameof(interactionCard));
            }
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddFileWithoutSizeDetection &&
                interactionCard.InteractionCategory != LantavoInteractionCategory.OfflineWithPrint)
            {
                throw new ArgumentException(
                    LantavoNewToolsPortable.ExceptionFormat(
                        "InteractionCategory is '{0}' instead of '{1}' or '{2}'.",
                        interactionCard.InteractionCategory, LantavoInteractionCategory.AddFileWithoutSizeDetection, LantavoInteractionCategory.OfflineWithPrint),
                    nameof(interactionCard));
            }

            // Attempt to retrieve existing file details according to fingerprint.
            LantavoFileDetail fileDetail = null;
            // Only OfflineWithPrint looks up a stored detail. AddFileWithoutSizeDetection always
            // passes a null detail, so AddDetectionCard reads the size from filePath on disk
            // instead.
            if (interactionCard.InteractionCategory == LantavoInteractionCategory.OfflineWithPrint)
            {
                // When the server type itself counts as offline-with-print, the lookup is skipped
                // and fileDetail stays null, so the card falls back to disk values just as for a
                // plain add.
                if (LantavoNewToolsPortable.IsOfflineWithPrint(SettingManager.ServerType))
                {
                    LantavoTracer.TraceWarning("Skipped FileDetail retrieval for FileFingerprint '{0}'. (FilePath: '{1}')",
                        interactionCard.FileInfoBasic.Fingerprint, interactionCard.FileInfoBasic.FullPath);
                }
                else
                {
                    // Actually retrieve.
                    fileDetail = JobManager.RetrieveFileDetailByFingerprint(interactionCard.FileInfoBasic.Fingerprint);
                    // An unknown fingerprint throws KeyNotFoundException at this point, so no card
                    // is created and the client is never called.
                    if (fileDetail == null)
                    {
                        throw new KeyNotFoundException(
                            LantavoNewToolsPortable.ExceptionFormat(
                                "Unknown FileFingerprint '{0}'. (FilePath: '{1}')",
                                interactionCard.FileInfoBasic.Fingerprint, interactionCard.FileInfoBasic.FullPath));
                    }
                }
            }

            // Create and add detection card to catalog.
            LantavoFileDetailManagerDetectionCard detectionCard = AddDetectionCard(interactionCard, filePath, fileDetail, false);
            // Null here means a card for this InteractionId is already in the catalog; the newly
            // built card was discarded by AddDetectionCard.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen(
                    "duplicate DetectionCard for InteractionId {0}",
                    interactionCard.InteractionId);
                return;
            }
            // Ensure terminating condition for 'OfflineWithPrint' now.
            if (interactionCard.InteractionCategory == LantavoInteractionCategory.OfflineWithPrint)
            {
                // No separate download completion arrives for this category (DownloadComplete only
                // handles AddFileWithoutSizeDetection). Without this flag,
                // RemoveDetectionCardIfComplete could never see both conditions, and the card
                // would stay in the catalog.
                detectionCard.DownloadComplete();
            }

            // Begin execution.
            LantavoTracer.TraceInfo("Requesting file size detection from client for '{0}'. InteractionCategory: {1}.",
                detectionCard.FileInfoBasic.DisplayName,
                interactionCard.InteractionCategory);
            // The boolean argument tells the client whether this is offline-with-print, and
            // DetectColor is passed through from the interaction card; the client's replies come
            // back through the ClientFileDetail... methods below.
            CallbackManager.Execute(
                detectionCard.ClientId,
                service => service.ServiceCallbackRequestFileDetailDetection(
                    detectionCard.InteractionId,
                    detectionCard.CustomId,
                    detectionCard.FileInfoBasic,
                    interactionCard.InteractionCategory == LantavoInteractionCategory.OfflineWithPrint,
                    interactionCard.DetectColor));
        }

        /// <summary>
        /// Records the finished download for AddFileWithoutSizeDetection cards and may remove the
        /// card. Any other category is only traced; filePath and successful play no part in the
        /// result here.
        /// </summary>
        public virtual void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException(nameof(interactionCard));
            }

            // Perform actual work.
            if (interactionCard.InteractionCategory == LantavoInteractionCategory.AddFileWithoutSizeDetection)
            {
                // Complete execution.
                DownloadCompleteFileForAddWithoutSizeDetection(interactionCard.InteractionId);
            }
            else
            {
                LantavoTracer.TraceThisCannotHappen("{0} is '{1}' instead of '{2}'.", nameof(interactionCard.InteractionCategory), interactionCard.InteractionCategory, LantavoInteractionCategory.AddFileWithoutSizeDetection);
            }
        }

        /// <summary>
        /// Entry point for the client's init report; the card is found by interactionId, not by
        /// customId.
        /// </summary>
        public void ClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            HandleFileDetailInit(interactionId, fileDetail);
        }

        /// <summary>
        /// Entry point for one finished page; indexWithinPageDetails also sets the subprocess order
        /// number.
        /// </summary>
        public void ClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            HandlePageDetailDone(interactionId, pageDetail, indexWithinPageDetails);
        }

        /// <summary>
        /// Entry point for the client's final report; it is queued as the final subprocess of the
        /// card.
        /// </summary>
        public void ClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            HandleFileDetailDone(interactionId, fileDetail);
        }

        #endregion

        #region Protected Detection Card methods

        /// <summary>
        /// Builds and registers a card whose input values come from, in order of precedence, the
        /// stored fileDetail, the file on disk (only when useDefaults is false and the file
        /// exists), or defaults of size -1 and the current time. For example, with no detail and a
        /// 2048-byte file, InputFileSize is 2048; with useDefaults true it stays -1.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard AddDetectionCard(LantavoFileInteractionCard interactionCard, string filePath, LantavoFileDetail fileDetail, bool useDefaults)
        {
            if (interactionCard == null)
            {
                throw new ArgumentNullException(nameof(interactionCard));
            }

            var originalFilePath = interactionCard.FileInfoBasic.DisplayFullPath;
            var inputFilePath = filePath;
            // -1 marks an unknown size; AdjustFileDetailData copies the size and timestamp only
            // when it is above zero, so the client's values survive.
            var inputFileSize = -1L;
            var inputFileLastModified = DateTime.Now;
            if (fileDetail != null)
            {
                originalFilePath = fileDetail.OriginalFileName;
                inputFilePath = fileDetail.FilePoolFileName;
                inputFileSize = fileDetail.FileSizeInBytes;
                inputFileLastModified = fileDetail.FilePoolFileLastModified;
            }
            else if (!useDefaults && File.Exists(inputFilePath))
            {
                // Any failure while reading the file info is swallowed, leaving the -1 size and
                // current time in place.
                try
                {
                    var fileInfo = new FileInfo(inputFilePath);
                    inputFileSize = fileInfo.Length;
                    inputFileLastModified = fileInfo.LastWriteTime;
                }
                catch
                {
                    // Just use default values then
                }
            }
            // Completion callback for the synchronizer; it only traces an exception the
            // synchronizer reports, with the subprocess order number that raised it, and then
            // returns an already completed task.
            var detectionCard = new LantavoFileDetailManagerDetectionCard(interactionCard, originalFilePath, inputFilePath, inputFileSize, inputFileLastModified, fileDetail, processSynchronizer =>
                {
                    if (processSynchronizer.ProcessException != null)
                    {
                        LantavoTracer.TraceException(processSynchronizer.ProcessException, "Reported by the process synchronizer for InteractionID '{0}' subprocess '{1}'.",
                            interactionCard.InteractionId, processSynchronizer.ProcessExceptionOrderNumber);
                    }
                    return LantavoTaskExtensions.CreateCompletedTask();
                });
            // A duplicate interaction id yields null, and the freshly built card is never added to
            // the catalog.
            if (!_detectionCardCatalog.TryAdd(detectionCard.InteractionId, detectionCard))
            {
                return null;
            }

            // Runs only once the card is registered, so a card rejected as a duplicate is never
            // un-paused.
            detectionCard.TrySetProcessPaused(false);
            return detectionCard;
        }

        /// <summary>
        /// Returns the removed card, or null when no card has that id.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard RemoveDetectionCard(Guid interactionId)
        {
            LantavoFileDetailManagerDetectionCard detectionCard;
            return _detectionCardCatalog.TryRemove(interactionId, out detectionCard) ? detectionCard : null;
        }

        /// <summary>
        /// Removes the card only when both the finished report and the download completion are
        /// recorded. It is called from both of those paths, so whichever path arrives second
        /// removes the card.
        /// </summary>
        protected void RemoveDetectionCardIfComplete(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            // Check method parameters.
            if (detectionCard == null)
            {
                throw new ArgumentNullException(nameof(detectionCard));
            }

            if (detectionCard.IsSizeDetectFinishedReceived && detectionCard.IsDownloadComplete) // We need to receive both 'SizeDetectFinishedReceived' and the download.
            {
                // TryRemove hands the card to only one caller; a null or different card here means
                // it was already removed or replaced, which is traced.
                LantavoFileDetailManagerDetectionCard removedDetectionCard = RemoveDetectionCard(detectionCard.InteractionId);
                // For a matching, non-canceled card, the finished notification runs on a
                // background task that is passed to WaitNot rather than awaited, so the caller is
                // not blocked by the client callback.
                if (removedDetectionCard == null || removedDetectionCard != detectionCard)
                {
                    LantavoTracer.TraceThisCannotHappen("wrong DetectionCard for InteractionId {0}",
                        detectionCard.InteractionId);
                }
                else if (!detectionCard.IsCanceled)
                {
                    // Notify client in background.
                    Task.Run(() => NotifyClientFileDetailFinished(detectionCard)).WaitNot($"{nameof(NotifyClientFileDetailFinished)}");
                }
                LantavoTracer.TraceDebug("Successfully removed detection card for interactionId {0}",
                    detectionCard.InteractionId);
            }
        }

        /// <summary>
        /// Lookup by interaction id; returns null when absent.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard GetDetectionCard(Guid interactionId)
        {
            LantavoFileDetailManagerDetectionCard detectionCard;
            return _detectionCardCatalog.TryGetValue(interactionId, out detectionCard) ? detectionCard : null;
        }

        /// <summary>
        /// Fingerprint lookup that matches only cards that already have a FileDetail. More than one
        /// match makes SingleOrDefault throw; that is caught, traced with the count, and turned
        /// into null. For example, two cards sharing a fingerprint trace "2 DetectionCards" and
        /// return null.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard GetDetectionCard(string fileFingerprint)
        {
            var detectionCards = GetDetectionCards(new[] { fileFingerprint });
            try
            {
                return detectionCards.SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError("{0} DetectionCards with FileFingerprint '{1}'", detectionCards.Count, fileFingerprint);
                return null;
            }
        }

        /// <summary>
        /// Matches on the fingerprint inside FileDetail, so cards still waiting for their init
        /// report (FileDetail null) are never returned.
        /// </summary>
        protected IList<LantavoFileDetailManagerDetectionCard> GetDetectionCards(IEnumerable<string> fileFingerprints)
        {
            return _detectionCardCatalog.Values.Where(c => c.FileDetail != null && fileFingerprints.Contains(c.FileDetail.FileFingerprint)).ToList();
        }

        /// <summary>
        /// Matches on the interaction card's fingerprint instead, so it also returns cards that
        /// have no FileDetail yet.
        /// </summary>
        protected IList<LantavoFileDetailManagerDetectionCard> GetDetectionCardsByFileInfo(IEnumerable<string> fileFingerprints)
        {
            return _detectionCardCatalog.Values.Where(c => fileFingerprints.Contains(c.FileInfoBasic.Fingerprint)).ToList();
        }

        #endregion

        #region ClientFileDetail... (Handlers)

        /// <summary>
        /// Download path for AddFileWithoutSizeDetection: it sets the download flag and tries
        /// removal. If the finished report has not arrived yet, the card stays until
        /// HandleFileDetailDone removes it.
        /// </summary>
        protected void DownloadCompleteFileForAddWithoutSizeDetection(Guid interactionId)
        {
            // Attempt to retrieve detection card.
            var detectionCard = GetDetectionCard(interactionId);
            // A missing card (unknown or already removed) is only traced.
            if (detectionCard == null)
            {
                LantavoTracer.TraceError("No detection card found for interaction {0}", interactionId);
                return;
            }

            // Complete successfully.
            detectionCard.DownloadComplete();

            RemoveDetectionCardIfComplete(detectionCard);
        }

        /// <summary>
        /// Queues the init report as subprocess 1. The action marks init as received, and adjusts
        /// the detail with adjustFileDetail true so the card adopts it when it has none. It then
        /// sends the initial job file to the client.
        /// </summary>
        protected void HandleFileDetailInit(Guid interactionId, LantavoFileDetail fileDetail)
        {
            // Attempt to retrieve detection card.
            LantavoFileDetailManagerDetectionCard detectionCard = GetDetectionCard(interactionId);
            // An unknown interaction id is traced and ignored rather than thrown back to the
            // calling client.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}", interactionId);
                return;
            }

            // Check 'fileDetails' parameter.
            if (fileDetail == null)
            {
                LantavoTracer.TraceError("Received file size detection init fileDetails null for interaction id {0}", interactionId);
                return;
            }

            // Complete successfully.
            detectionCard.AddSubProcess(false, 1,
                card =>
                {
                    card.SizeDetectInitReceived();
                    card.AdjustFileDetailData(fileDetail, true);
                    NotifyClientFileDetailInit(card);
                });
        }

        /// <summary>
        /// Queues one page as subprocess 2 + index: page 0 is order 2 and page 3 is order 5, both
        /// after the init at order 1. The action merges the page into the card's detail and
        /// notifies the client for that index.
        /// </summary>
        protected void HandlePageDetailDone(Guid interactionId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            // Attempt to retrieve detection card.
            LantavoFileDetailManagerDetectionCard detectionCard = GetDetectionCard(interactionId);
            // Unknown interaction id: traced and ignored.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}", interactionId);
                return;
            }

            // Check 'pageDetail' parameter.
            if (pageDetail == null)
            {
                LantavoTracer.TraceError("Received page size detection finished pageDetails null for interaction id {0}", interactionId);
                return;
            }

            // Complete successfully.
            detectionCard.AddSubProcess(false, 2 + indexWithinPageDetails,
                card =>
                {
                    card.AdjustPageDetailData(pageDetail, indexWithinPageDetails, true);
                    NotifyClientPageDetailFinished(card, indexWithinPageDetails);
                });
        }

        /// <summary>
        /// Handles the client's final report. A canceled card is marked finished and offered for
        /// removal at once, without needing fileDetail. Otherwise the work is queued as the final
        /// subprocess at 2 + TotalNumberOfPages; with 4 pages the pages use orders 2 to 5 and this
        /// uses 6.
        /// </summary>
        protected void HandleFileDetailDone(Guid interactionId, LantavoFileDetail fileDetail)
        {
            // Attempt to retrieve detection card.
            LantavoFileDetailManagerDetectionCard detectionCard = GetDetectionCard(interactionId);
            // Unknown interaction id: traced and ignored.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}", interactionId);
                return;
            }

            // Special: Remove canceled detection card.
            if (detectionCard.IsCanceled)
            {
                detectionCard.SizeDetectFinishedReceived();
                RemoveDetectionCardIfComplete(detectionCard);
                return;
            }

            // Check 'fileDetails' parameter.
            if (fileDetail == null)
            {
                LantavoTracer.TraceError("Received file size detection finished fileDetails null for interaction id {0}", interactionId);
                return;
            }

            // Complete asynchronously (!).
            detectionCard.AddSubProcess(true, 2 + fileDetail.TotalNumberOfPages,
                card =>
                {
                    // Remove detection card.
                    detectionCard.SizeDetectFinishedReceived();
                    // False keeps the card's existing FileDetail: pages of the incoming detail are
                    // normalized, but they are not merged into it, and the incoming detail is not
                    // adopted.
                    detectionCard.AdjustFileDetailData(fileDetail, false);
                    // Locks the same page list used by the notify methods and by
                    // AdjustFileDetailData, so the store does not overlap with pages being
                    // appended or sent.
                    lock (detectionCard.FileDetail.PageDetails)
                    {
                        JobManager.StoreFileDetail(detectionCard.FileDetail); // Update the database entry.
                    }
                    RemoveDetectionCardIfComplete(detectionCard);

                    // Done.
                    LantavoTracer.TraceInfo("Completed file size detection for {0}", fileDetail.OriginalFileName);
                });
        }

        #endregion

        #region NotifyClient...

        /// <summary>
        /// Sends the initial job file, built from the card's FileDetail, display path and template,
        /// unless the card is canceled. A null job file is traced. Only InvalidOperationException
        /// from the callback is caught; other exceptions propagate to the subprocess.
        /// </summary>
        protected void NotifyClientFileDetailInit(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            if (detectionCard == null)
            {
                throw new ArgumentNullException(nameof(detectionCard));
            }

            if (!detectionCard.IsCanceled)
            {
                LantavoJobFile jobFile = JobManager.ConstructNewJobFile(detectionCard.FileDetail, detectionCard.FileInfoBasic.DisplayFullPath, detectionCard.TemplateId);
                if (jobFile != null)
                {
                    try
                    {
                        // Note: The following lock is not(!) here for synchronization issues. We want to prevent writing access to the FileDetail while it is sent via WCF.
                        lock (detectionCard.FileDetail.PageDetails)
                        {
                            CallbackManager.Execute(detectionCard.ClientId,
                                service => service.ServiceCallbackHandleFileDetailInitialized(detectionCard.InteractionId, detectionCard.CustomId, jobFile));
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        LantavoTracer.TraceException(exception, "Could not send initial file details to client {0}. File: {1}",
                            detectionCard.ClientId, detectionCard.InputFilePath);
                    }
                }
                else
                {
                    LantavoTracer.TraceError("Unable to send 'FileDetailInit', because no job file could be created from detection card with interactionId '{0}'.",
                        detectionCard.InteractionId);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Received 'FileDetailInit' for already canceled size detection with interactionId '{0}'.",
                    detectionCard.InteractionId);
            }
        }

        /// <summary>
        /// Same shape as NotifyClientFileDetailInit, but sends the finished callback; it is reached
        /// from RemoveDetectionCardIfComplete after the card has left the catalog.
        /// </summary>
        protected void NotifyClientFileDetailFinished(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            if (detectionCard == null)
            {
                throw new ArgumentNullException(nameof(detectionCard));
            }

            if (!detectionCard.IsCanceled)
            {
                LantavoJobFile jobFile = JobManager.ConstructNewJobFile(detectionCard.FileDetail, detectionCard.FileInfoBasic.DisplayFullPath, detectionCard.TemplateId);
                if (jobFile != null)
                {
                    try
                    {
                        // Note: The following lock is not(!) here for synchronization issues. We want to prevent writing access to the FileDetail while it is sent via WCF.
                        lock (detectionCard.FileDetail.PageDetails)
                        {
                            CallbackManager.Execute(detectionCard.ClientId,
                                service => service.ServiceCallbackHandleFileDetailFinished(detectionCard.InteractionId, detectionCard.CustomId, jobFile));
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        LantavoTracer.TraceException(exception, "Could not send final file details to client {0}. File: {1}",
                            detectionCard.ClientId, detectionCard.InputFilePath);
                    }
                }
                else
                {
                    LantavoTracer.TraceError("Unable to send 'FileDetailFinished', because no job file could be created from detection card with interaction Id '{0}'.",
                        detectionCard.InteractionId);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Received 'FileDetailFinished' for already canceled size detection with interaction Id '{0}'.",
                    detectionCard.InteractionId);
            }
        }

        /// <summary>
        /// Sends the page at indexWithinPageDetails as a job page plus its detail. The callback
        /// receives the detail and index that ExecuteWithoutParent supplies. A canceled card, an
        /// index outside the page list, or a null job page is only traced.
        /// </summary>
        protected void NotifyClientPageDetailFinished(LantavoFileDetailManagerDetectionCard detectionCard, int indexWithinPageDetails)
        {
            if (detectionCard == null)
            {
                throw new ArgumentNullException(nameof(detectionCard));
            }

            if (!detectionCard.IsCanceled)
            {
                // ElementAtOrDefault returns null for an index past the end, which leads to the
                // out-of-range trace below instead of an exception.
                LantavoPageDetail pageDetail = detectionCard.FileDetail.PageDetails.ElementAtOrDefault(indexWithinPageDetails);
                if (pageDetail != null)
                {
                    LantavoJobPage jobPage = JobManager.ConstructNewJobPage(pageDetail, detectionCard.TemplateId);
                    if (jobPage != null)
                    {
                        try
                        {
                            // Note: The following lock is not(!) here for synchronization issues. We want to prevent writing access to the page details while they are sent via WCF.
                            lock (detectionCard.FileDetail.PageDetails)
                            {
                                pageDetail.ExecuteWithoutParent(
                                    (detail, index) => CallbackManager.Execute(
                                        detectionCard.ClientId,
                                        service => service.ServiceCallbackHandlePageDetailFinished(
                                            detectionCard.InteractionId,
                                            detectionCard.CustomId,
                                            jobPage,
                                            detail,
                                            index)));
                            }
                        }
                        catch (InvalidOperationException exception)
                        {
                            LantavoTracer.TraceException(
                                exception, "Could not send page details {2} to client {0}. File: {1}",
                                detectionCard.ClientId, detectionCard.InputFilePath, pageDetail.PageIndex);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceError("Unable to send 'PageDetailFinished', because no job page could be created from detection card with interaction Id '{0}'.",
                            detectionCard.InteractionId);
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Provided PageDetail index {1} is out of range during size detection with interaction Id '{0}'.",
                        detectionCard.InteractionId, indexWithinPageDetails);
                }
            }
            else
            {
                LantavoTracer.TraceInfo("Received 'PageDetailFinished' for already canceled size detection with interaction Id '{0}'.",
                    detectionCard.InteractionId);
            }
        }

        #endregion

        #region Nested type: LantavoFileDetailManagerDetectionCard

        /// <summary>
        /// Per-interaction state: it wraps the interaction card for ids and file info, holds the
        /// input file values fixed at creation, and keeps the received, download and cancel flags.
        /// It also owns the FileDetail being assembled, and its base synchronizer runs the queued
        /// subprocesses.
        /// </summary>
        protected sealed class LantavoFileDetailManagerDetectionCard : LantavoProcessSynchronizer<Guid>
        {
            private readonly LantavoFileInteractionCard _interactionCard;

            public Guid ClientId => _interactionCard.ClientId;

            public Guid InteractionId => _interactionCard.InteractionId;

            public Guid? CustomId => _interactionCard.CustomId;

            public LantavoInteractionCategory InteractionCategory => _interactionCard.InteractionCategory;

            public bool DetectColor => _interactionCard.DetectColor;

            public ILantavoFileInfoBasic FileInfoBasic => _interactionCard.FileInfoBasic;

            /// <summary>
            /// The constructor rejects a null template id; Guid.Empty is returned only if the
            /// interaction card's id is null when read.
            /// </summary>
            public Guid TemplateId => _interactionCard.TemplateId ?? Guid.Empty;

            /// <summary>
            /// Set once in the constructor; AdjustFileDetailData copies it into OriginalFileName
            /// unless it is null.
            /// </summary>
            public string OriginalFilePath { get; private set; }

            public string InputFilePath { get; private set; }

            /// <summary>
            /// -1 when unknown; see AddDetectionCard.
            /// </summary>
            public long InputFileSize { get; private set; }

            public DateTime InputFileLastModified { get; private set; }

            public bool IsSizeDetectInitReceived { get; private set; }

            /// <summary>
            /// Set by SizeDetectFinishedReceived; it is one of the two conditions for removal from
            /// the catalog.
            /// </summary>
            public bool IsSizeDetectFinishedReceived { get; private set; }

            /// <summary>
            /// Set by DownloadComplete; it is the other removal condition.
            /// </summary>
            public bool IsDownloadComplete { get; private set; }

            /// <summary>
            /// Set only through SizeDetectCanceled. It suppresses client notifications and lets
            /// HandleFileDetailDone remove the card without a detail.
            /// </summary>
            public bool IsCanceled { get; private set; }

            /// <summary>
            /// Null until a stored detail is passed in or an init report is adopted; the notify
            /// methods read its PageDetails.
            /// </summary>
            public LantavoFileDetail FileDetail { get; private set; }

            /// <summary>
            /// Validates like RequestClientFileSizeDetection and passes the completion callback to
            /// the base synchronizer. IsDownloadComplete and IsCanceled start at their default of
            /// false.
            /// </summary>
            public LantavoFileDetailManagerDetectionCard(
                LantavoFileInteractionCard interactionCard,
                string originalFilePath,
                string inputFilePath,
                long inputFileSize,
                DateTime inputFileLastModified,
                LantavoFileDetail fileDetail,
                Func<LantavoProcessSynchronizer<Guid>, Task> completingTask)
                : base(true, null, null, null, completingTask)
            {
                // Check method parameters.
                if (interactionCard == null)
                {
                    throw new ArgumentNullException(nameof(interactionCard));
                }
                if (interactionCard.TemplateId == null)
                {
                    throw new ArgumentException("The ID of the template must not be null.", nameof(interactionCard));
                }

                _interactionCard = interactionCard;
                OriginalFilePath = originalFilePath;
                InputFilePath = inputFilePath;
                InputFileSize = inputFileSize;
                InputFileLastModified = inputFileLastModified;
                IsSizeDetectInitReceived = false;
                IsSizeDetectFinishedReceived = false;
                FileDetail = fileDetail;
            }

            public void SizeDetectCanceled()
            {
                IsCanceled = true;
            }

            public void SizeDetectInitReceived()
            {
                IsSizeDetectInitReceived = true;
            }

            public void SizeDetectFinishedReceived()
            {
                IsSizeDetectFinishedReceived = true;
            }

            /// <summary>
            /// Stamps the card's identity onto an incoming detail: fingerprint, uploader client,
            /// original name and pool file name, and the size and timestamp when they are known. It
            /// then normalizes each page under the page-list lock, and adopts the detail as
            /// FileDetail when adjustFileDetail is true and the card has none yet.
            /// </summary>
            public void AdjustFileDetailData(LantavoFileDetail fileDetail, bool adjustFileDetail)
            {
                // Check method parameter.
                if (fileDetail == null)
                {
                    throw new ArgumentNullException(nameof(fileDetail));
                }

                fileDetail.FileFingerprint = FileInfoBasic.Fingerprint;
                fileDetail.UploaderClientId = ClientId;
                // A null OriginalFilePath keeps the incoming name, or replaces a null one with an
                // empty string.
                if (OriginalFilePath != null)
                {
                    fileDetail.OriginalFileName = OriginalFilePath;
                }
                else
                {
                    LantavoTracer.TraceWarning("'{0}' was null. Hence not copying over to '{1}', because the database does not like null values in here.",
                        nameof(OriginalFilePath), nameof(fileDetail.OriginalFileName));
                    if (fileDetail.OriginalFileName == null)
                    {
                        fileDetail.OriginalFileName = String.Empty;
                        LantavoTracer.TraceWarning("'{0}' is null. Set to String.Empty now.",
                            nameof(fileDetail.OriginalFileName));
                    }
                }
                fileDetail.FilePoolFileName = InputFilePath;
                // Size and timestamp are copied only for a positive size. With the -1 default, the
                // client-reported values are kept; a zero-byte size is not copied either.
                if (InputFileSize > 0)
                {
                    fileDetail.FileSizeInBytes = InputFileSize;
                    fileDetail.FilePoolFileLastModified = LantavoNewToolsPortable.GetEfDateTime(InputFileLastModified, InputFilePath);
                }
                lock (fileDetail.PageDetails)
                {
                    for (var i = 0; i < fileDetail.PageDetails.Count; i++)
                    {
                        // Each page gets the same adjustFileDetail flag. When it is true and the
                        // card already has a FileDetail, this also merges every incoming page into
                        // that detail.
                        AdjustPageDetailData(fileDetail.PageDetails[i], i, adjustFileDetail);
                    }
                }
                // Adoption happens after the page loop, so on the first init the pages are only
                // normalized, not merged into a detail that does not exist yet.
                if (adjustFileDetail && FileDetail == null)
                {
                    FileDetail = fileDetail;
                }
            }

            /// <summary>
            /// Replaces null text fields with defaults. When adjustFileDetail is true and the card
            /// has a FileDetail, a new index is appended, the same object is left alone, and a
            /// different object is merged into the existing page. For example, with 3 pages, index
            /// 3 appends and index 1 merges.
            /// </summary>
            public void AdjustPageDetailData(LantavoPageDetail pageDetail, int indexWithinPageDetails, bool adjustFileDetail)
            {
                // Check method parameters.
                if (pageDetail == null)
                {
                    throw new ArgumentNullException(nameof(pageDetail));
                }

                // Adjust data.
                pageDetail.Title ??= String.Empty;
                pageDetail.ScanPassCache ??= String.Empty;
                pageDetail.PreviewImageFile ??= "DUMMY";

                if (adjustFileDetail && FileDetail != null)
                {
                    // This read happens outside the lock; the append below re-checks the count
                    // under the lock.
                    var existingDetail = FileDetail.PageDetails.ElementAtOrDefault(indexWithinPageDetails);
                    if (existingDetail == null)
                    {
                        lock (FileDetail.PageDetails)
                        {
                            // The append always goes at the end. For example, with 3 pages and
                            // index 5, this is traced and the page lands at position 3.
                            if (indexWithinPageDetails != FileDetail.PageDetails.Count)
                            {
                                LantavoTracer.TraceThisCannotHappen("Provided index is {0}, but expected is {1}. ({1} is implicitly used by Add-method.)",
                                    indexWithinPageDetails, FileDetail.PageDetails.Count);
                            }
                            FileDetail.PageDetails.Add(pageDetail);
                        }
                    }
                    else if (ReferenceEquals(existingDetail, pageDetail))
                    {
                        // Do NOT merge here!
                    }
                    else
                    {
                        // The existing entry keeps its identity; the incoming page's data is
                        // merged into it.
                        existingDetail.Merge(pageDetail);
                    }
                }
            }

            /// <summary>
            /// Adapts an action on the card to the base AddSubProcess signature by passing this
            /// card; a null action becomes a no-op, and the base result is returned.
            /// </summary>
            public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action<LantavoFileDetailManagerDetectionCard> action)
            {
                return AddSubProcess(isFinalSubProcess, orderNumber, () => action?.Invoke(this));
            }

            /// <summary>
            /// Marks the download side as done; it does not remove the card itself, since that is
            /// left to RemoveDetectionCardIfComplete.
            /// </summary>
            public void DownloadComplete()
            {
                IsDownloadComplete = true;
            }
        }

        #endregion
    }
}
