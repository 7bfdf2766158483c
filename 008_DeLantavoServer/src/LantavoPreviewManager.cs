/*
 * Manages server-side preview images. It looks up a file fingerprint and page, builds a graphics
 * command that renders a PNG into the preview directory, and hands the finished file to a client
 * through the file transfer manager. Each request runs on a background task and is tracked by a
 * request card in a shared synchronized collection; a lock keyed by the output path is taken
 * before the command is queued and released when the request ends. Cancellation removes cards, and
 * the progress callback then interrupts commands whose card is gone. Job manager events drive
 * cleanup of previews for deleted items and of orphaned files, and Initialize must run before the
 * public request and delete methods accept calls.
 */
using De.Lantavo.GraphicsEngine;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using Ninject;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Common.Ports;

#nullable enable

namespace De.Lantavo.Server
{
    /// <summary>
    /// Preview manager class. Orders previews and copies them to the client.
    /// </summary>
    public sealed class LantavoPreviewManager : ILantavoPreviewManager, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set once by Initialize. The public request, cancel and delete methods throw
        /// InvalidOperationException while it is false, but the queue-initialized handlers reach
        /// the orphan cleanup without checking it.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Keyed by the full output file path, so plain and tile requests for the same fingerprint,
        /// page and pixel size share one lock entry. The lock is acquired inside the background
        /// task and released by the finish, error or tile end handlers, in the catch blocks, or
        /// directly when a tile output already exists.
        /// </summary>
        private readonly LantavoConcurrentLockCatalog<string> _previewLockCatalog = new LantavoConcurrentLockCatalog<string>();
        private readonly ILantavoFileDetailManager _fileDetailManager;
        private readonly ILantavoFileTransferManager _fileTransferManager;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoStampPresetProvider _stampPresetProvider;
        private readonly ILantavoTargetManager _targetManager;
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        /// <summary>
        /// Captured once at construction, so every output path, fingerprint deletion and orphan
        /// scan uses this same directory.
        /// </summary>
        private readonly string _previewDirectoryPath;
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Maps each standard size to pixel dimensions. RequestStandardPreviewTransfer indexes it
        /// directly, so a size that is not a key throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> _previewSizeDictionary;

