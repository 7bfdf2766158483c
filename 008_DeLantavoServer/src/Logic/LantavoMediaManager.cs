/*
 * Manages printer media definitions for the server: it reads media and template XML through the
 * media storage, keeps four MemoryCache instances (full media by group and id, templates by group,
 * type and subtype, and per-group lists of virtualized subsets for each kind), and writes user
 * edits back. The public media operations throw until Initialize has run, which wires the file
 * transfer manager, the expected system tags and the loaded media ids of the host printer. Reads
 * go to the cache first and rebuild a whole group from disk on a miss. Edits store the media,
 * replace its entry in the group's subset list and then call CompleteMediaChanged to notify
 * sessions and event subscribers.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Helpers;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using Ninject;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    ///     Implementation of the media manager for the lantavo server.
    /// </summary>
    /// <remarks>
    ///     The caches for the print modes are created with a monitor.
    ///     So, in case the media xml file changes the corresponding cache entry
    ///     will be removed.
    /// </remarks>
    public sealed partial class LantavoMediaManager : ILantavoMediaManager, ILantavoMediaInfoSubsetProvider, IDisposable
    {
        /// <summary>
        ///     The media cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_TEMPLATE_SUBSET_BY_GROUPID_CACHE_SLIDING_EXPIRATION = new TimeSpan(0, 5, 0);

        /// <summary>
        ///     The media cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_INFO_CACHE_SLIDING_EXPIRATION = new TimeSpan(0, 0, 10);

        /// <summary>
        ///     The media cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_INFO_CACHE_SLIDING_EXPIRATION_2 = new TimeSpan(0, 10, 0);

        /// <summary>
        ///     The media template cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_TEMPLATE_CACHE_SLIDING_EXPIRATION = new TimeSpan(0, 0, 10);

        /// <summary>
        ///     The media template cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_TEMPLATE_CACHE_SLIDING_EXPIRATION_2 = new TimeSpan(0, 10, 0);

        /// <summary>
        ///     The MediaInfoSubset cache sliding expiration.
        /// </summary>
        /// <remarks>
        ///     The timespan is chosen to be rather small in order to let the
        ///     cache timeout. On the other hand the touch client has a
        ///     24 hour cache.
        /// </remarks>
        private readonly TimeSpan MEDIA_INFO_SUBSET_BY_GROUPID_CACHE_SLIDING_EXPIRATION = new TimeSpan(0, 5, 0);

        /// <summary>
        /// Change kinds that can alter which media sit in the feeders. TargetManager_TargetChanged
        /// reacts when the event's flags share at least one bit with this mask, so
        /// HostPrinterStateChanged on its own is enough.
        /// </summary>
        private const LantavoTargetChangeTypes TARGET_CHANGES_TO_UPDATE_MEDIA_IS_LOADED = LantavoTargetChangeTypes.HostPrinterChanged |
                                                                                       LantavoTargetChangeTypes.HostPrinterStateChanged |
                                                                                       LantavoTargetChangeTypes.SimulationPrinterChanged;

        /// <summary>
        /// Name pattern for the files of new user media. StoreNewMedia fills it with a fresh Guid,
        /// so each clone or template copy gets its own file in the target directory.
        /// </summary>
        private const string USER_MEDIA_FILE_NAME_FORMAT = "UserMedia {0}.XML";

        /// <summary>
        /// File name of the dither metadata that GetDitherParameterMetaInfo reads from the server's
        /// static printer directory.
        /// </summary>
        public const string DitherModeMetaFileName = "DitherModeMetaInfo.XML";

        /// <summary>
        ///     Simple in-memory cache to
        ///     speed up repeated access to media configuration files.
        /// </summary>
        private readonly MemoryCache _mediaInfoCache;

        /// <summary>
        /// Full media templates keyed by group id, media type parameter and subtype parameter (see
        /// the three-part CreateKey). It is filled by RebuildTemplateCacheForGroupId and by the
        /// file fallback in CreateMediaByTemplate.
        /// </summary>
        private readonly MemoryCache _mediaTemplateCache;

        /// <summary>
        /// For each media group, keyed by the invariant group id string, the list of virtualized
        /// media subsets. The lists are changed in place, so reading and changing them goes through
        /// _mediaInfoSubsetsLock.
        /// </summary>
        private readonly MemoryCache _mediaInfoSubsetsByGroupIdCache;

        /// <summary>
        /// For each media group, the list of virtualized template subsets, built by
        /// RebuildTemplateCacheForGroupId on a miss. This cache is accessed without
        /// _mediaInfoSubsetsLock.
        /// </summary>
        private readonly MemoryCache _mediaTemplateSubsetsByGroupIdCache;

        /// <summary>
        /// Recursive reader-writer lock for the media subset lists. Recursion is required because
        /// write-locked paths such as UpdateInMediaSubsetCache and RebuildMediaCacheForGroupId call
        /// AddToMediaSubsetCache and GetMediaInfoSubsetsByGroupIdCache, which take the lock again
        /// on the same thread.
        /// </summary>
        private readonly ReaderWriterLockSlim _mediaInfoSubsetsLock;

        private readonly ILantavoMediaStorage _mediaStorage;

        private readonly ILantavoTargetManager _targetManager;

        private readonly ILantavoSessionManager _sessionManager;

        private readonly ILantavoMediaTagProvider _tagProvider;

        private readonly ILantavoSettingManager _settingManager;

        /// <summary>
        /// System print mode tag ids that every media version must cover to pass
        /// HasAllRequiredTags. Initialize sets them from the tag provider, and a media that fails
        /// the check is kept out of both media caches.
        /// </summary>
        private List<int> _expectedSystemTags;

        /// <summary>
        ///     Guarantees an unique id for each media. Starts with
        ///     100'000, as 99'999 and smaller are reserved for
        ///     manufacturer printer settings.
        /// </summary>
        private long _lastMediaId = 100000;
        /// <summary>
        /// Monitor objects that serialize the target-based and the group-based subset queries. The
        /// target lock is taken first and the group lock inside it, in that order.
        /// </summary>
        private readonly object _getMediaInfoSubsetsByTargetIdLock = new object();
        private readonly object _getMediaInfoSubsetsByMediaGroupIdLock = new object();
        /// <summary>
        /// Media ids currently loaded in the installed feeders of a printer, compared as strings
        /// with each subset's id to set IsLoaded. The field stays null until a printer has been
        /// seen, and while it is null IsLoaded is left untouched. The value is a LINQ query that is
        /// not materialized, so each Contains runs it again over the captured feeder collection.
        /// </summary>
        private IEnumerable<string> _loadedMediaIds;
        /// <summary>
        /// Set once in Initialize. RequestIccDownload uses it to start the ICC file transfer to a
        /// client.
        /// </summary>
        private ILantavoFileTransferManager _fileTransferManager;
        /// <summary>
        /// Printer-specific helper that resolves print mode version paths and supplies the known
        /// types for deep cloning. It is also passed to the storage whenever a media file is read.
        /// </summary>
        private readonly ILantavoPrinterMediaManager _printerMediaManager;
        /// <summary>
        /// Pending ICC uploads, mapping each upload id to the temporary copy made by AddIccFile.
        /// AssignIccFile removes an entry when it uses the file, and Dispose deletes the files
        /// still pending.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _iccFileForAdd;

        /// <summary>
        ///     Create an instance of <see cref="LantavoMediaManager" />.
        /// </summary>
        /// <param name="mediaStorage">The media store for this services.</param>
        /// <param name="targetManager">The target handler.</param>
        /// <param name="tagProvider">The tag provider.</param>
        /// <param name="sessionManager">The session handler.</param>
        /// <param name="settingManager">The service setting manager.</param>
        [Inject]
        public LantavoMediaManager(ILantavoMediaStorage mediaStorage, ILantavoTargetManager targetManager, ILantavoSessionManager sessionManager, ILantavoMediaTagProvider tagProvider, ILantavoSettingManager settingManager)
        {
            // Each dependency is required, so a null argument fails construction immediately
            // rather than on first use.
            _mediaStorage = mediaStorage ?? throw new ArgumentNullException(nameof(mediaStorage));
            _targetManager = targetManager ?? throw new ArgumentNullException(nameof(targetManager));
            _tagProvider = tagProvider ?? throw new ArgumentNullException(nameof(tagProvider));
            _sessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            _settingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            // MemoryCache instances are named. A Guid suffix gives every manager instance its own
            // set of names, such as MediaInfoCache- followed by that Guid.
            var cacheSuffix = Guid.NewGuid().ToString();
            _mediaInfoCache = new MemoryCache("MediaInfoCache-" + cacheSuffix);
            _mediaTemplateCache = new MemoryCache("MediaTemplateCache-" + cacheSuffix);
            _mediaInfoSubsetsByGroupIdCache = new MemoryCache("MediaInfoSubsetsByGroupIdCache-" + cacheSuffix);
            _mediaTemplateSubsetsByGroupIdCache = new MemoryCache("MediaTemplateSubsetsByGroupIdCache-" + cacheSuffix);
            _mediaInfoSubsetsLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            // The printer media helper is created here instead of being injected, so each manager
            // has its own instance.
            _printerMediaManager = new LantavoPrinterSpecificsMedia();
            _iccFileForAdd = new ConcurrentDictionary<Guid, string>();
            // Hands this instance to the target manager during construction. The manager still
            // rejects media calls with SingletonNotInitialized until Initialize has run.
            _targetManager.MediaManager = this;
        }

        /// <summary>
        ///     Set the file transfer manager after its initialization
        /// </summary>
        /// <param name="fileTransferManager">Instance of a fully initialized and ready-to-use file transfer manager</param>
        public void Initialize(ILantavoFileTransferManager fileTransferManager)
        {
            // Initialize may run only once. A second call throws instead of subscribing
            // TargetManager_TargetChanged a second time.
            if (Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonAlreadyInitialized, GetType().FullName).ExceptionFormat());
            }

            _fileTransferManager = fileTransferManager ?? throw new ArgumentNullException(nameof(fileTransferManager));
            // From here on, printer and feeder changes update _loadedMediaIds and trigger
            // CompleteMediaChanged.
            _targetManager.TargetChanged += TargetManager_TargetChanged;
            // Materialized with ToList, so HasAllRequiredTags works on this snapshot of the
            // provider's system tags.
            _expectedSystemTags =
                _tagProvider.PrintModeTags.Where(x => x.TagType == LantavoTagType.System).Select(x => x.Id).ToList();
            // Without a host printer, _loadedMediaIds stays null until a matching target change
            // event arrives for a printer.
            var hostprinter = _targetManager.HostPrinter;
            if (hostprinter != null)
            {
                var loadedFeeders = hostprinter.PrinterStateInfo.Feeders.Where(y => y.Installed.Installed);
                _loadedMediaIds = loadedFeeders.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct();
            }

            // Initialized must be true before RefreshHostPrinterMediaZooms runs. That call goes
            // through GetMediaInfoSubsetsByTargetId, which throws while the manager is not
            // initialized.
            Initialized = true;
            RefreshHostPrinterMediaZooms();
        }

        /// <inheritdoc />
        public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier)
        {
            if (mediaPrintModeIdentifier == null)
            {
                throw new ArgumentNullException(nameof(mediaPrintModeIdentifier));
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // Looks the media up through the private GetMediaInfo, which tries the cache first and
            // the file second. A media missing from the group's subset list yields null, which is
            // reported as an ArgumentException.
            var source = GetMediaInfo(mediaPrintModeIdentifier.MediaGroupId, mediaPrintModeIdentifier.MediaId) ??
                         throw new ArgumentException(
                             $"No media found for id {mediaPrintModeIdentifier.MediaId} in group {mediaPrintModeIdentifier.MediaGroupId}"
                                 .ExceptionFormat());

            try
            {
                return _printerMediaManager.CreateMediaPrintModeVersionPath(source, mediaPrintModeIdentifier.PrintModeId,
                    mediaPrintModeIdentifier.PrintModeVersionId);
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the helper is rethrown as an
                // ArgumentException, so callers see a bad identifier. The original exception is
                // not attached.
                throw new ArgumentException("Couldn't create media printmode version path.");
            }
        }

        /// <inheritdoc />
        public LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoJobObject jobObject)
        {
            if (jobObject == null)
            {
                throw new ArgumentNullException(nameof(jobObject));
            }

            // The media and print mode used by a job object are stored on its job area, reached
            // through the job panel, so both links must exist.
            if (jobObject.JobPanel?.JobArea == null)
            {
                throw new ArgumentException("Job object has no parent", nameof(jobObject));
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var jobArea = jobObject.JobPanel.JobArea;
            // Copies the media and print mode identifiers used by the area into one combined
            // identifier and resolves it with the overload above.
            var id = new LantavoMediaPrintModeIdentifier
            {
                MediaGroupId = jobArea.UsedMediaIdentifier.MediaGroupId,
                MediaId = jobArea.UsedMediaIdentifier.MediaId,
                ColorantType = jobArea.UsedMediaIdentifier.ColorantType,
                PrintModeId = jobArea.UsedPrintModeIdentifier.PrintModeId,
                PrintModeVersionId = jobArea.UsedPrintModeIdentifier.PrintModeVersionId
            };
            return GetMediaPrintModeVersionPath(id);
        }

        /// <inheritdoc />
        public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByTargetId(long targetId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // The printer lookup and the group query run under one lock, so concurrent callers of
            // this method are handled one at a time. The group query takes its own lock inside.
            lock (_getMediaInfoSubsetsByTargetIdLock)
            {
                // Only installed printers have a template that carries the media group id. Any
                // other target, or an unknown id, is rejected.
                var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
                if (printer == null)
                {
                    throw new InvalidOperationException(
                        string.Format(LantavoCommonResource.NoHostprinter, GetType().FullName).ExceptionFormat());
                }

                return GetMediaInfoSubsetsByMediaGroupId(printer.Template.MediaGroupId);
            }
        }

        public IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // A new list is returned on every path, so callers can sort or filter it without
            // touching the cached list. The subset objects themselves are shared with the cache.
            var mediaInfoSubsets = new List<LantavoMediaInfoSubset>();

            lock (_getMediaInfoSubsetsByMediaGroupIdLock)
            {
                // Returns the cached list, or rebuilds it from disk on a miss. A null result after
                // that means no available printer uses this group, or the rebuild found no valid
                // media.
                var mediaInfoSubsetsInCache = GetMediaInfoSubsetsByGroupIdCache(mediaGroupId);

                if (mediaInfoSubsetsInCache != null)
                {
                    // The read lock keeps writers that add or remove subsets out while the list is
                    // annotated and copied. The surrounding monitor keeps two callers of this
                    // method from annotating at the same time.
                    _mediaInfoSubsetsLock.EnterReadLock();

                    try
                    {
                        if (_loadedMediaIds != null)
                        {
                            foreach (var mediaInfoSubset in mediaInfoSubsetsInCache)
                            {
                                // IsLoaded is computed again on every query, so it follows the
                                // latest feeder state without rebuilding the cache. The comparison
                                // is between the subset id in string form and each loaded feeder's
                                // media id.
                                mediaInfoSubset.IsLoaded = _loadedMediaIds.Contains(mediaInfoSubset.Identifier.GetMediaIdAsString());
                            }
                        }

                        mediaInfoSubsets.AddRange(mediaInfoSubsetsInCache);
                        // Sorts by Order where both values are positive, then by media id, group
                        // id, media type and subtype; see
                        // CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType.
                        mediaInfoSubsets.Sort(CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType);

                        return mediaInfoSubsets;
                    }
                    finally
                    {
                        _mediaInfoSubsetsLock.ExitReadLock();
                    }
                }
                else
                {
                    // Reached when GetMediaInfoSubsetsByGroupIdCache returns null. The caller then
                    // gets an empty list rather than null.
                    LantavoTracer.TraceError("No media subset in cache after explicit load. This shouldn't happen!");
                }
            }

            return mediaInfoSubsets;
        }

        /// <inheritdoc />
        public void SetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException(nameof(tags));
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaGroupId, mediaId) ??
                            throw new ArgumentException(
                                string.Format($"No media found for id {mediaId} in group {mediaGroupId}").ExceptionFormat());
            // An empty sequence therefore removes every user tag from the media.
            mediaInfo.UserTags.ClearAndAdd(tags); // always overwrite all tags
            // The same sequence as the other user edits in this class: store the media, replace
            // its entry in the group's subset list, then notify through CompleteMediaChanged.
            WaitNot(Task.Run(() => _mediaStorage.Store(mediaInfo)), "SetUserMediaTags->_mediaStorage.Store");
            // UpdateInMediaSubsetCache builds the subset again from the edited media, so the new
            // tags show up in later subset queries.
            UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
            CompleteMediaChanged(mediaGroupId);
        }

        /// <inheritdoc />
        public void SetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag)
        {
            if (mediaIdentifier == null)
            {
                throw new ArgumentNullException(nameof(mediaIdentifier));
            }

            if (printModeForTag == null)
            {
                throw new ArgumentNullException(nameof(printModeForTag));
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaIdentifier.MediaGroupId, mediaIdentifier.MediaId) ??
                            throw new ArgumentException(
                                $"No media found for id {mediaIdentifier.MediaId} in group {mediaIdentifier.MediaGroupId}"
                                    .ExceptionFormat());
            // Every print mode of every version and colorant compatibility. This query is
            // deferred: the reset loop and the assignment loop each enumerate it, both over the
            // same print mode objects.
            var allPrintModes = mediaInfo.MediaInfoVersions
                .SelectMany(current => current.MediaColorantCompatibilities)
                .SelectMany(current => current.PrintModes);

            // first reset all. So when selecting the same tag twice the old is overwritten
            foreach (var printMode in allPrintModes)
            {
                printMode.UserTags = new ObservableCollection<int>();
            }

            // printModeForTag maps a tag id to a print mode id, so one print mode can receive
            // several tags. For example, {5: 2, 7: 2, 9: 3} gives print mode 2 the tags 5 and 7,
            // gives print mode 3 the tag 9, and leaves the others empty. If a print mode id
            // repeats across versions or compatibilities, each occurrence gets the tags.
            foreach (var printMode in allPrintModes.Where(current => printModeForTag.Values.Contains(current.Id)))
            {
                foreach (var id in printModeForTag.Where(currentPair => currentPair.Value == printMode.Id)
                    .Select(currentPair => currentPair.Key))
                {
                    printMode.UserTags.Add(id);
                }
            }

            WaitNot(Task.Run(() => _mediaStorage.Store(mediaInfo)), "SetUserPrintModeTags->_mediaStorage.Store");
            UpdateInMediaSubsetCache(mediaInfo, mediaIdentifier.MediaGroupId);
            CompleteMediaChanged(mediaIdentifier.MediaGroupId);
        }

        /// <inheritdoc />
        public IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets = null;

            // Unknown targets, printers that are not installed and printers without a template
            // only log a warning. In those cases the method returns an empty list instead of
            // throwing.
            if (_targetManager.GetTarget(targetId) is LantavoInstalledPrinter printer)
            {
                var template = printer.Template;
                if (template != null)
                {
                    // Slot media types are converted with the invariant culture so they can be
                    // compared with the string MediaTypeParameter of the templates.
                    var availableMediaTypeSlots = printer.AvailableMediaTypeSlots?.Select(x => x.MediaType.ToString(CultureInfo.InvariantCulture)).ToList();
                    // With slot information, only templates whose type parameter matches one of
                    // the printer's slots are returned, and a null template list counts as empty.
                    // Without slot information, the unfiltered list is used. That list may be
                    // null, and the final return turns it into an empty list.
                    if (availableMediaTypeSlots != null)
                    {
                        // filter by available media slots
                        mediaInfoSubsets = (GetMediaTemplateSubsetsByMediaGroupId(template.MediaGroupId) ?? new List<LantavoMediaInfoSubset>())
                            .Where(x => availableMediaTypeSlots.Contains(x.MediaType.MediaTypeParameter));
                    }
                    else
                    {
                        mediaInfoSubsets = GetMediaTemplateSubsetsByMediaGroupId(template.MediaGroupId);
                        LantavoTracer.TraceWarning($"Could not filter media templates, because no media slots detected for targetId={targetId}. " +
                                                $"Showing all templates instead.");
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning($"No template-object found for printer with targetId={targetId}.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning($"Printer with targetId={targetId} not found.");
            }

            return mediaInfoSubsets ?? new List<LantavoMediaInfoSubset>();
        }

        /// <inheritdoc />
        public long GetUniqueMediaIdForTarget(long targetId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // The result is zero when the target is not an installed printer with a template. Real
            // ids come from GetNewMediaId and start above 100000.
            long mediaId = 0;

            if (_targetManager.GetTarget(targetId) is LantavoInstalledPrinter printer)
            {
                var template = printer.Template;
                if (template != null)
                {
                    // Reserves the id: GetNewMediaId advances _lastMediaId, so successive calls
                    // return increasing ids even if no media is stored in between.
                    mediaId = GetNewMediaId(template.MediaGroupId);
                }
            }

            return mediaId;
        }

        /// <inheritdoc />
        public LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            return GetMediaInfo(identifier.MediaGroupId, identifier.MediaId);
        }


        /// <inheritdoc />
        public void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaGroupId, mediaId) ??
                            throw new ArgumentException(
                                string.Format($"No media found for id {mediaId} in group {mediaGroupId}").ExceptionFormat());
            var hasChanged = false;

            // The display name changes only for user-created media, and only for a non-blank name
            // that differs from the current one. The favorite flag and order are applied to any
            // media.
            if (mediaInfo.Creator == LantavoMediaCreator.User && !string.IsNullOrWhiteSpace(newName) && mediaInfo.DisplayName != newName)
            {
                mediaInfo.DisplayName = newName;
                hasChanged = true;
            }

            if (mediaInfo.IsFavorite != isFavorite)
            {
                mediaInfo.IsFavorite = isFavorite;
                hasChanged = true;
            }

            if (mediaInfo.Order != order)
            {
                mediaInfo.Order = order;
                hasChanged = true;
            }

            // Nothing is stored or announced when all three values already match.
            if (hasChanged)
            {
                WaitNot(Task.Run(() => _mediaStorage.Store(mediaInfo)), "ChangeMedia->_mediaStorage.Store");
                UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
                // If this edit removed the last favorite, the first media of the sorted group is
                // made a favorite again through a nested ChangeMedia call.
                AssureMediaGroupHasAtLeastOneFavorite(mediaGroupId);
                CompleteMediaChanged(mediaGroupId);
            }
        }

        /// <inheritdoc />
        public void RenameMedia(long mediaId, long mediaGroupId, string newName)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaGroupId, mediaId) ??
                            throw new ArgumentException(
                                $"No media found for id {mediaId} in group {mediaGroupId}".ExceptionFormat());
            // Unlike ChangeMedia, renaming has no creator or blank-name check, and the media is
            // stored even when the name is unchanged.
            mediaInfo.DisplayName = newName;
            WaitNot(Task.Run(() => _mediaStorage.Store(mediaInfo)), "RenameMedia->_mediaStorage.Store");
            UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
            CompleteMediaChanged(mediaGroupId);
        }

        /// <inheritdoc />
        public void DeleteMedia(long mediaId, long mediaGroupId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaGroupId, mediaId) ??
                            throw new ArgumentException(
                                $"No media found for id {mediaId} in group {mediaGroupId}".ExceptionFormat());
            // Only user-created media can be deleted. Any other creator is refused before storage
            // is touched.
            if (mediaInfo.Creator != LantavoMediaCreator.User)
            {
                throw new ArgumentException($"No user medium {mediaInfo.DisplayName}, {mediaInfo.Creator}".ExceptionFormat());
            }

            // The media is removed from storage first and from the group's subset list afterwards.
            _mediaStorage.Delete(mediaInfo, mediaGroupId);
            RemoveFromMediaSubsetCache(mediaInfo, mediaGroupId);
            // Deleting the only favorite promotes another media, as in ChangeMedia.
            AssureMediaGroupHasAtLeastOneFavorite(mediaGroupId);
            CompleteMediaChanged(mediaGroupId);
        }

        /// <inheritdoc />
        public long CloneMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            var mediaInfo = GetMediaInfo(mediaGroupId, mediaId) ??
                            throw new ArgumentException(
                                $"No media found for id {mediaId} in group {mediaGroupId}".ExceptionFormat());
            // The deep clone needs the printer-specific known types. StoreNewMedia changes the
            // copy, so the cached source media stays as it was.
            var knownTypes = _printerMediaManager.RetrieveKnownTypes();
            var newMediaInfo = mediaInfo.DeepClone(knownTypes);
            // The media type of the clone is not changed here. A non-empty newMediaTypeBidi only
            // produces a trace warning.
            if (!string.IsNullOrEmpty(newMediaTypeBidi))
            {
                LantavoTracer.TraceWarning("newMediaTypeBidi should be null or empty!");
            }

            // The clone is written next to the source media file, with a new id and a new
            // UserMedia file name.
            StoreNewMedia(mediaGroupId, newMediaName, isFavorite, order, newMediaInfo, Path.GetDirectoryName(mediaInfo.PhysicalPath));
            CompleteMediaChanged(mediaGroupId);
            // A new favorite may need a zoom entry in the host printer settings.
            RefreshHostPrinterMediaZooms();
            return newMediaInfo.MediaId;
        }

        /// <inheritdoc />
        public long CloneMediaByTemplate(long printerId, string mediaTypeParameter, string mediaSubtypeParameter, string newMediaName, bool isFavorite)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // CreateMediaByTemplate returns a deep copy of the cached template, so setting the id,
            // name and path below leaves the cached template untouched.
            var mediaInfo = CreateMediaByTemplate(printerId, mediaTypeParameter, mediaSubtypeParameter) ??
                            throw new ArgumentException($"No media found for printer-id {printerId}, media-type {mediaTypeParameter} and media-sub-type {mediaSubtypeParameter}".ExceptionFormat());
            var printer = _targetManager.GetTarget(printerId) as LantavoInstalledPrinter;
            if (printer == null)
            {
                throw new ArgumentException($"No printer found for printer-id {printerId}".ExceptionFormat());
            }

            var template = printer.Template ?? throw new ArgumentException(("No template found for installed printer " + printer.DisplayName).ExceptionFormat());
            // Places the new media after all existing ones: with four media in the group, the new
            // one gets order 5.
            var order = GetMediaInfoSubsetsByTargetId(printer.Id).Count() + 1;
            // Unlike CloneMedia, the file goes into the media directory of the printer template,
            // not next to the template file.
            StoreNewMedia(template.MediaGroupId, newMediaName, isFavorite, order, mediaInfo, template.MediaPath);
            CompleteMediaChanged(template.MediaGroupId);
            RefreshHostPrinterMediaZooms();
            return mediaInfo.MediaId;
        }

        /// <inheritdoc />
        public void MergeMedia(string newMediaFilePath, long mediaGroupId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (newMediaFilePath == null)
            {
                throw new ArgumentNullException(nameof(newMediaFilePath));
            }

            // The file is read as a complete media. Its MediaId selects the existing media in the
            // group that it updates.
            var newMediaInfo = _mediaStorage.ReadMediaFromFile(newMediaFilePath, _printerMediaManager);

            if (newMediaInfo != null)
            {
                var mediaId = newMediaInfo.MediaId;
                // The new file must describe a media that already exists in this group. Otherwise
                // nothing is merged and an ArgumentException is thrown.
                var oldMediaInfo = GetMediaInfo(mediaGroupId, mediaId);
                if (oldMediaInfo == null)
                {
                    LantavoTracer.TraceInfo($"No source media found for {newMediaInfo.DisplayName} (Media id {mediaId}, Group id {mediaGroupId}).");
                    throw new ArgumentException($"No media found for id {mediaId} in group {mediaGroupId}".ExceptionFormat());
                }

                Version newMediaVersion = null;

                // If the new file's version cannot be parsed, the merge is cancelled and the error
                // is only traced.
                try
                {
                    newMediaVersion = new Version(newMediaInfo.Header.XmlFile.Version);
                }
                catch (Exception ex)
                {
                    if (newMediaInfo?.Header?.XmlFile?.Version != null)
                    {
                        LantavoTracer.TraceError($"Could not convert {newMediaInfo.Header.XmlFile.Version} to a valid version." +
                                             $" New media {newMediaFilePath} will not be merged.");
                    }
                    else
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }

                if (newMediaVersion != null)
                {
                    Version oldMediaVersion;
                    try
                    {
                        oldMediaVersion = new Version(oldMediaInfo.Header.XmlFile.Version);
                    }
                    catch (Exception ex)
                    {
                        oldMediaVersion = new Version("1.0.0.0");
                        if (oldMediaInfo?.Header?.XmlFile?.Version != null)
                        {
                            LantavoTracer.TraceError($"Could not convert {oldMediaInfo.Header.XmlFile.Version} to a valid version. " +
                                                 $"Will assume version {oldMediaVersion} for old media {oldMediaInfo.PhysicalPath}.");
                        }
                        else
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }

                    if (newMediaVersion.CompareTo(oldMediaVersion) > 0)
                    {
                        // The new definition becomes the stored one. MergeMediaInfo carries over
                        // the old file path, the favorite flag and any media versions the new file
                        // lacks.
                        MergeMediaInfo(newMediaInfo, oldMediaInfo);
                        // Stored directly on this thread, without the Task.Run and WaitNot pattern
                        // used by the other edits.
                        _mediaStorage.Store(newMediaInfo);
                        UpdateInMediaSubsetCache(newMediaInfo, mediaGroupId);
                        CompleteMediaChanged(mediaGroupId);
                        LantavoTracer.TraceInfo($"Merged media definitions for {newMediaInfo.DisplayName} (Media id {mediaId}, Group id {mediaGroupId}), " +
                                            $"version {oldMediaVersion} to {newMediaVersion}.");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo($"No merge necessary for {newMediaInfo.DisplayName} (Media id {mediaId}, Group id {mediaGroupId}), both at version {oldMediaVersion}.");
                    }
                }
            }
            else
            {
                // A file the storage cannot read is traced and skipped without an exception.
                LantavoTracer.TraceError($"Media definition {newMediaFilePath} not readable");
            }
        }

        /// <inheritdoc />
        public IEnumerable<string> UpgradeExistingMediaToLatestVersion(string mediaTemplatePath, long mediaGroupId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (mediaTemplatePath == null)
            {
                throw new ArgumentNullException(nameof(mediaTemplatePath));
            }

            var answer = new List<string>();
            var mediaChanged = false;
            // This query is deferred: Any and the later foreach each run
            // GetMediaInfoSubsetsByMediaGroupId again.
            var mediaIds = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId).Select(x => x.Identifier.MediaId);
            if (mediaIds.Any())
            {
                // Read in requested templates.
                var templateMediaInfos = new List<LantavoMediaInfo>();
                // Every file with the xml extension under the template path is read as a template
                // media.
                var templateFiles = mediaTemplatePath.EnumerateFiles(".xml").ToArray();
                foreach (var templateFile in templateFiles)
                {
                    templateMediaInfos.Add(_mediaStorage.ReadMediaFromFile(templateFile, _printerMediaManager));
                }

                if (templateMediaInfos.Count != 0)
                {
                    foreach (var currentMediaId in mediaIds)
                    {
                        var mediaFoundToUpdate = false;
                        var mediaToUpdate = GetMediaInfo(mediaGroupId, currentMediaId);

                        if (mediaToUpdate != null)
                        {
                            foreach (var colorantVersion in mediaToUpdate.MediaInfoVersions)
                            {
                                foreach (var currentMediaColorantCompatibility in colorantVersion.MediaColorantCompatibilities)
                                {
                                    foreach (var currentPrintMode in currentMediaColorantCompatibility.PrintModes)
                                    {
                                        // Only print mode versions with no planes are upgraded.
                                        // All other versions keep their parameters.
                                        foreach (var currentPrintModeVersion in currentPrintMode.PrintModeVersions)
                                        {
                                            // For print modes without planes, wich were created with the visualizer 1.0.
                                            if (currentPrintModeVersion.BasicParameter.Planes.Count == 0)
                                            {
                                                // The template is chosen by the media type parameter
                                                // of the first version of each media. The print mode
                                                // version inside it is then looked up by colorant
                                                // type and print mode id.
                                                var templateMedia = templateMediaInfos.FirstOrDefault(x =>
                                                    x.MediaInfoVersions.First().MediaType.MediaTypeParameter ==
                                                    mediaToUpdate.MediaInfoVersions.First().MediaType.MediaTypeParameter);

                                                if (templateMedia != null)
                                                {
                                                    var identifier = new LantavoMediaPrintModeIdentifier
                                                    {
                                                        MediaId = currentMediaId,
                                                        MediaVersionId = colorantVersion.Id,
                                                        ColorantType = currentMediaColorantCompatibility.ColorantTypes,
                                                        PrintModeId = currentPrintMode.Id,
                                                        PrintModeVersionId = currentPrintModeVersion.Id
                                                    };
                                                    var templatePrintModeVersion =
                                                        templateMedia.CorrespondingPrintModeVersion(identifier.ColorantType, identifier.PrintModeId);
                                                    if (templatePrintModeVersion != null)
                                                    {
                                                        // Each parameter block is deep cloned, so later
                                                        // edits to the media do not change the template
                                                        // objects held in templateMediaInfos.
                                                        currentPrintModeVersion.BasicParameter =
                                                            templatePrintModeVersion.BasicParameter.DeepClone();
                                                        currentPrintModeVersion.ColorManagementParameter =
                                                            templatePrintModeVersion.ColorManagementParameter.DeepClone();
                                                        currentPrintModeVersion.CmykProcessing = templatePrintModeVersion.CmykProcessing.DeepClone();
                                                        currentPrintModeVersion.ColorSeparation = templatePrintModeVersion.ColorSeparation.DeepClone();
                                                        currentPrintModeVersion.Dithering = templatePrintModeVersion.Dithering.DeepClone();
                                                        currentPrintModeVersion.Overlap = templatePrintModeVersion.Overlap.DeepClone();
                                                        // Copying ColorManagementParameter from the template
                                                        // replaced the media's own ICC file name. The name
                                                        // is read back from the media XML on disk, which
                                                        // still holds the old values because the media is
                                                        // stored only after the loops.
                                                        var iccFile = ReadIccFileFromOriginalMediaFile(mediaToUpdate.PhysicalPath, identifier);
                                                        if (!string.IsNullOrEmpty(iccFile))
                                                        {
                                                            currentPrintModeVersion.IsCalibrated = true;
                                                            currentPrintModeVersion.ColorManagementParameter.IccFile = iccFile;
                                                        }
                                                        currentPrintModeVersion.CreationDate = DateTime.UtcNow;
                                                        // One upgraded print mode version is enough for the
                                                        // whole media to be stored once after the loops.
                                                        mediaFoundToUpdate = true;
                                                    }
                                                    else
                                                    {
                                                        LantavoTracer.TraceWarning(
                                                            $"Could not find the print mode at for colorant={identifier.ColorantType} and print mode={identifier.PrintModeId} of template {templateMedia?.Header?.XmlFile}");
                                                    }
                                                }
                                                else
                                                {
                                                    LantavoTracer.TraceWarning(
                                                        $"Could not find the corresponding template for media {mediaToUpdate?.Header?.XmlFile}.");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (mediaFoundToUpdate)
                            {
                                // Each stored media adds one line with its file path and header
                                // version to the returned report.
                                answer.Add("Media: " + mediaToUpdate.PhysicalPath + ", Version: " + mediaToUpdate.Header.XmlFile.Version);
                                mediaToUpdate.Header.CreationDate = DateTime.UtcNow;
                                WaitNot(Task.Run(() => _mediaStorage.Store(mediaToUpdate)),
                                    "MergeUserMedia->_mediaStorage.Store");
                                UpdateInMediaSubsetCache(mediaToUpdate, mediaGroupId);
                                mediaChanged = true;
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"Could not find media for group id {mediaGroupId} and media id {currentMediaId}.");
                        }
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Could not fin any media templates at " + mediaTemplatePath + ".");
                }

                // The notification is sent once for the whole group after all media are processed,
                // not once per media.
                if (mediaChanged)
                {
                    CompleteMediaChanged(mediaGroupId);
                }
            }

            return answer;
        }

        public bool RequestIccDownload(Guid clientId, Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (mediaIdentifier == null)
            {
                throw new ArgumentNullException(nameof(mediaIdentifier));
            }

            if (printModeIdentifier == null)
            {
                throw new ArgumentNullException(nameof(printModeIdentifier));
            }

            // Reuses the print mode version lookup, so an unknown media or print mode throws an
            // ArgumentException from there.
            var printModeVersionPath = GetMediaPrintModeVersionPath(new LantavoMediaPrintModeIdentifier
            {
                MediaGroupId = mediaIdentifier.MediaGroupId,
                MediaId = mediaIdentifier.MediaId,
                ColorantType = mediaIdentifier.ColorantType,
                PrintModeId = printModeIdentifier.PrintModeId,
                PrintModeVersionId = printModeIdentifier.PrintModeVersionId
            });
            var iccFile = printModeVersionPath?.PrintModeVersion?.ColorManagementParameter?.IccFile;
            var iccFilePath = string.Empty;
            // The ICC file name is resolved against the resource path of the printer given by
            // targetId.
            if (!string.IsNullOrWhiteSpace(iccFile))
            {
                var printer = _targetManager.GetPrinterById(targetId);
                if (printer != null)
                {
                    iccFilePath = Path.Combine(printer.Template.ResourcePath, iccFile);
                }
            }

            // Initiate the download only if the file exists
            var fileExists = File.Exists(iccFilePath);
            // When there is no ICC name or no printer, the path stays empty and File.Exists
            // returns false for it. The method then returns false without starting a transfer.
            if (fileExists)
            {
                var fileInteractionInfo = new LantavoFileInfo(iccFilePath);
                // Starts a CalibrationIcc transfer to the client. The return value only reports
                // that the file existed, not that the transfer finished.
                _fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.CalibrationIcc, fileInteractionInfo, null, null);
            }

            return fileExists;
        }

        public bool AddIccFile(string filePath, Guid id)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // An id that is already pending is refused. TryAdd below repeats the check atomically
            // for concurrent callers.
            if (_iccFileForAdd.ContainsKey(id))
            {
                LantavoTracer.TraceWarning("Trying to add ICC file upload with same ID twice");
                return false;
            }

            // The entry first holds the source path, which reserves the id. After the copy,
            // TryUpdate swaps in the temp path only if the value is still that source path.
            var result = _iccFileForAdd.TryAdd(id, filePath);
            if (result)
            {
                // The copy is named after the upload id with the extension icm, in the temporary
                // folder that LantavoNewTools provides.
                var newFilePath = LantavoNewTools.GetTempFileName($"{id}.icm");
                try
                {
                    File.Copy(filePath, newFilePath, true);
                    result = _iccFileForAdd.TryUpdate(id, newFilePath, filePath);
                }
                catch (Exception)
                {
                    // A failed copy releases the reservation, so the same id can be tried again.
                    result = false;
                    _iccFileForAdd.TryRemove(id, out var _);
                }
            }

            return result;
        }

        public void AssignIccFile(Guid id, IEnumerable<LantavoMediaPrintModeIdentifier> printModes)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (printModes == null)
            {
                throw new ArgumentNullException(nameof(printModes));
            }

            // TryRemove lets each upload id be assigned only once. A second call with the same id
            // throws an InvalidOperationException.
            if (_iccFileForAdd.TryRemove(id, out var tempFilePath))
            {
                // Identifiers are grouped first by media group and then by media. Each printer
                // directory therefore receives one copy of the file, and each media is stored
                // once.
                var mediaGroups = printModes.GroupBy(x => x.MediaGroupId);
                foreach (var mediaGroup in mediaGroups)
                {
                    var mediaIds = mediaGroup.GroupBy(x => x.MediaId);
                    // The first available printer whose template uses this group supplies the
                    // resource directory. A group with no such printer stops the call with an
                    // ArgumentException.
                    var printer = _targetManager.AvailablePrinterInfos.FirstOrDefault(x => x.Template.MediaGroupId == mediaGroup.Key) ??
                        throw new ArgumentException($"No printer with media group id {mediaGroup.Key} found".ExceptionFormat());
                    // The target file name is the upload Guid plus the extension icm. Only this
                    // file name, not the full path, is written into the print mode versions.
                    var destinationPath = Path.ChangeExtension(Path.Combine(printer.Template.ResourcePath, id.ToString()), "icm");
                    try
                    {
                        // Without overwrite, File.Copy throws IOException if a file named after
                        // this id already exists. That error surfaces as
                        // LantavoOperationFailedException before any media is touched. The file
                        // name is the upload Guid with extension icm.
                        File.Copy(tempFilePath, destinationPath);  // do not overwrite, Assert on startup
                    }
                    catch (Exception e)
                    {
                        throw new LantavoOperationFailedException(e);
                    }

                    // For each media, a missing media, print mode or print mode version throws an
                    // ArgumentException before that media is stored.
                    foreach (var mediaId in mediaIds)
                    {
                        var oldMediaInfo = GetMediaInfo(mediaGroup.Key, mediaId.Key);
                        if (oldMediaInfo == null)
                        {
                            LantavoTracer.TraceInfo($"No source media found (Media id {mediaGroup.Key}, Group id {mediaId.Key}).");
                            throw new ArgumentException($"No media found for id {mediaId.Key} in group {mediaGroup.Key}".ExceptionFormat());
                        }

                        foreach (var printMode in mediaId)
                        {
                            var currentPrintMode = oldMediaInfo.PrintModeByIdentifier(printMode);
                            if (currentPrintMode == null)
                            {
                                LantavoTracer.TraceInfo($"No source print mode found ({printMode}).");
                                throw new ArgumentException($"No print mode found for id {printMode}".ExceptionFormat());
                            }

                            var currentPrintModeVersion = oldMediaInfo.PrintModeVersionByIdentifier(printMode);
                            if (currentPrintModeVersion == null)
                            {
                                LantavoTracer.TraceInfo($"No source print mode version found ({printMode}).");
                                throw new ArgumentException($"No print mode version found for id {printMode}".ExceptionFormat());
                            }
                            var clonePrintModeVersion = currentPrintModeVersion.DeepClone();
                            // The clone's id is one above the highest existing id, so versions 1,
                            // 2 and 4 give 5 and ids stay unique even with gaps.
                            clonePrintModeVersion.Id = currentPrintMode.PrintModeVersions.OrderBy(x => x.Id).Last().Id + 1;
                            // The new calibrated version becomes active, and the version it was
                            // cloned from is deactivated. Other versions keep their IsActive
                            // state.
                            clonePrintModeVersion.IsActive = true;
                            clonePrintModeVersion.IsCalibrated = true;
                            currentPrintModeVersion.IsActive = false;
                            clonePrintModeVersion.ColorManagementParameter.IccFile = Path.GetFileName(destinationPath);
                            clonePrintModeVersion.CreationDate = DateTime.Now;
                            currentPrintMode.PrintModeVersions.Add(clonePrintModeVersion);
                        }
                        WaitNot(Task.Run(() => _mediaStorage.Store(oldMediaInfo)), "MergeMedia->_mediaStorage.Store");
                        UpdateInMediaSubsetCache(oldMediaInfo, mediaGroup.Key);
                        // No completion event here, as the new visualizer first gets a response until
                        // restart and switches to the new version then.
                    }
                    // The change notification is sent once per media group, after all of its media
                    // are stored.
                    CompleteMediaChanged(mediaGroup.Key);
                }
            }
            else
            {
                throw new InvalidOperationException($"ICC file with id {id} not known".ExceptionFormat());
            }
        }

        public int SavePrintModeVersion(LantavoMediaPrintModeIdentifier id, LantavoPrintModeVersion printMode)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (printMode == null)
            {
                throw new ArgumentNullException(nameof(printMode));
            }

            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            var oldMediaInfo = GetMediaInfo(id.MediaGroupId, id.MediaId);
            if (oldMediaInfo == null)
            {
                LantavoTracer.TraceInfo($"No source media found (Media id {id.MediaGroupId}, Group id {id.MediaId}).");
                throw new ArgumentException($"No media found for id {id.MediaId} in group {id.MediaGroupId}".ExceptionFormat());
            }
            var currentPrintMode = oldMediaInfo.PrintModeByIdentifier(id);
            if (currentPrintMode == null)
            {
                LantavoTracer.TraceInfo($"No source print mode found ({id}).");
                throw new ArgumentException($"No print mode found for id {id}".ExceptionFormat());
            }

            // An existing version with the same settings is reused instead of adding a duplicate.
            // HasSameSetting is called with true as its second argument.
            var newActivePrintModeVersion = currentPrintMode.PrintModeVersions.FirstOrDefault(x => x.HasSameSetting(printMode, true));
            if (newActivePrintModeVersion == null)
            {
                newActivePrintModeVersion = printMode;
                // A new version gets the id after the current maximum, so ids 1 and 2 give 3. The
                // passed object itself is added, so the caller's instance becomes part of the
                // cached media.
                newActivePrintModeVersion.Id = currentPrintMode.PrintModeVersions.OrderBy(x => x.Id).Last().Id + 1;
                currentPrintMode.PrintModeVersions.Add(printMode);
            }
            // Exactly one version ends up active: all are cleared, then the reused or new one is
            // set. For example, with versions 1 (active) and 2 and settings equal to version 2,
            // version 2 becomes active and 2 is returned.
            foreach (var version in currentPrintMode.PrintModeVersions)
            {
                version.IsActive = false;
            }
            newActivePrintModeVersion.IsActive = true;
            WaitNot(Task.Run(() => _mediaStorage.Store(oldMediaInfo)), "MergeMedia->_mediaStorage.Store");
            UpdateInMediaSubsetCache(oldMediaInfo, id.MediaGroupId);
            CompleteMediaChanged(id.MediaGroupId);
            return newActivePrintModeVersion.Id;
        }

        /// <summary>
        /// Every media gets the same metadata file; mediaId is only checked for null. A
        /// SerializationException yields null, while other exceptions are not caught here.
        /// </summary>
        public LantavoPrintModeMetaInformation GetDitherParameterMetaInfo(LantavoMediaIdentifier mediaId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            if (mediaId == null)
            {
                throw new ArgumentNullException(nameof(mediaId));
            }

            try
            {
                return
                    LantavoXmlManager.XmlToEntity<LantavoPrintModeMetaInformation>(
                        Path.Combine(_settingManager.ServerSetting.StaticPrinterDirectory, DitherModeMetaFileName),
                        new XmlSerializer(typeof(LantavoPrintModeMetaInformation)));
            }
            catch (SerializationException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e);
                return null;
            }
        }

        /// <summary>
        /// Event handler for the target change event; updates the loaded media ids
        /// of the changed printer and announces the media change.
        /// </summary>
        /// <param name="sender">Not used here</param>
        /// <param name="e">Contains the type of the target event.</param>
        private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
        {
            try
            {
                // Bitwise test: any overlap between the change flags and the mask counts.
                if ((e.ChangeType & TARGET_CHANGES_TO_UPDATE_MEDIA_IS_LOADED) != 0)
                {
                    // The printer named by the event supplies the installed feeders whose distinct
                    // loaded media ids replace _loadedMediaIds.
                    var hostPrinter = _targetManager.GetPrinterById(e.TargetId);
                    if (hostPrinter != null)
                    {
                        var loadedFeeders = hostPrinter.PrinterStateInfo.Feeders.Where(y => y.Installed.Installed);
                        _loadedMediaIds = loadedFeeders.Select(x => x.LoadedMedia.MediaIdBidi.MediaId).Distinct();
                        // Announces a change for that printer's media group although no media file
                        // changed. IsLoaded is computed again on the next subset query.
                        CompleteMediaChanged(hostPrinter.Template.MediaGroupId);
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are traced and not rethrown, so they do not reach the code that raised
                // TargetChanged.
                LantavoTracer.TraceException(exception);
            }
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> MediaInfosChanged;

        private void OnMediaInfosChanged(EventArgs e)
        {
            MediaInfosChanged.Raise(this, e);
        }

        private void OnMediaInfosChanged()
        {
            OnMediaInfosChanged(new EventArgs());
        }

        private void OnMediaInfoSubsetsForTargetChanged()
        {
            MediaInfoSubsetsForTargetChanged.Raise(this, new EventArgs());
        }

        /// <summary>
        /// Reads one IccFile attribute directly from the media XML, using an XPath built from the
        /// media version, colorant type, print mode and print mode version ids. It returns null
        /// when the file cannot be read or the node is missing, after tracing any exception.
        /// </summary>
        private static string ReadIccFileFromOriginalMediaFile(string physicalPath,
            LantavoMediaPrintModeIdentifier printModeIdentifier)
        {
            string result = null;
            try
            {
                var doc = new XmlDocument();
                using (var reader = XmlReader.Create(physicalPath))
                {
                    doc.Load(reader);
                }
                var ns = new XmlNamespaceManager(doc.NameTable);
                // Elements are matched through the ns prefix registered here. In XPath, unprefixed
                // names only match elements that have no namespace.
                ns.AddNamespace("ns", "http://tempuri.org/LantavoXml.xsd");
                // ReSharper disable once StringLiteralTypo
                var xpath =
                    $"//ns:MediaInfo/ns:MediaInfoVersions[@Id='{printModeIdentifier.MediaVersionId}']/ns:MediaColorantCompatibilities" +
                    $"[@ColorantTypes='{printModeIdentifier.ColorantType}']/ns:PrintModes[@Id='{printModeIdentifier.PrintModeId}']" +
                    $"/ns:PrintModeVersions[@Id='{printModeIdentifier.PrintModeVersionId}']/@IccFile";
                result = doc.SelectSingleNode(xpath, ns)?.Value;
            }
            catch (Exception e)
            {
                LantavoTracer.TraceException(e, $"Could not find the ICC file attribute for media {physicalPath} and identifier {printModeIdentifier}.");
            }

            return result;
        }

        /// <summary>
        /// Gets the template subsets of a media group from the template cache.
        /// On a cache miss the cache is rebuilt from the template xml-files.
        /// </summary>
        private List<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByMediaGroupId(long mediaGroupId)
        {
            var mediaGroupIdAsString = mediaGroupId.ToString(CultureInfo.InvariantCulture);

            // The cache indexer returns null for a missing key, so a miss leaves subsetList null.
            var subsetList = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetsByGroupIdCache[mediaGroupIdAsString];

            // in case it's not in the cache, re-build the cache for this media group id
            if (subsetList == null)
            {
                LantavoTracer.TraceInfo($"Cache-Miss template subsets for media group ID {mediaGroupId}. Reading from file instead.");
                // The list can still be null after the rebuild: no printer uses the group, the
                // printer has no templates path, or no template passes HasAllRequiredTags.
                RebuildTemplateCacheForGroupId(mediaGroupId);
                subsetList = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetsByGroupIdCache[mediaGroupIdAsString];
            }

            return subsetList;
        }

        /// <summary>
        /// Builds a subset from the full media, virtualizes its print modes with the provider's
        /// tags and adds it to the group's list. If the list is missing, it is first created with a
        /// 5-minute sliding expiration.
        /// </summary>
        private void AddToMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
        {
            _mediaInfoSubsetsLock.EnterWriteLock();

            try
            {
                var mediaGroupIdAsString = mediaGroupId.ToString(CultureInfo.InvariantCulture);

                var mediaInfoSubsets = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetsByGroupIdCache[mediaGroupIdAsString];

                if (mediaInfoSubsets == null)
                {
                    mediaInfoSubsets = new List<LantavoMediaInfoSubset>();
                    var subsetCachePolicy = new CacheItemPolicy
                    {
                        SlidingExpiration = MEDIA_INFO_SUBSET_BY_GROUPID_CACHE_SLIDING_EXPIRATION,
                        RemovedCallback = MediaInfoSubsetCache_CacheItemRemovedCallback
                    };
                    _mediaInfoSubsetsByGroupIdCache.Set(mediaGroupIdAsString, mediaInfoSubsets, subsetCachePolicy);
                }

                // Only the virtualized version of the subset belongs to the cache
                var subsetUnVirtualized = LantavoMediaInfoSubset.CreateMediaInfoSubsets(mediaInfo, mediaInfo.PhysicalPath, mediaGroupId).First();
                // CreateMediaInfoSubsets may return several subsets, and only the first one is
                // used.
                var virtualizedMediaSubset = subsetUnVirtualized.CreateNewSubsetWithVirtualizedPrintModes(_tagProvider.PrintModeTags);

                // Hint: Always add newly added media, so in case of cloning the
                // cloned media will be in the subset cache.
                if (!mediaInfoSubsets.Any(x => x.Identifier.ValueEquals(virtualizedMediaSubset.Identifier, false)))
                {
                    mediaInfoSubsets.Add(virtualizedMediaSubset);
                }

                LantavoTracer.TraceInfo($"Added media {virtualizedMediaSubset.DisplayName} ({mediaGroupId}-{mediaInfo.MediaId}) to media group cache {mediaGroupId}.");
            }
            finally
            {
                _mediaInfoSubsetsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Unlike the media variant, this adds without a duplicate check and without taking
        /// _mediaInfoSubsetsLock. It is only called while a group's list is being built after a
        /// cache miss.
        /// </summary>
        private void AddToTemplateSubsetCache(LantavoMediaInfo mediaTemplate, long mediaGroupId)
        {
            var mediaGroupIdAsString = mediaGroupId.ToString(CultureInfo.InvariantCulture);

            var mediaInfoSubsets = (List<LantavoMediaInfoSubset>)_mediaTemplateSubsetsByGroupIdCache[mediaGroupIdAsString];

            if (mediaInfoSubsets == null)
            {
                mediaInfoSubsets = new List<LantavoMediaInfoSubset>();
                var subsetCachePolicy = new CacheItemPolicy
                {
                    SlidingExpiration = MEDIA_TEMPLATE_SUBSET_BY_GROUPID_CACHE_SLIDING_EXPIRATION,
                    RemovedCallback = MediaTemplateSubsetCache_CacheItemRemovedCallback
                };
                _mediaTemplateSubsetsByGroupIdCache.Set(mediaGroupIdAsString, mediaInfoSubsets, subsetCachePolicy);
            }

            // Only the virtualized version of the subset belongs to the cache
            var subsetUnVirtualized = LantavoMediaInfoSubset.CreateMediaInfoSubsets(mediaTemplate, mediaTemplate.PhysicalPath, mediaGroupId).First();
            var virtualizedMediaSubset = subsetUnVirtualized.CreateNewSubsetWithVirtualizedPrintModes(_tagProvider.PrintModeTags);
            mediaInfoSubsets.Add(virtualizedMediaSubset);

            LantavoTracer.TraceInfo($"Added media {virtualizedMediaSubset.DisplayName} to template group cache {mediaGroupId}.");
        }

        /// <summary>
        /// Finds the media's subset by media id and removes it under the write lock. If the group's
        /// list is not cached, there is nothing to remove, and the next query rebuilds the list
        /// from storage.
        /// </summary>
        private void RemoveFromMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
        {
            var mediaGroupIdAsString = mediaGroupId.ToString(CultureInfo.InvariantCulture);

            var mediaInfoSubsets = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetsByGroupIdCache[mediaGroupIdAsString];

            if (mediaInfoSubsets != null)
            {
                var subsetToRemove = mediaInfoSubsets.SingleOrDefault(x => x.Identifier.MediaId == mediaInfo.MediaId);

                if (subsetToRemove != null)
                {
                    _mediaInfoSubsetsLock.EnterWriteLock();

                    try
                    {
                        mediaInfoSubsets.Remove(subsetToRemove);
                    }
                    finally
                    {
                        _mediaInfoSubsetsLock.ExitWriteLock();
                    }

                    LantavoTracer.TraceInfo($"Removed media {subsetToRemove.DisplayName} from media group cache {mediaGroupId}.");
                }
            }
        }

        /// <summary>
        /// The subset is replaced rather than patched: the old subset for this media id is removed
        /// and a new one is built from the current media, so every field reflects the edit.
        /// </summary>
        private void UpdateInMediaSubsetCache(LantavoMediaInfo mediaInfo, long mediaGroupId)
        {
            _mediaInfoSubsetsLock.EnterWriteLock();

            try
            {
                // On a cache miss this rebuilds the group from storage, which may already include
                // the media, so the removal still runs before the add.
                var mediaInfoSubsets = GetMediaInfoSubsetsByGroupIdCache(mediaGroupId);
                if (mediaInfoSubsets != null)
                {
                    // At most one subset per media id is expected; SingleOrDefault throws if the
                    // list holds more than one.
                    var subsetToUpdate = mediaInfoSubsets.SingleOrDefault(x => x.Identifier.MediaId == mediaInfo.MediaId);

                    if (subsetToUpdate != null)
                    {
                        mediaInfoSubsets.Remove(subsetToUpdate);
                    }
                }
                else
                {
                    LantavoTracer.TraceError("TSNH: MediaInfoSubsetsByGroupIdCache is invalid.");
                }

                // This also runs when the group's list was missing, so a brand new media is added
                // to the list that AddToMediaSubsetCache creates.
                AddToMediaSubsetCache(mediaInfo, mediaGroupId);
            }
            finally
            {
                _mediaInfoSubsetsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Loads every media of the first available printer that uses this group. Each valid media
        /// is cached under group-mediaId with a 10-second sliding expiration and a watch on its
        /// file, and its subset is added to the group's list. Invalid media are traced and left out
        /// of both caches, and a group with no printer caches nothing.
        /// </summary>
        private void RebuildMediaCacheForGroupId(long mediaGroupId)
        {
            var printerInfo = _targetManager.AvailablePrinterInfos.FirstOrDefault(x => x.Template.MediaGroupId == mediaGroupId);

            if (printerInfo != null)
            {
                var medias = _mediaStorage.FetchAllMediaForPrinter(printerInfo.Template.MediaPath, printerInfo.Template.MediaGroupId);

                _mediaInfoSubsetsLock.EnterWriteLock();

                try
                {
                    foreach (var mediaInfo in medias)
                    {
                        if (HasAllRequiredTags(mediaInfo))
                        {
                            var policy = new CacheItemPolicy
                            {
                                SlidingExpiration = MEDIA_INFO_CACHE_SLIDING_EXPIRATION,
                                RemovedCallback = MediaInfoCache_CacheItemRemovedCallback
                            };

                            // The monitor evicts the entry when its XML file changes on disk, so
                            // the next GetMediaInfo reads the file again.
                            policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { mediaInfo.PhysicalPath }));

                            _mediaInfoCache.Set(CreateKey(mediaGroupId, mediaInfo.MediaId), mediaInfo, policy);

                            AddToMediaSubsetCache(mediaInfo, mediaGroupId);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"{mediaInfo.PhysicalPath} is not a valid media.");
                        }
                    }
                }
                finally
                {
                    _mediaInfoSubsetsLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Works like the media rebuild, but reads the printer's templates path and keys entries by
        /// the type and subtype of the active version. It uses no file monitor and does not take
        /// the subset lock.
        /// </summary>
        private void RebuildTemplateCacheForGroupId(long mediaGroupId)
        {
            var printerInfo = _targetManager.AvailablePrinterInfos.FirstOrDefault(x => x.Template.MediaGroupId == mediaGroupId);

            if (!string.IsNullOrEmpty(printerInfo?.Template?.MediaTemplatesPath))
            {
                var templates = _mediaStorage.FetchAllMediaForPrinter(printerInfo.Template.MediaTemplatesPath, printerInfo.Template.MediaGroupId);

                foreach (var mediaTemplate in templates)
                {
                    if (HasAllRequiredTags(mediaTemplate))
                    {
                        var policy = new CacheItemPolicy
                        {
                            SlidingExpiration = MEDIA_TEMPLATE_CACHE_SLIDING_EXPIRATION,
                            RemovedCallback = MediaTemplateCache_CacheItemRemovedCallback
                        };

                        // there is no monitor for templates, templates are static, only deployed
                        var key = CreateKey(mediaGroupId, mediaTemplate.ActiveMediaInfoVersion().MediaType.MediaTypeParameter,
                            mediaTemplate.ActiveMediaInfoVersion().MediaType.MediaSubTypeParameter);

                        // Two templates of a group with the same type and subtype share one key.
                        // The one read later replaces the earlier one in this cache, while both
                        // get a subset entry.
                        _mediaTemplateCache.Set(key, mediaTemplate, policy);

                        AddToTemplateSubsetCache(mediaTemplate, mediaGroupId);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning($"{mediaTemplate.PhysicalPath} is not a valid media.");
                    }
                }
            }
        }

        /// <summary>
        /// Checks each media version on its own: the system tags of all its print modes together
        /// must contain every expected tag. For example, with expected tags {1, 2}, a version whose
        /// print modes carry {1} and {2, 3} passes, while a version carrying only {1} fails with a
        /// warning for tag 2. All missing tags are logged, and with no expected tags every media
        /// passes.
        /// </summary>
        private bool HasAllRequiredTags(LantavoMediaInfo mediaInfo)
        {
            var result = true;
            foreach (var colorantVersion in mediaInfo.MediaInfoVersions)
            {
                var tags = new List<int>();
                foreach (var tag in colorantVersion.MediaColorantCompatibilities
                    .SelectMany(x => x.PrintModes).Select(x => x.SystemTags))
                {
                    tags.AddRange(tag);
                }

                foreach (var tag in _expectedSystemTags)
                {
                    if (!tags.Contains(tag))
                    {
                        LantavoTracer.TraceWarning(
                            $"Media {mediaInfo.DisplayName} (Id {mediaInfo.MediaId}, Path {mediaInfo.PhysicalPath}) has no print mode assigned to system print mode tag {tag}.");
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns a clone into a new user media. The media and all its versions get one display name
        /// and cleared localization keys. It also gets a fresh id from GetNewMediaId, User as its
        /// creator and a new UserMedia file name in physicalPath, and is then stored and added to
        /// the subset cache.
        /// </summary>
        private void StoreNewMedia(long mediaGroupId, string newMediaName, bool isFavorite, int order, LantavoMediaInfo mediaInfo, string physicalPath)
        {
            var displayName = GetClonedDisplayName(newMediaName, mediaInfo);
            foreach (var mediaInfoVersion in mediaInfo.MediaInfoVersions)
            {
                mediaInfoVersion.DisplayName = displayName;
                mediaInfoVersion.LocalizationKey = string.Empty;
            }

            mediaInfo.DisplayName = displayName;
            mediaInfo.LocalizationKey = string.Empty;
            mediaInfo.MediaId = GetNewMediaId(mediaGroupId);
            mediaInfo.Creator = LantavoMediaCreator.User;
            mediaInfo.Header.CreationDate = DateTime.Now;
            var mediaFileName = string.Format(CultureInfo.InvariantCulture, USER_MEDIA_FILE_NAME_FORMAT, Guid.NewGuid());
            mediaInfo.Header.XmlFile.Name = mediaFileName;
            mediaInfo.PhysicalPath = Path.Combine(physicalPath, mediaFileName);
            mediaInfo.IsFavorite = isFavorite;
            mediaInfo.Order = order;

            WaitNot(Task.Run(() => _mediaStorage.Store(mediaInfo)), "StoreNewMedia->_mediaStorage.Store");
            UpdateInMediaSubsetCache(mediaInfo, mediaGroupId);
        }

        /// <summary>
        /// Resolves a template by group, type and subtype from the cache, rebuilds the group's
        /// templates on a miss, and as a last resort reads the template file found through the
        /// subset list. It returns a deep copy, or null.
        /// </summary>
        private LantavoMediaInfo CreateMediaByTemplate(long targetId, string mediaTypeParameter, string mediaSubTypeParameter)
        {
            LantavoMediaInfo result = null;
            // create from template
            var printer = _targetManager.GetTarget(targetId) as LantavoInstalledPrinter;
            if (printer != null)
            {
                if (printer.Template != null)
                {
                    var key = CreateKey(printer.Template.MediaGroupId, mediaTypeParameter, mediaSubTypeParameter);

                    // first, look into the cache
                    var template = (LantavoMediaInfo)_mediaTemplateCache[key];

                    // if it's not in the cache, re-build the cache for this media group id
                    if (template == null)
                    {
                        LantavoTracer.TraceInfo("Cache-Miss template {0}-{1}-{2}. Reading from file instead.",
                            printer.Template.MediaGroupId, mediaTypeParameter, mediaSubTypeParameter);
                        // This only rebuilds when the template subset list itself is missing.
                        // Templates expire after 10 seconds without use and the subset list after
                        // 5 minutes, so the list can still be cached when the template is not. In
                        // that case no rebuild happens and the file fallback below does the work.
                        var mediaTemplateSubsets = GetMediaTemplateSubsetsByMediaGroupId(printer.Template.MediaGroupId);

                        template = (LantavoMediaInfo)_mediaTemplateCache[key];

                        // check if it is there after se re-build the cache, in case it is still not there, fetch it from disc 
                        // this case is theoretically not possible are occur well.
                        if (template == null)
                        {
                            // Type and subtype must both match exactly; SingleOrDefault throws if
                            // the list holds two subsets for the same pair.
                            var templateSubsetByMediaTypeAndSubtype = mediaTemplateSubsets.SingleOrDefault(
                                x => x.MediaType.MediaTypeParameter == mediaTypeParameter &&
                                     x.MediaType.MediaSubTypeParameter == mediaSubTypeParameter);

                            if (templateSubsetByMediaTypeAndSubtype != null)
                            {
                                var path = templateSubsetByMediaTypeAndSubtype.MediaXmlPath;
                                var groupId = printer.Template.MediaGroupId;
                                template = _mediaStorage.ReadMediaFromFile(path, _printerMediaManager);
                                if (template != null)
                                {
                                    var mediaType = template.ActiveMediaInfoVersion().MediaType;
                                    // there is no monitor for templates, templates are static, only deployed
                                    var mediaPolicy = new CacheItemPolicy
                                    {
                                        SlidingExpiration = MEDIA_TEMPLATE_CACHE_SLIDING_EXPIRATION_2,
                                        RemovedCallback = MediaTemplateCache_CacheItemRemovedCallback
                                    };
                                    // This fallback entry gets a 10-minute expiration and a watch
                                    // on its file, unlike the entries from a rebuild.
                                    mediaPolicy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { path }));
                                    // The key is computed again from the active version of the
                                    // file that was read, so the entry is stored under that file's
                                    // own type and subtype.
                                    key = CreateKey(groupId, mediaType.MediaTypeParameter, mediaType.MediaSubTypeParameter);
                                    _mediaTemplateCache.Set(key, template, mediaPolicy);
                                    LantavoTracer.TraceInfo($"Template {template.DisplayName} ({key}) read from file and set to cache.");
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning($"Cannot read the media template from {path}.");
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceError("Could not get a template media with MediaTypeParameter={0} and " +
                                                     "MediaSubTypeParameter={1} from template subset list.",
                                    mediaTypeParameter, mediaSubTypeParameter);
                            }
                        }
                    }
                    var knownTypes = new List<Type>();
                    // An empty known-type list is passed here, unlike in CloneMedia. The copy
                    // keeps the cached template safe from the changes StoreNewMedia makes.
                    result = template?.DeepClone((IEnumerable<Type>)knownTypes);
                }
                else
                {
                    LantavoTracer.TraceWarning("No template-object found " + printer.DisplayName);
                }
            }
            return result;
        }

        /// <summary>
        /// target is the newer definition. It takes the old file location and favorite flag and
        /// gains every old version whose Id it lacks, while versions present in both keep the new
        /// content. For example, old versions 1, 2, 3 and new versions 2, 4 give 2 (new), 4, 1, 3.
        /// </summary>
        private static void MergeMediaInfo(LantavoMediaInfo target, LantavoMediaInfo source)
        {
            target.PhysicalPath = source.PhysicalPath;
            target.IsFavorite = source.IsFavorite;
            foreach (var sourceInfoVersion in source.MediaInfoVersions)
            {
                if (target.MediaInfoVersions.FirstOrDefault(x => x.Id == sourceInfoVersion.Id) == null)
                {
                    target.MediaInfoVersions.Add(sourceInfoVersion);
                }
            }
        }

        /// <summary>
        /// Comparison used to sort subsets. Order only counts when both values are positive, so
        /// orders 3 and 1 put the second first, while orders 0 and 5 fall through to media id, then
        /// group id, then an ordinal comparison of type and subtype. It returns 0 only when every
        /// compared key ties.
        /// </summary>
        private static int CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType(LantavoMediaInfoSubset object1, LantavoMediaInfoSubset object2)
        {
            var result = 0;
            if (object1.Order > 0 && object2.Order > 0)
            {
                result = object1.Order.CompareTo(object2.Order);
            }
            if (result == 0 && object1.Identifier != null && object2.Identifier != null)
            {
                if (result == 0)
                {
                    result = object1.Identifier.MediaId.CompareTo(object2.Identifier.MediaId);
                }
                if (result == 0)
                {
                    result = object1.Identifier.MediaGroupId.CompareTo(object2.Identifier.MediaGroupId);
                }

            }

            if (result == 0 && object1.MediaType != null && object2.MediaType != null)
            {
                result = string.CompareOrdinal(object1.MediaType.MediaTypeParameter, object2.MediaType.MediaTypeParameter);
                if (result == 0)
                {
                    result = string.CompareOrdinal(object1.MediaType.MediaSubTypeParameter, object2.MediaType.MediaSubTypeParameter);
                }
            }

            return result;
        }

        private string GetClonedDisplayName(string newMediaName, LantavoMediaInfo mediaInfoToClone)
        {
            string result;
            // An empty name produces a localized name built from the ClonedMedia_DisplayName_Text
            // resource and the source name. It uses the touch client's configured default
            // language, or the default culture if that language is not available.
            if (string.IsNullOrEmpty(newMediaName))
            {
                var defaultCulture =
                    LantavoLocalization.GetAvailableCulture(_settingManager.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage, false) ??
                    LantavoLocalization.DefaultCulture;
                result = defaultCulture.Culture.GetLocalizedStringForFormatKey("ClonedMedia_DisplayName_Text", mediaInfoToClone.DisplayName);
            }
            else
            {
                result = newMediaName;
            }

            return result;
        }

        /// <summary>
        /// New id = max(last issued + 1, highest id in the group + 1). With last issued 100000 and
        /// a group maximum of 100007 the result is 100008, and an empty group gives max(100001, 1)
        /// = 100001. The result is remembered, so ids keep increasing across calls even after media
        /// are deleted.
        /// </summary>
        private long GetNewMediaId(long mediaGroupId)
        {
            var mediaInfoSubsets = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId);
            var medias = new List<long>(mediaInfoSubsets.Select(x => x.Identifier.MediaId));
            medias.Sort();
            var newMediaId = Math.Max(_lastMediaId + 1, medias.LastOrDefault() + 1);
            _lastMediaId = newMediaId;
            return _lastMediaId;
        }

        /// <summary>
        /// Looks in the cache first. On a miss, the file path comes from the group's subset list,
        /// and the media is read and cached for 10 minutes without use, with a watch on that file.
        /// Returns null if the group has no subset with that id or the file cannot be read.
        /// </summary>
        private LantavoMediaInfo GetMediaInfo(long mediaGroupId, long mediaId)
        {
            // Key format is group-media, so group 3 and media 100012 give 3-100012.
            var key = CreateKey(mediaGroupId, mediaId);

            // first look into the cache
            var mediaInfo = (LantavoMediaInfo)_mediaInfoCache[key];

            if (mediaInfo == null)
            {
                LantavoTracer.TraceInfo("Cache-Miss media " + key + ". Reading from file instead.");

                // in case it's not cached so far, create it from the media subset instead
                var (lantavoMediaInfo, path) = LoadMediaInfoFromXml(mediaGroupId, mediaId);
                mediaInfo = lantavoMediaInfo;

                if (mediaInfo != null)
                {
                    var policy = new CacheItemPolicy
                    {
                        SlidingExpiration = MEDIA_INFO_CACHE_SLIDING_EXPIRATION_2,
                        RemovedCallback = MediaInfoCache_CacheItemRemovedCallback
                    };

                    policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> { path }));



                    // The key is built again from the id read from the file, so the entry is
                    // stored under that id.
                    key = CreateKey(mediaGroupId, mediaInfo.MediaId);

                    _mediaInfoCache.Set(key, mediaInfo, policy);

                    LantavoTracer.TraceInfo($"Media {mediaInfo.DisplayName} ({key}) read from file and set to cache.");
                }
                else
                {
                    LantavoTracer.TraceWarning($"Cannot read the media info from {path}.");
                }
            }

            return mediaInfo;
        }

        /// <summary>
        /// Uses the first subset with a matching id. The lookup itself can trigger a rebuild of the
        /// whole group.
        /// </summary>
        private (LantavoMediaInfo mediaInfo, string path) LoadMediaInfoFromXml(long mediaGroupId, long mediaId)
        {
            LantavoMediaInfo mediaInfo = null;
            string path = null;

            var infoSubset = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId).FirstOrDefault(x => x.Identifier.MediaId == mediaId);

            if (infoSubset != null)
            {
                path = infoSubset.MediaXmlPath;
                mediaInfo = _mediaStorage.ReadMediaFromFile(infoSubset.MediaXmlPath, _printerMediaManager);
            }
            else
            {
                LantavoTracer.TraceError("Media with id {0} not found in media subset list for group id {1}.", mediaId, mediaGroupId);
            }

            return (mediaInfo, path);
        }

        /// <summary>
        /// The four removal callbacks are registered on the cache policies in this class and have
        /// empty bodies, so eviction only drops the entry.
        /// </summary>
        private static void MediaInfoCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
        {
            // do nothing, because we get no chance to pass the removal reason to the event args
        }

        private static void MediaTemplateCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
        {
            // do nothing, because we get no chance to pass the removal reason to the event args
        }

        private static void MediaInfoSubsetCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
        {
            // do nothing, because we get no chance to pass the removal reason to the event args
        }

        private static void MediaTemplateSubsetCache_CacheItemRemovedCallback(CacheEntryRemovedArguments e)
        {
            // do nothing, because we get no chance to pass the removal reason to the event args
        }


        /// <remarks>
        /// This is no necessity of the core-business. It was a change, because the touch client application "acted"
        /// strange, when no media was marked as favorite, or e.g. all media were favorites, or e.g. otherwise weird.
        /// The touch client may even have changed, that it no longer needs this..
        /// </remarks>
        private void AssureMediaGroupHasAtLeastOneFavorite(long mediaGroupId)
        {
            // Works on the sorted copy, so the first subset is the first in the order of
            // CompareMediaInfoSubsetsByMediaGroupIdAndMediaIdAndMediaType.
            var mediaInfoSubsets = GetMediaInfoSubsetsByMediaGroupId(mediaGroupId);

            if (mediaInfoSubsets.Any())
            {
                var hasFavorites = mediaInfoSubsets.Any(x => x.IsFavorite);

                if (!hasFavorites)
                {
                    var first = mediaInfoSubsets.First();
                    // ChangeMedia with a null name keeps the current name and calls this method
                    // again. The group then has a favorite, so the recursion stops after one
                    // level.
                    ChangeMedia(first.Identifier.MediaId, mediaGroupId, null, true, first.Order);
                }
            }
        }

        /// <summary>
        /// When the group belongs to the host printer, sessions also get HostPrinterMediaChanged.
        /// Each call posts MediaSubsetsByMediaGroupIdChanged to all sessions, then raises
        /// MediaInfoSubsetsForTargetChanged and then MediaInfosChanged.
        /// </summary>
        private void CompleteMediaChanged(long mediaGroupId)
        {
            if (_targetManager?.HostPrinter?.Template?.MediaGroupId == mediaGroupId)
            {
                _sessionManager.AddChangeInfoToAllClients(LantavoChanges.HostPrinterMediaChanged);
            }

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.MediaSubsetsByMediaGroupIdChanged);

            OnMediaInfoSubsetsForTargetChanged();
            OnMediaInfosChanged();
        }

        /// <summary>
        /// Adds a zoom entry to the host printer setting for each favorite media that has none yet.
        /// </summary>
        private void RefreshHostPrinterMediaZooms()
        {
            if (_targetManager.HostPrinter != null)
            {
                // Works on a deep copy of the system settings and hands the copy back through
                // UpdateSystemSetting, which is called even when no zoom was added.
                var systemSettings = _settingManager.ServerSetting.SystemSetting.DeepClone();
                var zooms = systemSettings.HostPrinterSetting.MediaZoom;
                // Media id -1 is skipped, and each other favorite without a zoom entry gets a new
                // LantavoMediaZoom. Existing entries stay in place for media that are no longer
                // favorites.
                foreach (var media in GetMediaInfoSubsetsByTargetId(_targetManager.HostPrinter.Id).Where(x => x.IsFavorite)
                        .Where(x => x.Identifier.MediaId != -1))
                {
                    if (zooms.SingleOrDefault(x => x.MediaId == media.Identifier.MediaId) == null)
                    {
                        zooms.Add(new LantavoMediaZoom(media.Identifier.MediaId));
                    }
                }

                _settingManager.UpdateSystemSetting(systemSettings);
            }
        }

        /// <summary>
        /// Only one thread at a time can hold the upgradeable read lock and decide to rebuild. A
        /// missing group is therefore rebuilt once, and callers waiting for the lock then find the
        /// cached list.
        /// </summary>
        private List<LantavoMediaInfoSubset> GetMediaInfoSubsetsByGroupIdCache(long mediaGroupId)
        {
            List<LantavoMediaInfoSubset> mediaInfoSubsets;
            var mediaGroupIdAsString = mediaGroupId.ToString(CultureInfo.InvariantCulture);

            _mediaInfoSubsetsLock.EnterUpgradeableReadLock();

            try
            {
                mediaInfoSubsets = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetsByGroupIdCache[mediaGroupIdAsString];

                // in case it's not cached so far, create it from the media subsets instead
                if (mediaInfoSubsets == null)
                {
                    LantavoTracer.TraceInfo($"Cache-Miss media subsets for media group ID {mediaGroupId}. Reading from file instead.");

                    // Upgrades to the write lock for the rebuild. RebuildMediaCacheForGroupId and
                    // AddToMediaSubsetCache enter it again recursively.
                    _mediaInfoSubsetsLock.EnterWriteLock();

                    try
                    {
                        RebuildMediaCacheForGroupId(mediaGroupId);
                    }
                    finally
                    {
                        _mediaInfoSubsetsLock.ExitWriteLock();
                    }

                    // Read again after the rebuild. It is still null if the rebuild cached nothing
                    // for the group.
                    mediaInfoSubsets = (List<LantavoMediaInfoSubset>)_mediaInfoSubsetsByGroupIdCache[mediaGroupIdAsString];
                }
            }
            finally
            {
                _mediaInfoSubsetsLock.ExitUpgradeableReadLock();
            }

            return mediaInfoSubsets;
        }

        private static string CreateKey(long mediaGroupId, long mediaId) =>
            mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaId.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Template key: group 7 with type X and subtype Y gives 7-X-Y, and a null parameter
        /// becomes an empty part.
        /// </summary>
        private static string CreateKey(long mediaGroupId, string mediaTypeParameter, string mediaSubTypeParameter) => mediaGroupId.ToString(CultureInfo.InvariantCulture) + "-" + mediaTypeParameter + "-" + mediaSubTypeParameter;

        /// <inheritdoc />
        public event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;

        /// <inheritdoc />
        public LantavoMediaInfoSubset GetMediaInfoSubsetForTargetByIdentifier(long targetId, LantavoMediaIdentifier mediaIdentifier)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // Searches the sorted subset list of the target's group and returns null if no subset
            // matches.
            return GetMediaInfoSubsetsByTargetId(targetId).FirstOrDefault(x => x.Identifier.IsSameMedia(mediaIdentifier));
        }

        /// <inheritdoc />
        public ReadOnlyObservableCollection<LantavoMediaInfoSubset> GetMediaInfoSubsetsForTarget(long targetId)
        {
            if (!Initialized)
            {
                throw new InvalidOperationException(
                    string.Format(LantavoCommonResource.SingletonNotInitialized, GetType().FullName).ExceptionFormat());
            }

            // Returns a read-only snapshot of the sorted list, so later cache changes do not
            // appear in it.
            return new ReadOnlyObservableCollection<LantavoMediaInfoSubset>(new ObservableCollection<LantavoMediaInfoSubset>(GetMediaInfoSubsetsByTargetId(targetId)));
        }

        private bool _disposed;

        /// <summary>
        /// Releases the caches and the lock, unsubscribes from TargetChanged and deletes the temp
        /// copies of ICC uploads that are still pending. The _disposed flag makes the work run at
        /// most once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // DISPOSE MANAGED STATE HERE
                    _mediaInfoCache?.Dispose();
                    _mediaTemplateCache?.Dispose();
                    _mediaInfoSubsetsByGroupIdCache?.Dispose();
                    _mediaTemplateSubsetsByGroupIdCache?.Dispose();
                    _mediaInfoSubsetsLock?.Dispose();

                    if (_targetManager != null)
                    {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }
                    foreach (var filePath in _iccFileForAdd.Values)
                    {
                        try
                        {
                            // Each file is deleted in its own try block, so one failure does not
                            // stop the others from being deleted.
                            File.Delete(filePath);
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException($"Error deleting file {filePath}".ExceptionFormat(), ex);
                        }
                    }
                }

                _disposed = true;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     True if initialized.
        /// </summary>
        public bool Initialized { get; private set; }
    }
}
