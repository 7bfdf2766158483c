/*
 * Imports job tickets from per-job subfolders of an import directory, writes job tickets with
 * their custom stamps, user media and files as debug folders in that same layout, and reports on
 * the stored, pending and history queues. The timer work method reads one numeric XML ticket per
 * folder and retargets its areas to the host printer. It then re-registers exported custom stamps
 * as local presets, copies the job's files into the file pool, submits the job to the queue and
 * deletes the folder. The stored queue is guarded by _syncStoredQueue, and initializing it ends by
 * clearing the cached clone and notifying all client sessions. A consumer thread drains queued
 * status updates until Dispose completes adding, joins it and unhooks the event handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Printer;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Provides access to job items stored by the scan professional server.
    /// </summary>
    public sealed partial class LantavoJobManager : ILantavoJobManager
    {
        /// <summary>
        /// Contains the regex to filter for readable job ticket files.
        /// </summary>
        private static readonly Regex _JobTicketImportRegex = new Regex(@"^[0-9]+[.]xml$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Executes the job ticket import timer's work method asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token supplied by the timer.</param>
        /// <returns>A task instance representing the pending work of the timer.</returns>
        private async Task JobTicketImportTimerDoWorkAsync(CancellationToken cancellationToken)
        {
            // Import is turned off when no import directory is set; the method then only returns a
            // completed task.
            if (_jobTicketImportDirectory != null)
            {
                try
                {
                    // Refresh re-reads the directory state, so Exists reflects folders created or
                    // removed since the last timer tick rather than a cached value.
                    _jobTicketImportDirectory.Refresh();

                    if (_jobTicketImportDirectory.Exists)
                    {
                        // Media available on the host printer are looked up once per pass. They
                        // replace any media an imported area names that the host printer doesn't
                        // offer.
                        IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets = _mediaManager.GetMediaInfoSubsetsByTargetId(_targetManager.HostPrinter.Id);

                        // Each subfolder holds one job: the ticket XML, its original files and an
                        // optional CustomStamps folder, which is the layout SaveJobTicketDebugInfo
                        // writes.
                        foreach (DirectoryInfo fileDirectory in _jobTicketImportDirectory.EnumerateDirectories())
                        {
                            LantavoJobItem jobToStore = null;

                            try
                            {
                                // SingleOrDefault throws when a folder holds more than one numeric
                                // ticket file; the catch below then skips only this folder.
                                FileInfo jobItemFile = fileDirectory.EnumerateFiles().SingleOrDefault(x => _JobTicketImportRegex.Match(x.Name).Success);

                                // A folder without a numeric ticket file is skipped and left in
                                // place, since jobToStore stays null.
                                if (jobItemFile != null && jobItemFile.Exists)
                                {
                                    // Ticket files are matched by name only, so a file like "123.xml"
                                    // that fails to deserialize throws and skips this folder as well.
                                    jobToStore = LantavoXmlManager.DeserializeFrom<LantavoJobItem>(jobItemFile.FullName);
                                    LantavoTracer.TraceInfo("Job with id {0} successfully read from {1}.", jobToStore.Id, jobItemFile.FullName);

                                    // The ticket is deleted as soon as it has been read, before
                                    // the job is stored.
                                    jobItemFile.Delete();
                                    LantavoTracer.TraceInfo("Debug jobfile {0} deleted successfully.", jobItemFile.FullName);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A folder whose ticket cannot be read is left as it is; other
                                // folders are still imported.
                                jobToStore = null;
                                LantavoTracer.TraceException(ex);
                            }

                            if (jobToStore != null)
                            {
                                // The same area list is used by the retargeting loop and by the
                                // stamp id remapping below.
                                var allJobAreas = jobToStore.AllJobAreas();

                                foreach (LantavoJobArea jobArea in allJobAreas)
                                {
                                    // Every area is retargeted to the host printer, whatever
                                    // target the ticket named.
                                    jobArea.TargetId = _targetManager.HostPrinter.Id;

                                    // Media match by ValueEquals with false as second argument.
                                    // When no host media matches, the area takes the identifier of
                                    // the first host media subset.
                                    if (!mediaInfoSubsets.Any(x => x.Identifier.ValueEquals(jobArea.MediaIdentifier, false)))
                                    {
                                        LantavoTracer.TraceWarning("Debug jobfile {0} has unavailable media with id {0}.", jobArea.MediaIdentifier.MediaId);
                                        jobArea.MediaIdentifier.UpdateFrom(mediaInfoSubsets.First().Identifier);
                                        LantavoTracer.TraceWarning("Debug jobfile {0} got new media set with id {0} .", jobArea.MediaIdentifier.MediaId);
                                    }
                                }

                                // Stamp presets exported with the job are read from this
                                // subfolder. Areas pointing to their exporter-side ids are
                                // remapped to the ids they get here.
                                var stampDirectory = Path.Combine(fileDirectory.FullName, "CustomStamps");

                                if (Directory.Exists(stampDirectory))
                                {
                                    LantavoTracer.TraceInfo("Custom stamp folder found at {0}", stampDirectory);

                                    foreach (var file in Directory.EnumerateFiles(stampDirectory))
                                    {
                                        var stamp = LantavoXmlManager.DeserializeFrom<LantavoStampPreset>(file);
                                        var foreignId = stamp.Id;
                                        var foreignName = stamp.DisplayName;

                                        // Id 0 is passed to AddUpdatePresets and the job id is
                                        // appended to the name, so a stamp named Logo imported
                                        // with job 42 is stored as "Logo 42".
                                        stamp.Id = 0;
                                        stamp.DisplayName = foreignName + " " + jobToStore.Id.ToString(CultureInfo.InvariantCulture);
                                        // The third item of the first returned tuple decides
                                        // whether the stamp was stored. Only then are areas
                                        // remapped; otherwise they keep the foreign id.
                                        if (_stampPresetManager.AddUpdatePresets(new[] { stamp }).First().Item3)
                                        {
                                            LantavoTracer.TraceInfo("Custom stamp with name {0} and id {1} read and stored to local user stamps, changing name to {2} and id to {3}", foreignName, foreignId, stamp.DisplayName, stamp.Id);

                                            // For example, areas with StampId 7 from the exporting
                                            // side are set to the id stamp.Id holds after the add.
                                            foreach (var jobArea in allJobAreas.Where(z => z.StampId == foreignId))
                                            {
                                                jobArea.StampId = stamp.Id;
                                            }

                                            LantavoTracer.TraceInfo("Successfully updated the job regarding the changed stamp {0}.", stamp.Id);
                                        }
                                        else
                                        {
                                            LantavoTracer.TraceInfo("Custom stamp with name {0} and id {1} couldn't be read and stored to local user stamps", foreignName, foreignId);
                                        }
                                    }
                                }

                                // A fingerprint already known to LantavoJobStorage is replaced by
                                // a new GUID string, so the imported file detail does not share a
                                // fingerprint with a file already stored.
                                foreach (var file in jobToStore.JobFiles)
                                {
                                    if (LantavoJobStorage.RetrieveFileDetailsByFileFingerprints(new[] { file.FileDetail.FileFingerprint }).Any())
                                    {
                                        file.FileDetail.FileFingerprint = Guid.NewGuid().ToString();
                                        LantavoTracer.TraceInfo("Changed file fingerprint for file detail of file {0} to {1}.", file.FileDetail.FilePoolFileName, file.FileDetail.FileFingerprint);
                                    }
                                }

                                // FilePoolFileName is rebased onto the local pool directory,
                                // keeping only the file name. A path ending in scan.pdf becomes
                                // FilePoolDirectory/scan.pdf, and scan.pdf is copied from the job
                                // folder, overwriting any pool file of that name.
                                foreach (var file in jobToStore.JobFiles)
                                {
                                    file.FileDetail.FilePoolFileName = Path.Combine(_serverSetting.FilePoolDirectory, Path.GetFileName(file.FileDetail.FilePoolFileName));
                                    File.Copy(Path.Combine(fileDirectory.FullName, Path.GetFileName(file.FileDetail.FilePoolFileName)), file.FileDetail.FilePoolFileName, true);
                                    LantavoTracer.TraceInfo("Successfully stored original file {0}.", file.FileDetail.FilePoolFileName);
                                }

                                // The job is submitted to the queue only after its files are in
                                // the pool, and the folder is removed only after submission.
                                DoStoreSubmittedJobItem(jobToStore, LantavoSubmissionMode.SubmitToQueue, null);
                                LantavoTracer.TraceInfo("Successfully stored job with id {0} to queue.", jobToStore.Id);

                                // The recursive delete also removes the copied originals and the
                                // CustomStamps folder.
                                fileDirectory.Delete(true);
                                LantavoTracer.TraceInfo("Debug jobfile folder {0} deleted successfully.", fileDirectory.FullName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception raised after a ticket was read, such as a stamp that fails to
                    // deserialize or a failed copy, lands here and ends this pass. Later folders
                    // wait for the next tick.
                    LantavoTracer.TraceException(ex);
                }
            }

            // All work above runs synchronously; awaiting a completed task gives the async method
            // its await and its completed result.
            await LantavoTaskExtensions.CreateCompletedTask().ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the job ticket debug information to file.
        /// </summary>
        /// <param name="jobItem">The job item to export.</param>
        private void SaveJobTicketDebugInfo(LantavoJobItem jobItem)
        {
            // Only IOException is caught; other exceptions from serialization or stamp lookup
            // reach the caller.
            try
            {
                // Layout is JobTicketDebugDirectory/id/id.xml. For example, job 42 gives
                // 42/42.xml, a numeric name the import regex accepts.
                var directory = Path.Combine(_serverSetting.JobTicketDebugDirectory, jobItem.Id.ToString(CultureInfo.InvariantCulture));
                var path = Path.Combine(directory, jobItem.Id + ".xml");

                Directory.CreateDirectory(directory);
                LantavoXmlManager.SerializeInto(path, jobItem);

                // Collects the stamp ids used by any area. Only presets among them with TagType
                // Custom are written; other tag types are left out.
                var ids = jobItem.JobFiles.SelectMany(x => x.JobPages).SelectMany(y => y.JobAreas).Select(z => z.StampId);
                var stampsToExport = _stampPresetManager.Presets.Where(x => ids.Contains(x.Id) && x.TagType == LantavoTagType.Custom);

                if (stampsToExport != null &&
                    stampsToExport.Any())
                {
                    // Each stamp goes to CustomStamps/stampId.xml, the folder the import loop
                    // reads.
                    var stampDirectory = Directory.CreateDirectory(Path.Combine(directory, "CustomStamps"));

                    foreach (var stamp in stampsToExport)
                    {
                        LantavoXmlManager.SerializeInto(Path.Combine(stampDirectory.FullName, stamp.Id + ".xml"), stamp);
                    }
                }

                // The copy step runs after the ticket and stamps are written, so a failed copy
                // still leaves them on disk.
                SaveJobTicketDebugInfoCopy(jobItem, directory);
            }
            catch (IOException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void SaveJobTicketDebugInfoCopy(LantavoJobItem jobItem, string jobItemDirectory)
        {
            // Collects media and targets over every area; a target appears once per area that uses
            // it.
            var mediasUsed = jobItem.JobFiles.SelectMany(x => x.JobPages).SelectMany(y => y.JobAreas).Select(z => z.MediaIdentifier);
            var targets = jobItem.JobFiles.SelectMany(x => x.JobPages).SelectMany(y => y.JobAreas).Select(z => z.TargetId);
            // Media identifiers are compared by ValueEquals with false, the same test the import
            // applies.
            var comparer = new LantavoDelegateComparer<LantavoMediaIdentifier>((left, right) => left.ValueEquals(right, false));

            foreach (var target in targets)
            {
                // The media folder is copied only when this target offers user-created media that
                // the job uses.
                if (_mediaManager.GetMediaInfoSubsetsByTargetId(target).Any(x => mediasUsed.Contains(x.Identifier, comparer) && x.Creator == LantavoMediaCreator.User))
                {
                    var matchingPrinter = ((ILantavoTargetProvider)_targetManager).GetPrinterById(target);

                    if (matchingPrinter != null)
                    {
                        // The parent folder of the printer template's MediaPath is copied into a
                        // subfolder of the job folder with the same name.
                        var parent = Directory.GetParent(matchingPrinter.Template.MediaPath);

                        LantavoNewTools.Copy(parent, Path.Combine(jobItemDirectory, parent.Name), true, true);
                    }
                }
            }

            // Original files are copied without overwrite. An existing file of that name makes
            // File.Copy throw IOException, which SaveJobTicketDebugInfo catches and traces.
            foreach (var file in jobItem.JobFiles)
            {
                File.Copy(file.FileDetail.FilePoolFileName, Path.Combine(jobItemDirectory, Path.GetFileName(file.FileDetail.FilePoolFileName)));
            }
        }

        /// <summary>
        /// Checks whether the maximum jobs count that should be stored after processing, was exceeded.
        /// </summary>
        private void CheckStoredJobsQuota()
        {
            InformStoredJobsChanged();
        }

        /// <summary>
        /// Initializes the stored queue.
        /// </summary>
        /// <param name="storedJobItems">The stored job items.</param>
        private void InitializeStoredQueue(Collection<LantavoJobItem> storedJobItems)
        {
            // Null entries are skipped, and each item is wrapped in a LantavoJobItemSubset before
            // it is added under the stored queue lock.
            lock (_syncStoredQueue)
            {
                for (int i = 0; i < storedJobItems.Count; i++)
                {
                    LantavoJobItem jobItem = storedJobItems[i];

                    if (jobItem != null)
                    {
                        _storedQueue.Add(new LantavoJobItemSubset(jobItem));
                    }
                }
            }

            // Notification happens after the lock is released, so client change info is sent
            // without holding _syncStoredQueue.
            InformStoredJobsChanged();
        }

        /// <summary>
        /// Informs that stored jobs have changed.
        /// </summary>
        private void InformStoredJobsChanged()
        {
            lock (_syncClonedStoredJobs)
            {
                // Dropping the cached clone under its own lock makes the next reader of
                // _clonedStoredJobs see null rather than a stale list.
                _clonedStoredJobs = null;
            }

            // Every client session is told that the stored job list changed.
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.StoredJobList);
        }

        /// <summary>
        /// Retrieves the subset of stored ids from all stored job items.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}" /> instance representing a subset of all ids of all stored job items.</returns>
        public IEnumerable<LantavoJobItemSubset> RetrieveStoredJobs()
        {
            // Disposed and uninitialized instances throw before the lock is taken.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            lock (_syncStoredQueue)
            {
                // ToList copies the queue under the lock, so the caller gets a snapshot that later
                // adds or removes do not change.
                return _storedQueue.ToList();
            }
        }

        /// <summary>
        /// Thread safe consumer thread that updatse the order file when a jobs processing status or erpJobId changes.
        /// </summary>
        private void ReadingConsumerThreadAction()
        {
            try
            {
                // The condition is checked before each Take, so once CompleteAdding has been
                // called the loop ends after the current item, even if items are still queued.
                while (!_updateJobObjectStatusReceivedItems.IsAddingCompleted)
                {
                    try
                    {
                        // Take waits for an item. If adding is completed while it waits, Take
                        // throws InvalidOperationException, which is ignored so the loop condition
                        // can end the thread.
                        var values = _updateJobObjectStatusReceivedItems.Take();

                        UpdateJobObjectStatus(values);

                    }
                    catch (System.InvalidOperationException)
                    {
                        //ignored on purpose
                    }
                    catch (Exception ex)
                    {
                        // Any other failure of a single update is traced, and the loop goes on
                        // with the next item.
                        LantavoTracer.TraceException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public bool? AreAnyActiveJobsForPrinterAvailable(LantavoInstalledPrinter printer)
        {
            // HasAny is tested against this fixed status mask to decide whether a job object
            // blocks the printer.
            const LantavoProcessingStatuses blockingJobs = (LantavoProcessingStatuses)1008;

            // Null means unknown: either no printer was given or the pending queue has the
            // SchedulingFailed flag set.
            bool? result = null;

            if (printer != null && !PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.SchedulingFailed))
            {
                result = false;

                // Returns true at the first pending job with an area on this printer whose panels
                // hold a blocking object, and false if no job has one.
                foreach (var item in RetrievePendingJobs())
                {
                    if (item.AllJobAreaSubsets().Any(x => x.TargetId == printer.Id &&
                                                          x.JobPanelSubsets.Any(jobPanelSubset => jobPanelSubset.JobObjectSubsets.Any(jobObjectSubset => jobObjectSubset.Status.HasAny(blockingJobs)))))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the status for job queue processing.
        /// </summary>
        /// <param name="queue">The <see cref="LantavoJobQueue" /> value representing the queue to get the status information for.</param>
        /// <returns>The <see cref="LantavoJobQueueStatus" /> instance representing the job queue status for the specified queue type.</returns>
        public LantavoJobQueueStatus GetJobQueueStatus(LantavoJobQueue queue)
        {
            var result = new LantavoJobQueueStatus();

            switch (queue)
            {
                case LantavoJobQueue.Pending:
                    lock (_syncPendingJobs)
                    {
                        result.NumberOfJobs = _pendingJobs.Count;
                        // The pending queue sums its file sizes but never reports over quota.
                        result.TotalFileSize = _pendingJobs.SelectMany(x => x.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        result.QueueOverQuota = false;
                    }
                    break;
                case LantavoJobQueue.History:
                    lock (_syncJobHistoryQueue)
                    {
                        result.NumberOfJobs = _jobHistoryQueue.Count;
                        result.TotalFileSize = _jobHistoryQueue.SelectMany(x => x.JobItemSubset.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        // Sizes are configured in GiB: QueueSize 2 gives 2 * 1024^3 = 2147483648
                        // bytes, and the L suffix keeps the product in long arithmetic. QueueSize
                        // 0 always counts as over quota.
                        result.QueueOverQuota = _serverSetting.SystemSetting.HistoryQueueSetting.QueueSize == 0 || result.TotalFileSize > _serverSetting.SystemSetting.HistoryQueueSetting.QueueSize * 1024L * 1024L * 1024L;

                        if (_serverSetting.SystemSetting.HistoryQueueSetting.PurgeByJobCountEnabled)
                        {
                            // With purge by count on, reaching the maximum is enough; for example,
                            // 100 jobs with MaximumNumberOfJobs 100 is over quota.
                            result.QueueOverQuota |= result.NumberOfJobs >= _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfJobs;
                        }
                    }
                    break;
                case LantavoJobQueue.Stored:
                    lock (_syncStoredQueue)
                    {
                        result.NumberOfJobs = _storedQueue.Count;
                        result.TotalFileSize = _storedQueue.SelectMany(x => x.JobFileSubsets).Sum(y => y.FileSizeInBytes);
                        // The stored queue uses the same rule as history, with StoredQueueSize,
                        // which is also read from HistoryQueueSetting.
                        result.QueueOverQuota = _serverSetting.SystemSetting.HistoryQueueSetting.StoredQueueSize == 0 || result.TotalFileSize > _serverSetting.SystemSetting.HistoryQueueSetting.StoredQueueSize * 1024L * 1024L * 1024L;

                        if (_serverSetting.SystemSetting.HistoryQueueSetting.StoredJobsQuotaByCountEnabled)
                        {
                            result.QueueOverQuota |= result.NumberOfJobs >= _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfStoredJobs;
                        }
                    }
                    break;
                default:
                    // Unknown enum values are rejected rather than reported as an empty status.
                    throw new ArgumentOutOfRangeException(nameof(queue));
            }

            return result;
        }

        /// <summary>
        /// Disposes all resources allocated by this instance.
        /// </summary>
        /// <param name="disposing">Indicates whether this method is called from <see cref="IDisposable.Dispose" /> (<see langword="true" />) or the finalizer (<see langword="false" />).</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // CompleteAdding wakes the consumer's Take, and Join waits for the thread to
                    // leave its loop. Only then is the collection disposed, so the thread never
                    // touches a disposed collection.
                    if (_updateJobObjectStatusReceivedItems != null)
                    {
                        _updateJobObjectStatusReceivedItems.CompleteAdding();
                        _updateJobObjectStatusReadingConsumerThread?.Join();

                        _updateJobObjectStatusReceivedItems.Dispose();
                    }

                    // Handlers are detached so these managers and settings no longer call into
                    // this instance.
                    if (_targetManager != null)
                    {
                        _targetManager.TargetChanged -= TargetManager_TargetChanged;
                    }

                    if (_sessionManager != null)
                    {
                        _sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
                    }

                    if (_serverSetting != null)
                    {
                        _serverSetting.SystemSetting.HostPrinterSetting.PropertyChanged -= HostPrinterSetting_PropertyChanged;
                        _serverSetting.SystemSetting.HistoryQueueSetting.PropertyChanged -= HistoryQueueSetting_PropertyChanged;
                    }

                    if (_userAccountingManager != null)
                    {
                        _userAccountingManager.SettingChanged -= UserAccountingManager_SettingChanged;
                    }

                    if (_pendingJobs != null)
                    {
                        _pendingJobs.CollectionChanged -= PendingJobs_CollectionChanged;
                    }

                    // The timers are disposed before the initialization worker is unhooked and
                    // disposed.
                    _jobTicketImportTimer?.Dispose();
                    _initializationThreadTimer?.Dispose();

                    if (_initializationThread != null)
                    {
                        _initializationThread.RunWorkerCompleted -= InitializationThread_RunWorkerCompleted;
                        _initializationThread.DoWork -= InitializationThread_DoWork;
                        _initializationThread.Dispose();
                    }
                }

                // _disposed is set on both paths, so a second call does nothing and
                // RetrieveStoredJobs throws afterwards.
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources allocated by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Resources were released by Dispose(true), so the finalizer run is suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Checks whether the target id matches the printer id.
        /// </summary>
        /// <param name="targetId">The target id to check.</param>
        /// <param name="printerId">The printer id to compare with.</param>
        /// <returns><see langword="true" /> if both ids are equal; otherwise <see langword="false" />.</returns>
        internal static bool IsMatchingTargetId(long targetId, long printerId)
        {
            // This is plain equality of the two ids; IsMatchingPrinterId below performs the same
            // comparison.
            return targetId == printerId;
        }

        /// <summary>
        /// Checks whether the printer id matches the target id.
        /// </summary>
        /// <param name="targetId">The target id to check.</param>
        /// <param name="printerId">The printer id to compare with.</param>
        /// <returns><see langword="true" /> if both ids are equal; otherwise <see langword="false" />.</returns>
        internal static bool IsMatchingPrinterId(long targetId, long printerId)
        {
            return targetId == printerId;
        }
    }
}