        /// <summary>
        /// Holds one card per outstanding request, and membership is the cancel signal: the
        /// progress callback interrupts a running command whose card is no longer here. The card
        /// type overrides no equality, so Contains and Remove match the exact instance, and two
        /// requests with identical values are separate entries.
        /// </summary>
        private readonly SynchronizedCollection<LantavoPreviewManagerPreviewRequestCard> _previewRequests;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="LantavoPreviewManager" /> class.
        /// </summary>
        /// <param name="graphicsCoreCommandManager">The scheduler used to order preview generation.</param>
        /// <param name="fileDetailManager">The file detail manager.</param>
        /// <param name="fileTransferManager">The file transfer manager.</param>
        /// <param name="jobManager">The job manager.</param>
        /// <param name="settingManager">The setting manager.</param>
        /// <param name="stampPresetProvider">The stamp preset provider.</param>
        /// <param name="targetManager">The target manager.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="graphicsCoreCommandManager" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="fileDetailManager" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="fileTransferManager" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="jobManager" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="settingManager" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="stampPresetProvider" /> is <see langword="null" />.</para>
        /// <para>- or -</para>
        /// <para><paramref name="targetManager" /> is <see langword="null" />.</para></exception>
        [Inject]
        public LantavoPreviewManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager, ILantavoFileDetailManager fileDetailManager, ILantavoFileTransferManager fileTransferManager, ILantavoJobManager jobManager, ILantavoSettingManager settingManager, ILantavoStampPresetProvider stampPresetProvider, ILantavoTargetManager targetManager)
        {
            // This argument is read for ServerSetting and the size dictionary rather than stored,
            // so it gets its own check up front. The other arguments are checked inline in
            // assignment order, so the first null among them in that order is the one reported.
            if (settingManager == null)
            {
                throw new ArgumentNullException(nameof(settingManager));
            }

            this._graphicsCoreCommandManager = graphicsCoreCommandManager ?? throw new ArgumentNullException(nameof(graphicsCoreCommandManager));
            this._fileDetailManager = fileDetailManager ?? throw new ArgumentNullException(nameof(fileDetailManager));
            this._fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));
            // Both settings values are read once here; later changes on the setting manager do not
            // reach this instance through these fields.
            this._serverSetting = settingManager.ServerSetting;
            this._jobManager = jobManager ?? throw new ArgumentNullException(nameof(jobManager));
            this._stampPresetProvider = stampPresetProvider ?? throw new ArgumentNullException(nameof(stampPresetProvider));
            this._targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
            this._previewSizeDictionary = settingManager.StandardPreviewSizeDictionary;
            this._previewDirectoryPath = this._serverSetting.PreviewDirectory;

            // Subscribing in the constructor means command results and job events can arrive
            // before Initialize has run; the handlers guard only against disposal.
            this._graphicsCoreCommandManager.ExecutingCommandFinished += this.GraphicsCoreCommandManager_ExecutingCommandFinished;
            this._graphicsCoreCommandManager.ExecutingCommandError += this.GraphicsCoreCommandManager_ExecutingCommandError;

            // Deleted job items trigger preview deletion. Each of the three queue-initialized
            // events triggers an orphan cleanup attempt, which runs only once all three queues
            // report initialized.
            this._jobManager.JobItemsDeleted += this.JobManager_JobItemsDeleted;
            this._jobManager.PendingQueueInitialized += this.JobManager_PendingQueueInitialized;
            this._jobManager.HistoryQueueInitialized += this.JobManager_HistoryQueueInitialized;
            this._jobManager.StoredQueueInitialized += this.JobManager_StoredQueueInitialized;

            // Shared by the request tasks, cancellation and the event handlers running on other
            // threads, hence a synchronized collection.
            this._previewRequests = new SynchronizedCollection<LantavoPreviewManagerPreviewRequestCard>();
        }

        #endregion Constructors

        #region Methods

        #region ILantavoPreviewManager

        /// <summary>
        /// Requests the transfer of a standard preview for the file with the specified fingerprint and the specified page
        /// index and at the specified size to the client with the given id.
        /// </summary>
        /// <param name="clientId">The client id to which the preview will be sent.</param>
        /// <param name="customId">The optional custom preview request id. This will be returned in the finish event.</param>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="standardPreviewSize">Standard size of the preview.</param>
        /// <returns><see langword="true" /> when the preview creation was initiated, <see langword="false" />
        /// otherwise.</returns>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        /// <exception cref="InvalidOperationException">The instance has not been
        /// initialized.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="standardPreviewSize" /> is a invalid value.</exception>
        public bool RequestStandardPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            // The checks run in the order disposal, initialization, argument, so a disposed
            // instance reports disposal even if it was never initialized.
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }
            // Zero is rejected as ArgumentOutOfRangeException. Any other value missing from the
            // size dictionary throws KeyNotFoundException from the lookup below, before the
            // fingerprint is checked.
            if (standardPreviewSize == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(standardPreviewSize));
            }

            // The standard size is resolved to pixels here. From this point standard and custom
            // requests take the same path, and equal pixel sizes yield the same cached file.
            return this.RequestPreviewTransfer(fileFingerprint, pageIndex, this._previewSizeDictionary[standardPreviewSize], customId, clientId);
        }

        /// <summary>
        /// Requests the transfer of a preview for the file with the specified fingerprint and the specified page index
        /// and custom size to the client with the given id.
        /// </summary>
        /// <param name="clientId">The client id to which the preview will be sent.</param>
        /// <param name="customId">The optional custom preview request id. This will be returned in the finish event.</param>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <returns><see langword="true" /> when the preview creation was initiated, <see langword="false" />
        /// otherwise.</returns>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        /// <exception cref="InvalidOperationException">The instance has not been
        /// initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="previewSize" /> is <see langword="null" />.</exception>
        public bool RequestCustomPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }
            if (previewSize == null)
            {
                throw new ArgumentNullException(nameof(previewSize));
            }

            // Returns false for an unknown fingerprint or for a page index without a page. True
            // only means the background work was started, not that a file exists yet.
            return this.RequestPreviewTransfer(fileFingerprint, pageIndex, previewSize, customId, clientId);
        }

        /// <summary>
        /// Requests the transfer tiled preview for the file with the specified fingerprint and the specified page index
        /// and the given tile list and size to the client with the given id.
        /// </summary>
        /// <param name="clientId">The client id to which the preview will be sent.</param>
        /// <param name="customId">The optional custom preview request id. This will be returned in the finish event.</param>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="tiles">The tiles.</param>
        /// <param name="previewSizeWithScaling">Size of the preview.</param>
        /// <param name="filterContainer">Container of filters</param>
        /// <returns><see langword="true" /> when the preview creation was initiated, <see langword="false" />
        /// otherwise.</returns>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        /// <exception cref="InvalidOperationException">The instance has not been
        /// initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="previewSizeWithScaling" /> is <see langword="null" />.</exception>
        public bool RequestTilePreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }

            if (previewSizeWithScaling == null)
            {
                throw new ArgumentNullException(nameof(previewSizeWithScaling));
            }

            // The output file name depends only on the target size of previewSizeWithScaling. A
            // tile request therefore shares its path and lock entry with a plain preview of the
            // same fingerprint, page and pixel size.
            return this.RequestTilePreviewTransfer(fileFingerprint, pageIndex, customId, clientId, tiles, previewSizeWithScaling, filterContainer);
        }

        /// <summary>
        /// Tries to cancel all preview generation requests with the id in the given enumerable.
        /// </summary>
        /// <param name="requestIds">The id of the preview generation requests to cancel.</param>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        /// <exception cref="InvalidOperationException">The instance has not been
        /// initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="requestIds" /> is <see langword="null" />.</exception>
        public void CancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }
            if (requestIds == null)
            {
                throw new ArgumentNullException(nameof(requestIds));
            }

            // Only cards that carry a CustomId can match, so requests made without one cannot be
            // cancelled here. Ids that match no card are ignored.
            List<LantavoPreviewManagerPreviewRequestCard> requestCards = this._previewRequests.Where(x => x.CustomId.HasValue && requestIds.Contains(x.CustomId.Value)).ToList();
            // Removes queued preview commands whose tag is one of the matched cards. A command
            // this call does not remove is interrupted by the progress callback once its card has
            // been removed in the loop below.
            int removedCommands = this._graphicsCoreCommandManager.ClearAllCommands(s => s.CommandType == LantavoGffCommandType.Preview && requestCards.Contains(s.CommandParameter.Tag as LantavoPreviewManagerPreviewRequestCard));

            // Each matched card leaves the shared collection, and that collection is what the
            // progress callback tests against.
            foreach (LantavoPreviewManagerPreviewRequestCard requestCard in requestCards)
            {
                this.RemovePreviewRequestCard(requestCard);
            }

            // The traced count is the number of queued commands removed, which can be lower than
            // the number of cards cancelled.
            LantavoTracer.TraceInfo("Removed {0} pending preview requests from GFF queue", removedCommands);
        }

        #endregion

        /// <summary>
        /// Deletes all preview files of the files with the given fingerprints.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        public void DeletePreviews(IEnumerable<string> fileFingerprints)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (!this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonNotInitialized.ExceptionFormat(this.GetType().FullName));
            }
            if (fileFingerprints == null)
            {
                throw new ArgumentNullException(nameof(fileFingerprints));
            }

            foreach (string fileFingerprint in fileFingerprints)
            {
                // The pattern is the fingerprint followed by a wildcard, so it matches the names
                // built by PreviewFilePath and any other file that starts with the fingerprint.
                // For example, "abc" matches "abc_0_300x400.png" and "abc_2_1024x768.png".
                foreach (string file in Directory.EnumerateFiles(this._previewDirectoryPath, fileFingerprint.ToString(CultureInfo.InvariantCulture) + "*.*"))
                {
                    try
                    {
                        // Whether a file is shredded or plainly deleted follows the history queue
                        // setting. Only LantavoOperationFailedException is caught, so a file that
                        // fails this way is traced and the loop continues; any other exception
                        // ends the whole call.
                        LantavoNewTools.SecureOrNormalDeleteFile(file, this._serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                    }
                    catch (LantavoOperationFailedException exception)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(exception.InnerException ?? exception, "Error deleting file {0}", file);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        /// <exception cref="InvalidOperationException">This instance has already been
        /// initialized.</exception>
        public void Initialize()
        {
            // The initialized check comes before the disposal check, so a second call throws
            // InvalidOperationException even after Dispose.
            if (this._initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(this.GetType().FullName));
            }
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // The flag is set before the cleanup, so the public methods accept calls even if the
            // cleanup below throws.
            this._initialized = true;

            // Runs the cleanup now only if the job manager has already initialized all three
            // queues; otherwise the queue event that completes the set triggers it.
            this.TryDeleteAllPreviews(orphanedOnly: true);
        }

        /// <summary>
        /// Shared by Initialize and the three queue handlers. DeleteAllPreviews keeps only files
        /// whose fingerprints appear in the loaded jobs. While any queue is still loading, that
        /// list would be incomplete and previews of jobs not yet loaded would be deleted. Once all
        /// three queues are ready, every later call repeats the cleanup.
        /// </summary>
        private void TryDeleteAllPreviews(Boolean orphanedOnly)
        {
            if (this._jobManager.IsPendingQueueInitialized && this._jobManager.IsHistoryQueueInitialized && this._jobManager.IsStoredQueueInitialized)
            {
                this.DeleteAllPreviews(orphanedOnly);
            }
        }

        /// <summary>
        /// Requests the transfer of a preview for the file with the specified fingerprint.
        /// </summary>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="previewSize">Size of the preview.</param>
        /// <param name="customId">The optional custom preview request id. This will be returned in the finish event.</param>
        /// <param name="clientId">The client id.</param>
        /// <returns><see langword="true" /> when the preview creation was initiated, <see langword="false" />
        /// otherwise.</returns>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        private Boolean RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // An unknown fingerprint yields null, and the method returns false without throwing.
            LantavoFileDetail? fileDetail = this._fileDetailManager.GetFileDetailByFingerprint(fileFingerprint);

            Boolean succeeded = fileDetail != null;

            if (!succeeded)
            {
                LantavoTracer.TraceInfo("Transfer not started because the fingerprint is not available.");
            }
            else
            {
                try
                {
                    // Only ArgumentOutOfRangeException is turned into false, which is the
                    // missing-page case thrown synchronously before the background task starts.
                    // Exceptions of any other type propagate to the caller.
                    this.DoPreviewGenerationAsynchronously(fileDetail!, pageIndex, previewSize, customId, clientId);
                }
                catch (ArgumentOutOfRangeException)
                {
                    succeeded = false;
                    LantavoTracer.TraceInfo("Transfer not started because the page index is out of range.");
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Requests the transfer tile preview for the job with the specified fingerprint.
        /// </summary>
        /// <param name="fileFingerprint">The file fingerprint.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="customId">The optional custom preview request id. This will be returned in the finish event.</param>
        /// <param name="clientId">The client id.</param>
        /// <param name="tiles">The tiles.</param>
        /// <param name="previewSizeWithScaling">Size of the preview.</param>
        /// <param name="filterContainer">Container of filters</param>
        /// <returns><see langword="true" /> when the preview creation was initiated, <see langword="false" />
        /// otherwise.</returns>
        /// <exception cref="ObjectDisposedException">The instance has been disposed.</exception>
        private Boolean RequestTilePreviewTransfer(
            string fileFingerprint,
            int pageIndex,
            Guid? customId,
            Guid clientId,
            IEnumerable<LantavoGffPreviewTile> tiles,
            LantavoPixelSizeWithScaling previewSizeWithScaling,
            LantavoTilePreviewFilterContainer filterContainer)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            LantavoFileDetail? fileDetail = this._fileDetailManager.GetFileDetailByFingerprint(fileFingerprint);

            Boolean succeeded = fileDetail != null;

            if (!succeeded)
            {
                LantavoTracer.TraceInfo("Transfer not started because the fingerprint is not available.");
            }
            else
            {
                try
                {
                    this.DoTilePreviewGenerationAsynchronously(fileDetail!, pageIndex, customId, clientId, tiles, previewSizeWithScaling, filterContainer);
                }
                catch (ArgumentOutOfRangeException)
                {
                    succeeded = false;
                    LantavoTracer.TraceInfo("Transfer not started because the page index is out of range.");
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Validates its arguments and looks up the page on the calling thread, so a missing page
        /// reaches RequestPreviewTransfer as an exception. Everything from card creation to
        /// queueing the render command runs inside Task.Run.
        /// </summary>
        private void DoPreviewGenerationAsynchronously(LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }

            if (previewSize == null)
            {
                throw new ArgumentNullException(nameof(previewSize));
            }

            // A page index with no page detail becomes ArgumentOutOfRangeException, which
            // RequestPreviewTransfer turns into a false result.
            LantavoPageDetail pageDetail = fileDetail.GetPageDetailByIndex(pageIndex) ?? throw new ArgumentOutOfRangeException(nameof(pageIndex));

            Task.Run(
                () =>
                    {
                        // The card is both the cancellation handle and the command tag. The
                        // finish, error and progress handlers recover it by casting the tag back.
                        LantavoPreviewManagerPreviewRequestCard previewRequestCard = new LantavoPreviewManagerPreviewRequestCard(fileDetail.FileFingerprint, pageIndex, previewSize, customId, clientId);
                        // Added before the lock is taken, so CancelPreviewCreation can find the
                        // request from this point on.
                        this._previewRequests.Add(previewRequestCard);

                        // The same fingerprint, page and pixel size always give the same path,
                        // which serves both as the cache key for reuse and as the lock key.
                        String outputFilePath = this.PreviewFilePath(fileDetail.FileFingerprint, pageIndex, previewSize);

                        //Lock is released when the command finished or failed
                        try
                        {
                            // Taken before the existence check, so checking for the file and
                            // queueing the command for this path both happen while its lock entry
                            // is held.
                            this._previewLockCatalog.AcquireLock(outputFilePath);

                            // Raster pages use their stored resolution; other pages get a
                            // resolution derived from page size and target pixels.
                            LantavoResolution previewResolution = GetPreviewResolution(previewSize, pageDetail);

                            // Requests the whole page from origin (0, 0) at full page size. It
                            // passes the card as the tag and GraphicsCoreInstance_Progress as the
                            // progress callback, which is how a cancelled render gets interrupted.
                            LantavoGffCommandParameterPreview commandParameterPreview = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.Normal, fileDetail.FilePoolFileName, fileDetail.FileType, fileDetail.ImageDataFormat, pageIndex, new LantavoMillimeterRectangle(0d, 0d, pageDetail.Size.Width, pageDetail.Size.Height), previewRequestCard, previewSize.Width, previewSize.Height, outputFilePath, previewResolution, this.GraphicsCoreInstance_Progress, new LantavoMillimeterSize(pageDetail.Size));

                            // An existing file is reused without rendering. The finish handler is
                            // then run on another task, so the client still receives the transfer,
                            // the card is removed and the lock is released just as after a real
                            // render.
                            if (!File.Exists(outputFilePath))
                            {
                                LantavoTracer.TraceInfo("Enqueuing preview generation for file '{1}'. [ID '{0}']", customId, commandParameterPreview.InputFile);
                                this._graphicsCoreCommandManager.AddCommandFromParameter(commandParameterPreview);
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("Simulating PreviewGeneration for file '{1}'. [ID '{0}']", customId, commandParameterPreview.InputFile);
                                Task.Run(
                                    () =>
                                        {
                                            this.FakePreviewGeneration(commandParameterPreview);
                                        })
                                    .WaitNot("DoPreviewGenerationAsynchronously_Sub");
                            }
                        }
                        catch (Exception exception)
                        {
                            // Frees the lock entry for this path when building or queueing fails,
                            // then rethrows inside the task.
                            this._previewLockCatalog.ReleaseLock(outputFilePath);

                            LantavoTracer.TraceException(exception);
                            throw;
                        }
                    })
                .WaitNot("DoPreviewGenerationAsynchronously");
        }

        /// <summary>
        /// Tile counterpart of DoPreviewGenerationAsynchronously. The tile list and filter
        /// container shape the command, while the card, output path and lock use only the target
        /// size.
        /// </summary>
        private void DoTilePreviewGenerationAsynchronously(LantavoFileDetail fileDetail, int pageIndex, Guid? customId, Guid clientId, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }

            // Same synchronous page check as the plain path. The public entry point has already
            // rejected a null previewSizeWithScaling.
            LantavoPageDetail pageDetail = fileDetail.GetPageDetailByIndex(pageIndex) ?? throw new ArgumentOutOfRangeException(nameof(pageIndex));

            Task.Run(
                () =>
                    {
                        // The card records the target size, which EndTilePreviewRequest later uses
                        // to rebuild the output path and release the same lock entry.
                        LantavoPreviewManagerPreviewRequestCard previewRequestCard = new LantavoPreviewManagerPreviewRequestCard(fileDetail.FileFingerprint, pageIndex, previewSizeWithScaling.TargetSize, customId, clientId);
                        this._previewRequests.Add(previewRequestCard);

                        String outputFilePath = this.PreviewFilePath(fileDetail.FileFingerprint, pageIndex, previewSizeWithScaling.TargetSize);

                        //Lock is released when the command finished or failed
                        try
                        {
                            this._previewLockCatalog.AcquireLock(outputFilePath);

                            LantavoResolution previewResolution = GetPreviewResolution(previewSizeWithScaling.TargetSize, pageDetail);
                            LantavoStampSetting stampPreset = filterContainer.AdjustStampForPreview(this._stampPresetProvider);
                            // LabD50_2Degree is the default color space. The only override is the
                            // CIE 15 variant chosen by the filter container's print quality
                            // setting. A missing container or setting keeps the default, because
                            // the null-conditional chain yields null, which does not equal the
                            // enum value.
                            LantavoColorManagementColorSpace colorSpace = LantavoColorManagementColorSpace.LabD50_2Degree;

                            if (filterContainer?.PrintQualitySetting?.ColorManagementColorSpace == LantavoColorManagementColorSpace.LabCie15Ci_2004_D50_2Degree)
                            {
                                colorSpace = LantavoColorManagementColorSpace.LabCie15Ci_2004_D50_2Degree;
                            }

                            // Output resolution is fixed at 96, color mode at Color, and the white
                            // step and trap factors at 1.0. Color proof follows the host printer's
                            // color support and falls back to true when the target manager,
                            // printer or description is missing. The page size goes in twice, as a
                            // rectangle at the origin and as a size without edging.
                            LantavoGffCommandParameterPreviewTiles commandParameterPreview = new LantavoGffCommandParameterPreviewTiles(
                                gffCommandPriority: LantavoGffCommandPriority.Normal,
                                inputFileName: fileDetail.FilePoolFileName,
                                filetype: fileDetail.FileType,
                                colorSpace: colorSpace,
                                imageDataFormat: fileDetail.ImageDataFormat,
                                pageIndex: pageIndex,
                                pageSize: new LantavoMillimeterRectangle(0d, 0d, pageDetail.Size.Width, pageDetail.Size.Height),
                                tag: previewRequestCard,
                                pixelWidth: previewSizeWithScaling.TargetSize.Width,
                                pixelHeight: previewSizeWithScaling.TargetSize.Height,
                                tiles: tiles,
                                maximumResolution: previewResolution,
                                progress: this.GraphicsCoreInstance_Progress,
                                outputResolution: new LantavoResolution(96),
                                hpglSetting: filterContainer?.HpglSetting,
                                psSetting: filterContainer?.PsSetting,
                                fileFormatSetting: this._serverSetting.SystemSetting.FileFormatSetting,
                                stampSetting: stampPreset,
                                outputColorMode: LantavoColorMode.Color,
                                scanPassCacheIdentifier: pageDetail.ScanPassCache,
                                printWhiteStepFactor: 1.0,
                                trapWidthFactor: 1.0,
                                pageSizeMMWithoutEdging:  new LantavoMillimeterSize(pageDetail.Size),
                                colorOutputProofEnabled: this._targetManager?.HostPrinter?.PrinterDescription?.SupportsColor ?? true);

                            // Unlike the plain preview, an existing file here leads to no command
                            // and no callback, so the request is ended directly.
                            if (!File.Exists(outputFilePath))
                            {
                                LantavoTracer.TraceInfo("Starting PreviewGeneration for file '{1}'. [ID '{0}']", customId, commandParameterPreview.InputFile);
                                this._graphicsCoreCommandManager.AddCommandFromParameter(commandParameterPreview);
                            }
                            else
                            {
                                // The card is removed before the lock is released, the same order
                                // EndTilePreviewRequest uses after a real render.
                                this.RemovePreviewRequestCard(previewRequestCard);
                                this._previewLockCatalog.ReleaseLock(outputFilePath);
                            }
                        }
                        catch (Exception exception)
                        {
                            this._previewLockCatalog.ReleaseLock(outputFilePath);

                            LantavoTracer.TraceException(exception);
                            throw;
                        }
                    })
                .WaitNot("DoTilePreviewGenerationAsynchronously");
        }

        /// <summary>
        /// Taking the larger of the two axis values, with a floor of 72, means converted values of
        /// 48 and 50 give 72, while 150 and 120 give 150.
        /// </summary>
        private static LantavoResolution GetPreviewResolution(LantavoPixelSize previewSize, LantavoPageDetail pageDetail)
        {
            LantavoResolution previewResolution;
            
            // Raster pages keep their stored resolution regardless of the requested pixel size.
            if (pageDetail is LantavoRasterPageDetail rasterPageDetail)
            {
                previewResolution = rasterPageDetail.Resolution;
            }
            else
            {
                // Each axis converts its millimeter page extent against the pixel count for that
                // axis, so a non-proportional target size gives two different values.
                Double horizontalResolution = pageDetail.Size.Width.FromMillimeterToDpi(previewSize.Width);
                Double verticalResolution = pageDetail.Size.Height.FromMillimeterToDpi(previewSize.Height);
                previewResolution = new LantavoResolution(Math.Max(Math.Max(horizontalResolution, verticalResolution), 72d));
            }

            return previewResolution;
        }

        /// <summary>
        /// Names a preview file after its fingerprint, page and pixel size within the preview
        /// directory.
        /// </summary>
        private String PreviewFilePath(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            // For example, fingerprint "abc", page 2 and 300 by 400 pixels give
            // "abc_2_300x400.png". DeletePreviews and DeleteAllPreviews both find a file's
            // previews through this fingerprint prefix.
            String previewFileName = fileFingerprint.ToString(CultureInfo.InvariantCulture) + "_" + pageIndex.ToString() + "_" + previewSize.Width.ToString() + "x" + previewSize.Height.ToString() + ".png";
            String previewFilePath = Path.Combine(this._previewDirectoryPath, previewFileName);

            return previewFilePath;
        }

        /// <summary>
        /// Used when the output file already exists. It runs the same completion logic as a real
        /// command finish, including the transfer and the lock release.
        /// </summary>
        private void FakePreviewGeneration(LantavoGffCommandParameterPreview commandParameterPreview)
        {
            this.HandlePreviewCommandExecutingFinished(commandParameterPreview);
        }

        /// <summary>
        /// Renames the command's log file in its own directory so the name shows input, page, size
        /// and result. For example, input "plan.pdf", page 0, 300 by 400 pixels and success give
        /// "Preview plan.pdf #0 300x400 px (success).txt". Page and size come from the card, not
        /// the command.
        /// </summary>
        private String StoreGffLogFile(String logFile, String inputFileName, Boolean success, LantavoPreviewManagerPreviewRequestCard requestCard)
        {
            String targetLogFile = String.Empty;

            // A null or empty log path leaves nothing to move, and the method returns an empty
            // string.
            if (!String.IsNullOrEmpty(logFile))
            {
                if (File.Exists(logFile))
                {
                    //rename log file after the input file, page, preview size and result
                    targetLogFile = Path.Combine(Path.GetDirectoryName(logFile), string.Format(CultureInfo.InvariantCulture, "Preview {0} #{1} {2}x{3} px ({4}).txt", Path.GetFileName(inputFileName), requestCard.PageIndex, requestCard.PreviewSize.Width, requestCard.PreviewSize.Height, success ? "success" : "failed"));

                    // An older log with the same target name is deleted first, because File.Move
                    // throws when the destination already exists.
                    if (File.Exists(targetLogFile))
                    {
                        File.Delete(targetLogFile);
                    }

                    File.Move(logFile, targetLogFile);
                }
                else
                {
                    // A non-empty path that does not exist is traced rather than thrown, and the
                    // empty string is returned.
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }

            return targetLogFile;
        }

        /// <summary>
        /// With orphanedOnly false the fingerprint list stays empty, no file matches, and every
        /// file in the preview directory is deleted. Every caller shown passes true.
        /// </summary>
        private void DeleteAllPreviews(Boolean orphanedOnly)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            List<String> fileFingerprint = new List<String>();

            // The keep list is built from the fingerprints of pending, all finished and stored
            // jobs, so a preview survives while any of those jobs references its file.
            if (orphanedOnly)
            {
                List<LantavoJobFileSubset> jobFileSubsets = new List<LantavoJobFileSubset>();
                jobFileSubsets.AddRange(this._jobManager.ClonedPendingJobs?.SelectMany(x => x.JobFileSubsets));
                jobFileSubsets.AddRange(this._jobManager.ClonedAllFinishedJobs?.SelectMany(x => x.JobFileSubsets));
                jobFileSubsets.AddRange(this._jobManager.ClonedStoredJobs?.SelectMany(x => x.JobFileSubsets));

                // Distinct shortens the list that the prefix test below scans once for every file
                // in the directory.
                fileFingerprint.AddRange(jobFileSubsets.Select(x => x.FileFingerprint).Distinct());
            }

            IEnumerable<string> files = Directory.EnumerateFiles(this._previewDirectoryPath);

            Int32 orphanCount = 0;

            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);

                // A file is kept if its name starts with any kept fingerprint, ignoring case. For
                // example, with "abc" kept, "ABC_0_300x400.png" stays and "xyz_1_300x400.png" is
                // deleted.
                if (!fileFingerprint.Any(x => fileName.StartsWith(x, StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        // As in DeletePreviews, only LantavoOperationFailedException is caught,
                        // and the counter rises only for files actually deleted.
                        LantavoNewTools.SecureOrNormalDeleteFile(file, this._serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                        orphanCount++;
                    }
                    catch (LantavoOperationFailedException exception)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(exception.InnerException ?? exception, "Error deleting file {0}", file);
                    }
                }
            }

            LantavoTracer.TraceInfo("Deleted {0} orphaned preview files out of {1} previews", orphanCount, files.Count());
        }

        /// <summary>
        /// Reached from the finish event for real renders and from FakePreviewGeneration for reused
        /// files. The null return covers the event's cast for other command types.
        /// </summary>
        private void HandlePreviewCommandExecutingFinished(LantavoGffCommandParameterPreview? commandParameterPreview)
        {
            if (commandParameterPreview == null)
            {
                return;
            }

            String outputFilePath = commandParameterPreview.OutputFile;

            try
            {
                // A tag that is not a card throws InvalidCastException. The finally block still
                // releases the lock, and the event handler traces the exception.
                LantavoPreviewManagerPreviewRequestCard requestCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag;
                // A card already removed by cancellation is not found here, and the transfer below
                // still happens, because nothing checks the result of the removal.
                this._previewRequests.Remove(requestCard);

                // An empty client id means the preview is only rendered into the cache and no
                // transfer is started.
                if (requestCard.ClientId != Guid.Empty)
                {
                    LantavoFileInfo previewFileInfo = new LantavoFileInfo(outputFilePath, requestCard.FileFingerprint);
                    this._fileTransferManager.InitiateFileInteraction(requestCard.ClientId, requestCard.CustomId, LantavoInteractionCategory.Preview, previewFileInfo, null, null);
                }

                this.StoreGffLogFile(commandParameterPreview.LogFile, Path.GetFileName(commandParameterPreview.InputFile), true, requestCard);
            }
            finally
            {
                // Released in finally, so the lock entry for this path is freed even if the
                // transfer or the log rename throws.
                this._previewLockCatalog.ReleaseLock(outputFilePath);
            }
        }

        /// <summary>
        /// Error counterpart of the finish handler. It removes the card and renames the log with a
        /// failed suffix, but sends nothing to the client.
        /// </summary>
        private void HandlePreviewCommandExecutingError(LantavoGffCommandParameterPreview? commandParameterPreview)
        {
            if (commandParameterPreview == null)
            {
                return;
            }

            String outputFilePath = commandParameterPreview.OutputFile;

            try
            {
                LantavoTracer.TraceWarning("Not yet really implemented!");
                LantavoPreviewManagerPreviewRequestCard requestCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag;
                this.RemovePreviewRequestCard(requestCard);
                this.StoreGffLogFile(commandParameterPreview.LogFile, Path.GetFileName(commandParameterPreview.InputFile), false, requestCard);
            }
            finally
            {
                this._previewLockCatalog.ReleaseLock(outputFilePath);
            }
        }

        /// <summary>
        /// Removal is by reference. A card that is not present leaves the collection unchanged.
        /// </summary>
        private void RemovePreviewRequestCard(LantavoPreviewManagerPreviewRequestCard previewRequestCard)
        {
            this._previewRequests.Remove(previewRequestCard);
        }

        /// <summary>
        /// Shared by the finish and error events for tile commands. Unlike the plain handlers, it
        /// neither transfers a file nor stores a log.
        /// </summary>
        private void EndTilePreviewRequest(LantavoGffCommandParameterPreviewTiles? commandParameterPreviewTiles)
        {
            if (commandParameterPreviewTiles == null)
            {
                return;
            }

            // The lock path is rebuilt from the card's fingerprint, page and target size, which
            // gives the same path that was locked when the request started.
            LantavoPreviewManagerPreviewRequestCard requestCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreviewTiles.Tag;

            try
            {
                this.RemovePreviewRequestCard(requestCard);
            }
            finally
            {
                // Released in finally, so the lock entry is freed even if removing the card
                // throws.
                this._previewLockCatalog.ReleaseLock(this.PreviewFilePath(requestCard.FileFingerprint, requestCard.PageIndex, requestCard.PreviewSize));
            }
        }

        #region EventHandlers

        /// <summary>
        /// Each queue handler only retries the cleanup. Exceptions are traced here, so they do not
        /// propagate into the job manager that raised the event.
        /// </summary>
        private void JobManager_HistoryQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this.TryDeleteAllPreviews(orphanedOnly: true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobManager_StoredQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this.TryDeleteAllPreviews(orphanedOnly: true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobManager_PendingQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                this.TryDeleteAllPreviews(orphanedOnly: true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Deleting job items deletes the previews of every fingerprint those items reference.
        /// Before Initialize, DeletePreviews throws InvalidOperationException, which this handler
        /// traces.
        /// </summary>
        private void JobManager_JobItemsDeleted(object sender, LantavoJobItemSubsetsEventArgs e)
        {
            try
            {
                // A fingerprint repeated across items searches the directory again after its files
                // were already deleted.
                IEnumerable<String> filesFingerprints = e.JobItemSubsets.SelectMany(y => y.JobFileSubsets).Select(x => x.FileFingerprint);
                this.DeletePreviews(filesFingerprints);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object? sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                // After Dispose, late events are traced at debug level and otherwise ignored.
                if (this._disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(this.GetType().FullName).MessageAndType());
                    return;
                }

                // The "as" cast yields null for other command types, and the handler then returns
                // without doing anything. Tile commands end their request separately.
                this.HandlePreviewCommandExecutingFinished(e.CommandParameter as LantavoGffCommandParameterPreview);
                this.EndTilePreviewRequest(e.CommandParameter as LantavoGffCommandParameterPreviewTiles);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Dispatches like the finish handler: plain preview commands go to the error handler and
        /// tile commands to EndTilePreviewRequest.
        /// </summary>
        private void GraphicsCoreCommandManager_ExecutingCommandError(object? sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (this._disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(this.GetType().FullName).MessageAndType());
                    return;
                }

                this.HandlePreviewCommandExecutingError(e.CommandParameter as LantavoGffCommandParameterPreview);
                this.EndTilePreviewRequest(e.CommandParameter as LantavoGffCommandParameterPreviewTiles);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Runs on progress reports from plain and tile preview commands. DoInterrupt is set when
        /// the request's card is no longer in the shared collection, for example after
        /// CancelPreviewCreation.
        /// </summary>
        private void GraphicsCoreInstance_Progress(object? sender, LantavoExecutingCommandProgressEventArgs eventArgs)
        {
            try
            {
                if (eventArgs?.CommandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen("There's an result that cannot be forwarded. Can this happen?");
                    return;
                }

                // Both command kinds carry the card in Tag, so both branches apply the same
                // membership rule.
                if (eventArgs.CommandParameter is LantavoGffCommandParameterPreview commandParameterPreview)
                {
                    LantavoPreviewManagerPreviewRequestCard requestCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag;

                    if (!this._previewRequests.Contains(requestCard))
                    {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling preview GFF call with id {0}", requestCard.CustomId);
                    }
                }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreviewTiles previewTiles)
                {
                    LantavoPreviewManagerPreviewRequestCard requestCard = (LantavoPreviewManagerPreviewRequestCard)previewTiles.Tag;

                    if (!this._previewRequests.Contains(requestCard))
                    {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling tiled preview GFF call with id {0}", requestCard.CustomId);
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion EventHandlers

        #region IDisposable

        /// <summary>
        /// Checked at the start of the public request, cancel, delete and initialize methods, the
        /// private request helpers, DeleteAllPreviews and the command event handlers. It is set
        /// once in Dispose.
        /// </summary>
        private Boolean _disposed;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release
        /// only unmanaged resources.</param>
        private void Dispose(Boolean disposing)
        {
            // Calls after the first do nothing.
            if (!this._disposed)
            {
                // Unhooking the events stops this instance from receiving further command results
                // and job notifications after disposal.
                if (this._graphicsCoreCommandManager != null)
                {
                    this._graphicsCoreCommandManager.ExecutingCommandFinished -= this.GraphicsCoreCommandManager_ExecutingCommandFinished;
                    this._graphicsCoreCommandManager.ExecutingCommandError -= this.GraphicsCoreCommandManager_ExecutingCommandError;
                }
                if (this._jobManager != null)
                {
                    this._jobManager.JobItemsDeleted -= this.JobManager_JobItemsDeleted;
                    this._jobManager.PendingQueueInitialized -= this.JobManager_PendingQueueInitialized;
                    this._jobManager.HistoryQueueInitialized -= this.JobManager_HistoryQueueInitialized;
                    this._jobManager.StoredQueueInitialized -= this.JobManager_StoredQueueInitialized;
                }

                // The lock catalog is disposed only on the managed path. Dispose() is the only
                // caller and passes true.
                if (disposing)
                {
                    this._previewLockCatalog?.Dispose();
                }

                this._disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by the this instance.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(Boolean disposing) above.
            this.Dispose(true);
            // ReSharper disable-next-line GCSuppressFinalizeForTypeWithoutDestructor
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// Immutable record of one request: fingerprint, page, pixel size, optional custom id and
        /// target client. Identity is by instance, not by value.
        /// </summary>
        private sealed class LantavoPreviewManagerPreviewRequestCard
        {
            #region Properties

            public String FileFingerprint { get; private set; }

            public Int32 PageIndex { get; private set; }

            /// <summary>
            /// For tile requests this holds the target size, so the size-based path and lock key
            /// match those of plain previews.
            /// </summary>
            public LantavoPixelSize PreviewSize { get; private set; }

            /// <summary>
            /// The only key CancelPreviewCreation can match, and it is passed on to the file
            /// transfer when the preview finishes.
            /// </summary>
            public Guid? CustomId { get; private set; }

            /// <summary>
            /// Guid.Empty means the finish handler starts no client transfer.
            /// </summary>
            public Guid ClientId { get; private set; }

            #endregion Properties

            #region Constructors

            public LantavoPreviewManagerPreviewRequestCard(String fileFingerprint, Int32 pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
            {
                this.FileFingerprint = fileFingerprint;
                this.PageIndex = pageIndex;
                this.PreviewSize = previewSize;
                this.CustomId = customId;
                this.ClientId = clientId;
            }

            #endregion Constructors
        }

        #endregion Nested Types
    }
}
