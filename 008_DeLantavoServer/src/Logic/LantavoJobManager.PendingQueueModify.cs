namespace De.Lantavo.Server.Logic
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Offers functionality to retrieve, delete or reorder jobs on a complete job level (having job file/page/panel/area/object structure)
    /// </summary>
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region Private Methods


        /// <summary>
        /// Flags the specified job items for release.
        /// This will not pause or resume any job object!
        /// </summary>
        /// <param name="jobItemIds">List of JobItemsIds to be updated</param>
        /// <returns>The number of job object subsets that were automatically resumed.</returns>
        private int ReleaseJobHoldWithWastageUpdateSupbets(IEnumerable<long> jobItemIds)
        {
            lock (_syncPendingJobs)
            {
                var affectedJobObjectSubsetsCount = 0;
                // The Contains check on jobItemIds runs once for each pending job. Ids with no
                // pending job are ignored.
                foreach (var entry in _pendingJobs.Where(x => jobItemIds.Contains(x.Id)))
                {
                    var jobObjects = entry.JobFileSubsets.SelectMany(jf => jf.JobPageSubsets)
                        .SelectMany(jp => jp.JobAreaSubsets).SelectMany(ja => ja.JobPanelSubsets)
                        .SelectMany(jq => jq.JobObjectSubsets).ToList();
                    jobObjects.ForEach(jo =>
                    {
                        // Only the WastageHold flag is cleared and every other waiting reason is
                        // kept. The count includes every job object visited, even one that never
                        // had the flag.
                        jo.WaitingReason = jo.WaitingReason & ~LantavoWaitingReasons.WastageHold;
                        affectedJobObjectSubsetsCount++;
                    });
                }

                return affectedJobObjectSubsetsCount;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///  Configures the Manager
        /// </summary>
        /// <param name="pendingJobItems"></param>
        private void InitializePendingJobs(Collection<LantavoJobItem> pendingJobItems)
        {
            _targetManager.TargetChanged += TargetManager_TargetChanged;
            _serverSetting.SystemSetting.HostPrinterSetting.PropertyChanged += HostPrinterSetting_PropertyChanged;

            lock (_syncPendingJobs)
            {
                // Jobs listed in the saved order are added first, in that order. Each one is
                // removed from pendingJobItems so that the second loop only adds jobs the saved
                // order did not list. A missing order is treated as empty.
                var jobItemIds = RetrievePendingJobsOrder() ?? new List<long>();
                // Only insert jobs that were in the pending queue
                for (var i = 0; i < jobItemIds.Count; ++i)
                {
                    // Saved ids with no loaded job are skipped.
                    var existingJobItem = pendingJobItems.FirstOrDefault(ji => ji.Id == jobItemIds[i]);
                    if (existingJobItem != null)
                    {
                        var itemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(existingJobItem);
                        _pendingJobs.Add(itemSubset);
                        pendingJobItems.Remove(existingJobItem);

                        SaveJobForRecall(itemSubset);
                    }
                }
                // Go through all remaing jobs and add them 
                for (var i = 0; i < pendingJobItems.Count; i++)
                {
                    var jobItem = pendingJobItems[i];
                    if (jobItem != null)
                    {
                        var itemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);
                        _pendingJobs.Add(itemSubset);
                        SaveJobForRecall(itemSubset);
                    }
                }
            }

            // The handler is attached only after the initial fill, so loading does not raise a
            // change for each job. A single notification is sent afterwards instead.
            _pendingJobs.CollectionChanged += PendingJobs_CollectionChanged;
            InformPendingJobsChange();
        }

        private void InformPendingJobsChange()
        {
            lock (_syncClonedPendingJobs)
            {
                // The cached clone is cleared before listeners are told, so that readers rebuild
                // it from the changed queue.
                _clonedPendingJobs = null;
            }
            OnPendingJobsChanged();
            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.PendingJobsChanged);
        }


        /// <summary>
        /// Returns list of pending jobs with each job containing only that parts to be printed. 
        /// </summary>
        public ICollection<LantavoJobItemSubset> RetrievePendingJobs()
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new System.InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

            lock (_syncPendingJobs)
            {
                // A copy is returned so that callers can enumerate it outside the lock.
                return _pendingJobs.ToList();
            }
        }

        /// <summary>
        /// Move jobitems
        /// </summary>
        /// <param name="jobItemIds"></param>
        /// <param name="value"></param>
        /// <param name="moveRelative"></param>
        public void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new System.InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            if (jobItemIds == null || !jobItemIds.Any()) return;

            lock (_syncPendingJobs)
            {
                var modifiableJobs = jobItemIds.Select(GetPendingJobItemSubset).Where(x => x != null
                    && x.GetStatuses().HasOnly(LantavoProcessingStatuses.Opened
                        | LantavoProcessingStatuses.Scanned | LantavoProcessingStatuses.Queued)).ToArray();
                // only move jobs that are still in the default status, so no jobs already in processing/printing

                var stillUnmodifiableJobs = _pendingJobs.Where(x => !x.GetStatuses().HasOnly(LantavoProcessingStatuses.Opened
                    | LantavoProcessingStatuses.Scanned | LantavoProcessingStatuses.Queued)).ToList();

                // Only jobs whose statuses are all Opened, Scanned or Queued are moved. Ids that
                // are unknown or that belong to jobs already in progress are skipped without an
                // error.
                _pendingJobs.Move(modifiableJobs, value, moveRelative);
                // Moving the jobs that are already processing or printing to index 0 keeps them at
                // the head of the queue, whatever move was just done for the modifiable ones.
                _pendingJobs.Move(stillUnmodifiableJobs, 0, false);
            }
        }

        /// <summary>
        /// Resets to go back to the first job, e.g. after moving jobs upwards in the queue.
        /// </summary>
        public void ResetNextJobItemForPrinter(long printerId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new System.InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

            lock (_syncPendingJobs)
            {
                _pendingJobs.AddOrResetCategory(printerId);
            }
        }

        /// <summary>
        /// Returns the next printable JobItems for the given printer.
        /// </summary>
        public LantavoJobItem GetNextJobItemForPrinter(long printerId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new System.InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));

            LantavoJobItem jobItem = null;
            // The database lock is always taken before the pending-jobs lock. Other paths that
            // take both locks must use the same order to avoid deadlock.
            lock (_syncDatabaseAccess)
            {
                lock (_syncPendingJobs)
                {
                    // A printer with no category yet gets one that starts at the first job, rather
                    // than getting no job.
                    if (!_pendingJobs.ContainsCategory(printerId))
                    {
                        LantavoTracer.TraceWarning("The pending jobs queue did not contain a category for printer {0}. Category will be added now.", printerId);
                        _pendingJobs.AddOrResetCategory(printerId);
                    }
                    LantavoJobItemSubset jobItemSubsetSubset;
                    if (_pendingJobs.TryGetNextForCategory(printerId, out jobItemSubsetSubset))
                    {
                        if (jobItemSubsetSubset != null)
                        {
                            bool updated;
                            // The stored job is switched from waiting to opened while both locks
                            // are held, so two printers cannot take the same job in the same
                            // state.
                            UpdateStoredJobItem(jobItemSubsetSubset.Id, GetNextJobItemForPrinterUpdater, out updated, out jobItem);
                            if (jobItem == null)
                            {
                                LantavoTracer.TraceThisCannotHappen("Got next JobItem for printer {0}, but it was null.", printerId);
                            }
                            else
                            {
                                LantavoTracer.TraceDebug("Got next JobItem for printer {0}. JobID={1}", printerId, jobItem.Id);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceThisCannotHappen("Got next JobItemSubset for printer {0}, but it was null.", printerId);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Could not get next JobItemSubset for printer {0} from pending jobs queue.", printerId);
                    }
                }
            }
            return jobItem;
        }

        private static bool GetNextJobItemForPrinterUpdater(LantavoJobItem jobItem)
        {
            jobItem.SetStatusesOpenedFromWaiting();
            return true;
        }

        /// <summary>
        /// Resets the next JobItems for scan to the first available JobItem.
        /// </summary>
        public void ResetNextJobItemForScan()
        {
            // Scanning uses the fixed category -2 in the same queue as printers, so this id must
            // never be used as a printer id.
            ResetNextJobItemForPrinter(-2L);
        }

        /// <summary>
        /// Retrieves the next JobItem for scan.
        /// </summary>
        public LantavoJobItem RetrieveNextJobItemForScan()
        {
            return GetNextJobItemForPrinter(-2L);
        }

        /// <summary>
        /// Modifies the status of the specified job
        /// </summary>
        /// <param name="jobItemIds">All job ids</param>
        /// <param name="modification">The modification to do.</param>
        ///     <param name="authentication">Authentication for sessionspecific tasks</param>
        public void ModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, LantavoSessionAuthenticationInfo authentication)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!Initialized) throw new System.InvalidOperationException(
                    LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            if (jobItemIds == null) throw new System.ArgumentNullException("jobItemIds");

            switch (modification)
            {
                case LantavoJobItemModification.Pause:
                    SetJobStatusPaused(jobItemIds, true);
                    break;
                case LantavoJobItemModification.Resume:
                    SetJobStatusPaused(jobItemIds, false);
                    break;
                case LantavoJobItemModification.Delete:
                    DeleteJobs(jobItemIds);
                    break;
                case LantavoJobItemModification.RestartAll:
                    RestartJobs(jobItemIds, false, authentication);
                    break;
                case LantavoJobItemModification.RestartNew:
                    RestartJobs(jobItemIds, true, authentication);
                    break;
                case LantavoJobItemModification.RemoveFiles:
                    RemoveJobs(jobItemIds, true);
                    break;
                case LantavoJobItemModification.RemoveFromServer:
                    RemoveJobs(jobItemIds, false);
                    break;
                default:
                    throw new System.ArgumentException(LantavoNewToolsPortable.ExceptionFormat("Invalid modification {0}", modification));
            }
        }

        /// <summary>
        /// Perform a restart of all given job item files.
        /// </summary>
        /// <param name="jobItemIds">A list of job items to reschedule</param>
        /// <param name="onlyNotPrintedItems">If true, only content parts that have not successfully been printed are rescheduled.</param>
        /// <param name="authentication">Authentication for sessionspecific tasks</param>
        private void RestartJobs(IEnumerable<long> jobItemIds, bool onlyNotPrintedItems, LantavoSessionAuthenticationInfo authentication)
        {
            foreach (var jobId in jobItemIds)
            {
                var newJobItem = CreateJobItemStructureFromExisting(jobId, onlyNotPrintedItems);
                foreach (var jobFile in newJobItem.JobFiles)
                {
                    // A restarted copy's scan is marked as already finished, so the duplicate is
                    // not scanned again.
                    if (jobFile.ScanSetting != null) jobFile.ScanSetting.ScanStatus = LantavoProcessingStatuses.ScanningFinished;
                }

                // if all jobObjects within JobFiles were sucessfully already printed, the JobItem will not contain any JobContent at all.
                // in this case the job item is not saved and the user will not see a "new" item within the pending jobs list.
                if (newJobItem.JobFiles.Count > 0) DoStoreSubmittedJobItem(newJobItem, LantavoSubmissionMode.Duplicate, authentication);
            }
        }

        /// <summary>
        /// Sets the paused status of the specified job
        /// </summary>
        /// <returns>Affected and not found IDs from this action.</returns>
        private Tuple<IEnumerable<long>, IEnumerable<long>> SetJobStatusPaused(IEnumerable<long> jobItemIds, bool paused)
        {
            Tuple<IEnumerable<long>, IEnumerable<long>> result;
            if (paused)
            {
                // The delete query runs in a background task that is not awaited. Pausing goes
                // ahead without waiting for its result.
                Task.Run(() =>
                {
                    OnQueryJobItemsDelete(_targetManager.HostPrinter.Id, jobItemIds, LantavoProcessingStatuses.PauseRequested);
                }).WaitNot("LantavoJobManager.SetJobStatusPaused: OnQueryJobItemsDelete");
                result = UpdateStoredJobItems(jobItemIds, SetJobStatusPausedUpdater, true);
            }
            else
            {
                result = UpdateStoredJobItems(jobItemIds, SetJobStatusResumedUpdater, false);
            }
            return result;
        }

        private bool SetJobStatusPausedUpdater(LantavoJobItem jobItem)
        {
            if (jobItem.CanPutOnHold())
            {
                // Only statuses that are Nominal become PauseRequested, and the running print is
                // then cancelled with type Pause.
                jobItem.SetStatuses(LantavoProcessingStatuses.PauseRequested, status => status == LantavoProcessingStatuses.Nominal);
                CancelPrintJob(jobItem, LantavoCancelType.Pause);
                return true;
            }

            return false;
        }

        private static bool SetJobStatusResumedUpdater(LantavoJobItem jobItem)
        {
            if (jobItem.CanResume())
            {
                // Only PauseRequested statuses go back to Nominal. Resuming does not restart the
                // printer itself.
                jobItem.SetStatuses(LantavoProcessingStatuses.Nominal, status => status == LantavoProcessingStatuses.PauseRequested);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Orders the given jobs by last use and builds the list of the oldest jobs to delete
        /// until the total size no longer exceeds the maximum
        /// </summary>
        /// <param name="allItems">all history items</param>
        /// <param name="maxSize">maximum allowed data size</param>
        /// <returns>Oldest job items and items above max extra size limaitation</returns>
        private static IEnumerable<LantavoHistoryQueueItem> ItemsToDeleteBySizeCriteria(IEnumerable<LantavoHistoryQueueItem> allItems,
            long maxSize)
        {
            var itemsToDelete = new List<LantavoHistoryQueueItem>();

            // A maxSize of zero or less turns size-based cleanup off, and the result is empty.
            if (maxSize > 0)
            {
                // need to check size first.
                var totalSize = 0L;
                foreach (var item in allItems) totalSize += item.Size;

                if (totalSize > maxSize)
                {
                    foreach (var item in allItems.OrderBy(x => x.LastUse))
                    {
                        // The check runs before each removal, so items are marked until the total
                        // is below maxSize. A total exactly equal to maxSize still removes one
                        // more item. Example: sizes 4, 3, 3 (oldest first) with maxSize 6 give a
                        // total of 10; marking 4 leaves 6, which is not below 6, so 3 is also
                        // marked and 3 remains.
                        if (totalSize < maxSize) break;
                        // mark older jobs for deletion
                        itemsToDelete.Add(item);
                        totalSize -= item.Size;
                    }
                }
            }
            return itemsToDelete;
        }

        /// <summary>
        /// Orders the given jobs by last use and builds the list of the oldest jobs
        /// exceeding the maximum count
        /// </summary>
        /// <param name="allItems">all history items</param>
        /// <param name="count">maximum allowed count</param>
        /// <returns>Oldest job items and items above max extra count limaitation</returns>
        private static IEnumerable<LantavoHistoryQueueItem> ItemsToDeleteByCountCriteria(IEnumerable<LantavoHistoryQueueItem> allItems,
            int count)
        {
            var itemsToDelete = new List<LantavoHistoryQueueItem>();
            // Example: 10 items with count 7 give itemCount 3, so the three items least recently
            // used are returned. If there are no more items than count, the result is empty.
            var itemCount = allItems.Count() - count;
            if (itemCount > 0)
            {
                var sortedItems = allItems.OrderBy(x => x.LastUse);

                itemsToDelete.AddRange(sortedItems.Take(itemCount));
            }
            return itemsToDelete;
        }

        /// <summary>
        /// Deletes the job with the specified id. If the job could not be found, no error is thrown.
        /// </summary>
        /// <returns>All job item ids that were processed in anyway. If in the future this should be changed to return all modified persistend stored job items
        /// beware: job delete file will still delete all job files even if they are still in the store queue.</returns>
        /// <param name="jobItemIds">Job item ids to delete.</param>
        /// <returns>Affected and not found IDs from this action.</returns>
        private Tuple<IEnumerable<long>, IEnumerable<long>> DeleteJobs(IEnumerable<long> jobItemIds)
        {
            var doDeleteFiles = true;

            var jobItemsForDeletion = new List<LantavoJobItemSubset>();
            var updateResult = UpdateStoredJobItems(jobItemIds, ji => DeleteJobsUpdater(ji, jobItemsForDeletion), null);

            // Item1 holds the ids that were affected, and only these are removed from the queues
            // below. The list is built once and shared by each queue method.
            var modifiedJobs = updateResult.Item1.ToList();
            // Scan jobs give no files for deletion. Files are matched across queues by
            // FileFingerprint, not by reference.
            var jobFilesForDeletion = jobItemsForDeletion.Where(x => !x.JobType.HasFlag(LantavoJobTypes.ScanJob)).SelectMany(y => y.JobFileSubsets).ToList();

            // The order matters because each queue method drops from jobFilesForDeletion every
            // file whose fingerprint is still used in its queue. Only files no pending, history or
            // stored job refers to reach DeleteJobsDeleteFiles.
            if (DeleteJobsPendingJobs(doDeleteFiles, modifiedJobs, jobFilesForDeletion)) InformPendingJobsChange();
            if (DeleteJobsJobHistoryQueue(doDeleteFiles, modifiedJobs, jobFilesForDeletion)) InformFinishedJobsChanged();
            if (DeleteJobsStoredQueue(doDeleteFiles, modifiedJobs, jobFilesForDeletion)) InformStoredJobsChanged();

            if (doDeleteFiles) DeleteJobsDeleteFiles(jobFilesForDeletion);
            
            OnJobItemsDeleted(jobItemsForDeletion);
            return updateResult;
        }

        private static bool DeleteJobsUpdater(LantavoJobItem jobItem, List<LantavoJobItemSubset> deletedJobs)
        {
            // Only visible jobs that are not processing, such as opened, queued, waiting for
            // wastage, paused or in error, are hidden. Their job objects that are not printing or
            // printed are marked Finished.
            if (jobItem.IsVisible && jobItem.GetStatuses().HasOnly(LantavoProcessingStatuses.Opened | LantavoProcessingStatuses.Queued | LantavoProcessingStatuses.WaitingWastage
                | LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Error))
            {
                jobItem.IsVisible = false;
                foreach (
                    var jobObject in
                        jobItem.AllJobObjects().Where(x => x.Status.HasNo(LantavoProcessingStatuses.Printing | LantavoProcessingStatuses.Printed)))
                {
                    jobObject.Status = LantavoProcessingStatuses.Finished;
                }
                // The subset is taken after the statuses change, so listeners see the finished
                // state.
                deletedJobs.Add(new LantavoJobItemSubset(jobItem));
                return true;
            }

            return false;
        }

        private bool DeleteJobsStoredQueue(bool doDeleteFiles, IEnumerable<long> modifiedJobs, List<LantavoJobFileSubset> jobFilesForDeletion)
        {
            var hasChanged = false;
            lock (_syncStoredQueue)
            {
                // Stored jobs that still hold a file keep it from being deleted. Stored entries
                // are matched by job id.
                foreach (var jobItemId in modifiedJobs) hasChanged |= _storedQueue.RemoveAll(x => x.Id == jobItemId) > 0;

                if (doDeleteFiles)
                {
                    var allStoredJobFiles = _storedQueue.SelectMany(x => x.JobFileSubsets);
                    jobFilesForDeletion.RemoveAll(x => allStoredJobFiles.Any(y =>
                        x.FileFingerprint == y.FileFingerprint));
                }
            }
            return hasChanged;
        }

        private bool DeleteJobsPendingJobs(bool doDeleteFiles, IEnumerable<long> modifiedJobs, List<LantavoJobFileSubset> jobFilesForDeletion)
        {
            var hasChanged = false;

            lock (_syncPendingJobs)
            {
                foreach (var jobItemId in modifiedJobs) hasChanged |= _pendingJobs.RemoveAll(x => x.Id == jobItemId) > 0;
                if (doDeleteFiles)
                {
                    var allPendingJobFiles = _pendingJobs.SelectMany(x => x.JobFileSubsets);
                    jobFilesForDeletion.RemoveAll(x => allPendingJobFiles.Any(y =>
                        x.FileFingerprint == y.FileFingerprint));
                }
            }
            return hasChanged;
        }

        private bool DeleteJobsJobHistoryQueue(bool doDeleteFiles, IEnumerable<long> modifiedJobs, List<LantavoJobFileSubset> jobFilesForDeletion)
        {
            var hasChanged = false;
            lock (_syncJobHistoryQueue)
            {
                // History entries are matched by the id of their JobItemSubset.
                foreach (var jobItemId in modifiedJobs) hasChanged |= _jobHistoryQueue.RemoveAll(x => x.JobItemSubset.Id == jobItemId) > 0;

                if (doDeleteFiles)
                {
                    var allHistoryJobFiles = _jobHistoryQueue.SelectMany(x => x.JobItemSubset.JobFileSubsets);
                    jobFilesForDeletion.RemoveAll(x => allHistoryJobFiles.Any(y => x.FileFingerprint == y.FileFingerprint));
                }
            }
            return hasChanged;
        }

        #endregion
    }
}
