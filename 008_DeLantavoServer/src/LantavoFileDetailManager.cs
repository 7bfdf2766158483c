using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Supply file and page details for use on the object server.
    /// </summary>
    public sealed class LantavoFileDetailManager : LantavoFileDetailManagerOffline, ILantavoFileDetailManager
    {
        #region fields

        /// <summary>
        /// The serial command manager for graphics core.
        /// </summary>
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;

        private bool _disposed;

        #endregion

        /// <summary>
        /// Constructs a new instance of LantavoFileDetailManager.
        /// </summary>
        /// <param name="graphicsCoreCommandManager">The serial command manager for graphics core.</param>
        /// <param name="jobManager">Job Manager to provide file details from cache or update cache.</param>
        /// <param name="callbackManager">Callback manager to inform client about completion/errorCource of the current file detail detection.</param>
        /// <param name="settingManager">Setting Manager to verify if there are still some active connections with a client.</param>
        [Inject]
        public LantavoFileDetailManager(
            ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager,
            ILantavoJobManager jobManager,
            ILantavoCallbackManager<ILantavoServiceCallback> callbackManager,
            ILantavoSettingManager settingManager)
            : base(jobManager,
                callbackManager,
                settingManager)
        {
            _graphicsCoreCommandManager = graphicsCoreCommandManager
                                          ?? throw new ArgumentNullException("graphicsCoreCommandManager");

            // These handlers are removed again in Dispose. Until then they receive results for
            // every command on the shared manager, so they filter for size-detect parameters.
            _graphicsCoreCommandManager.ExecutingCommandFinished +=
                GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError +=
                GraphicsCoreCommandManager_ExecutingCommandError;
        }

        #region ILantavoFileDetailCalculator Members

        /// <summary>
        /// Starts the file size detection.
        /// </summary>
        /// <param name="interactionCard">The interaction card of the file.</param>
        /// <param name="filePath">The file path of the file.</param>
        /// <exception cref="System.ArgumentNullException">The <c>interactionCard</c></exception>
        /// <exception cref="System.ArgumentException">the template ID of the <c>interactionCard</c> is <c>null</c>.</exception>
        /// <exception cref="System.ObjectDisposedException">The instance is already disposed.</exception>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The file detail of a stored file is unknown.</exception>
        public void StartAsynchronousFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            LantavoFileDetail fileDetail = null;
            // Only Stored and Job are accepted. A Stored card must already have a file detail in
            // the database, while Job details are computed by GFF. Any other category is traced
            // and ignored without queuing anything.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.Stored:
                    // FileDetail is read from Database
                    fileDetail = JobManager.RetrieveFileDetailByFingerprint(interactionCard.FileInfoBasic.Fingerprint);
                    if (fileDetail == null)
                    {
                        throw new KeyNotFoundException(
                            LantavoNewToolsPortable.ExceptionFormat("Unknown FileFingerprint '{0}'", interactionCard.FileInfoBasic.Fingerprint));
                    }

                    break;
                case LantavoInteractionCategory.Job:
                    // FileDetail will be calculated using GFF
                    break;
                default:
                    LantavoTracer.TraceError("unhandled {0}: '{1}'", nameof(LantavoInteractionCategory), interactionCard.InteractionCategory);
                    return;
            }

            var detectionCard = AddDetectionCard(interactionCard, filePath, fileDetail, false);
            // AddDetectionCard returns null for an InteractionId that already has a card. The
            // second request is dropped, so the first detection is not duplicated.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("duplicate DetectionCard for InteractionId {0}", interactionCard.InteractionId);
                return;
            }

            // The card is marked as downloaded before the command is queued, so the callbacks
            // never see a card that is still waiting for its download.
            detectionCard.DownloadComplete();

            // queue for calculation
            var parameter = new LantavoGffCommandParameterSizeDetect(
                LantavoGffCommandPriority.Nomal,
                detectionCard.InputFilePath,
                detectionCard.InteractionCategory == LantavoInteractionCategory.Stored,
                detectionCard.DetectColor,
                detectionCard.InteractionId,
                GraphicsCoreInstance_SizeDetectFileInit,
                GraphicsCoreInstance_SizeDetectFileFinished,
                GraphicsCoreInstance_SizeDetectPageFinished);
            LantavoTracer.TraceInfo("Enqueuing file detail detection for file '{0}'.", parameter.InputFile);

            _graphicsCoreCommandManager.AddCommandFromParameter(parameter);
        }

        /// <summary>
        /// Registers a file whose download failed and reports an erroneous file detail to the client.
        /// </summary>
        /// <param name="interactionCard">The interaction card of the file.</param>
        /// <param name="filePath">The file path of the file.</param>
        /// <exception cref="System.ArgumentNullException">The <c>interactionCard</c></exception>
        /// <exception cref="System.ArgumentException">the template ID of the <c>interactionCard</c> is <c>null</c>.</exception>
        /// <exception cref="System.ObjectDisposedException">The instance is already disposed.</exception>
        public void StartAsynchronousErrorFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (interactionCard.TemplateId == null)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            // No file detail is passed and the card is flagged as erroneous. The error handler
            // then fills in a detail of type Error.
            var detectionCard = AddDetectionCard(interactionCard, filePath, null, true);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("duplicate DetectionCard for InteractionId {0}", interactionCard.InteractionId);
                return;
            }

            detectionCard.DownloadComplete();

            // The error is reported on a worker thread, so the caller returns without waiting for
            // client notification.
            Task.Run(() => HandleFileSizeDetectionError(detectionCard.InteractionId))
                .WaitNot(nameof(HandleFileSizeDetectionError));
        }

        /// <summary>
        /// Called when a file has been downloaded to the booking of the server. Optionally
        /// starts the file detail calculation.
        /// </summary>
        /// <param name="interactionCard">The interaction card.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="successful">if set to <c>true</c> the download was successful; otherwise <see cref="StartAsynchronousErrorFileSizeDetection"/> is called.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="interactionCard"/> is null.</exception>
        /// <exception cref="System.ObjectDisposedException">The instance is already disposed.</exception>
        public override void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            // Only Job downloads start a detection here. PushToOwnFolderAfterRelease files are
            // only registered as complete, with no size detection.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.Job:
                    if (successful)
                    {
                        StartAsynchronousFileSizeDetection(interactionCard, filePath);
                    }
                    else
                    {
                        StartAsynchronousErrorFileSizeDetection(interactionCard, filePath);
                    }

                    break;
                case LantavoInteractionCategory.PushToOwnFolderAfterRelease:
                    DownloadCompleteFileForAddWithoutSizeDetection(interactionCard.InteractionId);
                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("InteractionCategory is '{0}' instead of '{1}' or '{2}'.", interactionCard.InteractionCategory, LantavoInteractionCategory.Job, LantavoInteractionCategory.PushToOwnFolderAfterRelease);
                    break;
            }
        }

        /// <summary>
        /// Get file detail calculated using <see cref="StartAsynchronousFileSizeDetection"/>. If the file detail is found in the local cache,
        /// (which happens e.g. after a call to <see cref="StartAsynchronousErrorFileSizeDetection"/>),
        /// <see cref="ILantavoJobManager.RetrieveFileDetailByFingerprint"/> can be faster.
        /// </summary>
        public LantavoFileDetail GetFileDetailByFingerprint(string fileFingerprint)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // A pending detection card takes precedence over the job manager, so results that are
            // still in memory are returned before the database is consulted.
            return GetDetectionCard(fileFingerprint)?.FileDetail
                ?? JobManager.RetrieveFileDetailByFingerprint(fileFingerprint);
        }

        /// <summary>
        /// Cancels the size detections of the given files, on the server as well as on the client.
        /// </summary>
        /// <param name="fileFingerprints">The fingerprints of the files.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="fileFingerprints"/> is null.</exception>
        /// <exception cref="System.ObjectDisposedException">The instance is already disposed.</exception>
        public void CancelFileSizeDetections(IEnumerable<string> fileFingerprints)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (fileFingerprints == null)
            {
                throw new ArgumentNullException("fileFingerprints");
            }

            // An empty list returns early. Otherwise the fingerprints are enumerated more than
            // once below, so a lazy sequence is evaluated repeatedly.
            if (!fileFingerprints.Any())
            {
                return;
            }

            LantavoTracer.TraceInfo("Canceling {0} size detections", fileFingerprints.Count());

            var detectionCards = GetDetectionCardsByFileInfo(fileFingerprints);
            // Every matching card is flagged as canceled first, so callbacks that are already in
            // flight see the cancellation.
            foreach (var detectionCard in detectionCards)
            {
                detectionCard.SizeDetectCanceled();
            }

            // detections running on the server
            var detectionCardsToCancelInServer = detectionCards
                .Where(x => x.InteractionCategory == LantavoInteractionCategory.Job
                            || x.InteractionCategory == LantavoInteractionCategory.Stored)
                .ToList();
            if (detectionCardsToCancelInServer.Count != 0)
            {
                // Only queued commands whose tag is the InteractionId of a card being canceled are
                // removed. The removed count can be lower than the card count when a detection has
                // already started or finished.
                var removedCount = _graphicsCoreCommandManager.ClearAllCommands(
                    x => x.CommandParameter?.Tag is Guid interactionId
                         && detectionCardsToCancelInServer.Any(card => card.InteractionId == interactionId));
                LantavoTracer.TraceInfo("Removed {0} out of {1} size detections from command manager queue", removedCount, detectionCardsToCancelInServer.Count);

                foreach (var detectionCard in detectionCardsToCancelInServer)
                {
                    RemoveDetectionCard(detectionCard.InteractionId);
                    // Removing the server-side cards from the list leaves only client-side cards
                    // for the next step.
                    detectionCards.Remove(detectionCard);
                }
            }

            // detections running on the client
            var detectionCardsToCancelInClient = detectionCards
                .Where(x => x.InteractionCategory == LantavoInteractionCategory.ClientJob
                            || x.InteractionCategory == LantavoInteractionCategory.PushToOwnFolderAfterRelease)
                .ToList();
            if (detectionCardsToCancelInClient.Count != 0)
            {
                LantavoTracer.TraceInfo("Requesting cancel of file size detection in client for {0} files", detectionCardsToCancelInClient.Count);

                // One cancel request goes to the client of the first card, carrying all
                // client-side interaction ids. This assumes that all these cards belong to the
                // same client.
                CallbackManager.Execute(
                    detectionCardsToCancelInClient.First().ClientId,
                    service => service.ServiceCallbackCancelFileDetailDetection(
                        detectionCardsToCancelInClient.Select(x => x.InteractionId)));
            }
        }

        #endregion

        /// <summary>
        /// Stores the Gff log file with a new name to preserve it for trace information.
        /// </summary>
        /// <param name="logFile">The log file path name.</param>
        /// <param name="inputFileName">The input file name.</param>
        /// <returns>Returns the new name of the Gff log file.</returns>
        private string StoreGffLogFile(string logFile, string inputFileName)
        {
            string newLogFile = string.Empty;

            // copy log file
            if (!string.IsNullOrEmpty(logFile))
            {
                if (System.IO.File.Exists(logFile))
                {
                    var objectServerDirectory = System.IO.Path.GetDirectoryName(
                        logFile);

                    // For an input "a/b.pdf" the log is renamed to "SizeDetect b.pdf.txt" in the
                    // log's own directory. An older log with that name is deleted first.
                    newLogFile = System.IO.Path.Combine(objectServerDirectory, "SizeDetect " + System.IO.Path.GetFileName(inputFileName) + ".txt");

                    if (System.IO.File.Exists(newLogFile))
                    {
                        System.IO.File.Delete(newLogFile);
                    }

                    // A failed move leaves the original log in place. The returned name is still
                    // the new one even though that file may not exist.
                    try
                    {
                        System.IO.File.Move(logFile, newLogFile);
                    }
                    catch (System.IO.IOException)
                    {
                        // sharing violation at destination path
                    }
                    catch (System.UnauthorizedAccessException)
                    {
                        // destination path is read-only
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }

            return newLogFile;
        }

        /// <summary>
        /// Handles a size detection error for the given detection card.
        /// </summary>
        /// <param name="interactionId">The interaction id passed in case of an error in the file size detection.</param>
        private void HandleFileSizeDetectionError(Guid interactionId)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}", interactionId);
                return;
            }

            // FileDetail with error
            var fileDetailError = new LantavoFileDetail { FileType = LantavoFileType.Error };
            // The card receives a detail of type Error, so readers through
            // GetFileDetailByFingerprint see the failure.
            detectionCard.AdjustFileDetailData(fileDetailError, true);

            // Client: Init
            if (!detectionCard.IsSizeDetectInitReceived)
            {
                NotifyClientFileDetailInit(detectionCard);
            }

            // Client: Finished
            if (!detectionCard.IsSizeDetectFinishedReceived)
            {
                NotifyClientFileDetailFinished(detectionCard);
                // The card is marked finished, so a late callback or a second error does not
                // notify the client again.
                detectionCard.SizeDetectFinishedReceived();
            }

            // Object Server cleanup
            RemoveDetectionCardIfComplete(detectionCard);
        }

        /// <summary>
        /// Handles an executing error of a file size detection.
        /// </summary>
        /// <param name="commandParameterSizeDetect">
        /// The command parameter size detect.
        /// </param>
        private void HandleFileDetailExecutingError(
            LantavoGffCommandParameterSizeDetect commandParameterSizeDetect)
        {
            // Without a Guid tag the card cannot be found, so the error is only traced.
            if (commandParameterSizeDetect == null || !(commandParameterSizeDetect.Tag is Guid))
            {
                LantavoTracer.TraceError("invalid {0}", nameof(LantavoGffCommandParameterSizeDetect));
                return;
            }

            // The client is notified before the log file is moved, so slow file operations do not
            // delay the error report.
            HandleFileSizeDetectionError((Guid)commandParameterSizeDetect.Tag);
            StoreGffLogFile(commandParameterSizeDetect.LogFile, commandParameterSizeDetect.InputFile);
        }

        /// <summary>
        /// Handles the executing finished of a file size detection.
        /// </summary>
        /// <param name="commandParameterSizeDetect">
        /// The command parameter size detection.
        /// </param>
        private void HandleFileDetailExecutingFinished(
            LantavoGffCommandParameterSizeDetect commandParameterSizeDetect)
        {
            if (commandParameterSizeDetect == null)
            {
                LantavoTracer.TraceError("invalid {0}", nameof(LantavoGffCommandParameterSizeDetect));
                return;
            }

            StoreGffLogFile(commandParameterSizeDetect.LogFile, commandParameterSizeDetect.InputFile);
        }

        /// <summary>
        /// Handles the executing finished event from the event source.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The arguments.</param>
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs eventArgs)
        {
            // Exceptions are caught here because they would otherwise escape into the command
            // manager that raises the event.
            try
            {
                // An event can still arrive after Dispose because another thread may be raising
                // it. It is ignored instead of throwing on the raising thread.
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                if (eventArgs?.CommandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "There's an result that cannot be forwarded. Can this happen?");

                    return;
                }

                // Other command types on the shared manager are ignored.
                var commandParameterSizeDetect = eventArgs.CommandParameter as LantavoGffCommandParameterSizeDetect;
                if (commandParameterSizeDetect != null)
                {
                    HandleFileDetailExecutingFinished(commandParameterSizeDetect);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the executing error event from the event source.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The arguments.</param>
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs eventArgs)
        {
            // Exceptions are caught here for the same reason as the finished handler.
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                if (eventArgs?.CommandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen(
                        "There's an error that cannot be forwarded. Can this happen?");

                    return;
                }

                var commandParameterSizeDetect = eventArgs.CommandParameter as LantavoGffCommandParameterSizeDetect;
                if (commandParameterSizeDetect != null)
                {
                    HandleFileDetailExecutingError(commandParameterSizeDetect);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Occurs when a page of the processing file is analyzed. Forwards the page
        /// detail if the background worker has been cancel pending.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The arguments.</param>
        private void GraphicsCoreInstance_SizeDetectPageFinished(object sender, LantavoPageDetailDetectEventArgs eventArgs)
        {
            try
            {
                // A page result is forwarded only when the detail is present and the tag is the
                // InteractionId set when the command was queued.
                if (eventArgs?.PageDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", nameof(LantavoPageDetailDetectEventArgs));
                    return;
                }

                HandlePageDetailDone((Guid)eventArgs.Tag, eventArgs.PageDetail, eventArgs.IndexWithinPageDetails);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Occurs when the analysis of a file was initialized. Forwards the received file
        /// detail.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The arguments.</param>
        private void GraphicsCoreInstance_SizeDetectFileInit(object sender, LantavoFileDetailDetectEventArgs eventArgs)
        {
            try
            {
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", nameof(LantavoFileDetailDetectEventArgs));
                    return;
                }

                HandleFileDetailInit((Guid)eventArgs.Tag, eventArgs.FileDetail);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Occurs when a file was analyzed entirely. Forwards the received file
        /// detail if the background worker has been cancel pending.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The arguments.</param>
        private void GraphicsCoreInstance_SizeDetectFileFinished(object sender, LantavoFileDetailDetectEventArgs eventArgs)
        {
            try
            {
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", nameof(LantavoFileDetailDetectEventArgs));
                    return;
                }

                HandleFileDetailDone((Guid)eventArgs.Tag, eventArgs.FileDetail);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #region IDispose impl.

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <param name="disposing">Tells whether this method is called from Dispose() or a destructor.</param>
        private void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so later calls throw
            // ObjectDisposedException. Repeated Dispose calls are no-ops.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Unsubscribing releases this instance from the command manager, which would
                    // otherwise keep it alive and keep calling it.
                    if (_graphicsCoreCommandManager != null)
                    {
                        _graphicsCoreCommandManager.ExecutingCommandFinished -=
                            GraphicsCoreCommandManager_ExecutingCommandFinished;
                        _graphicsCoreCommandManager.ExecutingCommandError -=
                            GraphicsCoreCommandManager_ExecutingCommandError;
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes the instance .
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
