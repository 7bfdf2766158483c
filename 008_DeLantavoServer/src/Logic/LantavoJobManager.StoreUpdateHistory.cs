/*
 * Stores submitted jobs, applies status, scan, progress and cost updates from job processing, and
 * manages the history of finished jobs, including its purge rules and the jobs kept for recall. A
 * submitted job is stored through the cache three times, with its statuses moved between passes,
 * and is then dropped from _openingClientIdByJobId. Status and scan updates write to
 * LantavoJobStorage and mirror the change into the in-memory pending subsets under
 * _syncDatabaseAccess. Finished pending jobs flow into _jobHistoryQueue, and the purge candidates
 * computed from the history settings are deleted, except jobs held in _jobsForRecall. Every change
 * to the finished jobs clears the cached clone and notifies all clients.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region Methods (66)

        /// <summary>
        /// Prepares and stores a submitted job. Each job object's waiting reason is reset, the user
        /// is set for client-created jobs, and then, unless the job ticket debug directory exists,
        /// targets and media are resolved and the job is stored in three passes. The flag pairs for
        /// database and queue are false/false, true/null and false/true, and the statuses are set
        /// before the second and third passes. The opening-client entry is removed whichever branch
        /// runs.
        /// </summary>
        private void DoStoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication)
        {
            //Clear all waiting reasons.
            foreach (var jobObject in jobItem.AllJobObjects())
            {
                // Assigning 0 clears every waiting reason flag at once, so no hold from an earlier
                // submission carries over.
                jobObject.WaitingReason = 0;
            }

            // Only jobs whose creator type has neither the Server nor the WebToPrint flag get the
            // session's user, and authentication may be null here.
            if (!jobItem.JobCreatorType.HasAny(LantavoClientTypes.Server | LantavoClientTypes.WebToPrint))
            {
                SetCurrentUserToJobItem(jobItem, authentication);
            }

            // When the debug directory exists, the job is only written as debug info: none of the
            // target resolution, status changes or storage below runs for it.
            bool skipConsolidating = Directory.Exists(_serverSetting.JobTicketDebugDirectory);
            if (skipConsolidating)
            {
                SaveJobTicketDebugInfo(jobItem);
            }
            else
            {

                // Captured before any store so IdChangedMessage can report when storing gave the
                // job a different Id.
                long initialId = jobItem.Id;

                foreach (LantavoJobArea jobArea in jobItem.AllJobAreas())
                {
                    // UsedTargetId is set from TargetId first, because the media lookup and
                    // identifier resolution that follow read UsedTargetId.
                    jobArea.UsedTargetId = jobArea.TargetId;
                    IEnumerable<LantavoMediaInfoSubset> targetMedia = _mediaManager.GetMediaInfoSubsetsByTargetId(jobArea.UsedTargetId);
                    ResolveMediaAndPrintModeIdentifier(jobArea, targetMedia);
                }

                // Local time. SaveJobForRecall compares LastSubmittedAt to keep the newest job per
                // job type.
                jobItem.LastSubmittedAt = DateTime.Now;

                // This switch runs before the admin-role check below, so the priority and the
                // UsableForLaterPrint flag always follow the mode the caller passed, even if it is
                // overridden afterwards.
                switch (submissionMode)
                {
                    case LantavoSubmissionMode.WaitingFromStart:
                        jobItem.JobPriority = LantavoPendingJobPriority.High;
                        break;
                    case LantavoSubmissionMode.StoreForLaterUse:
                        jobItem.JobType |= LantavoJobTypes.UsableForLaterPrint;
                        break;
                }

                // The statuses are taken to opened before the first store. The switches below then
                // move them from opened to waiting or paused.
                jobItem.SetStatusesOpenedFromWaiting();

                //Check admin role.
                if (authentication?.User != null &&
                    authentication.User.Roles.Select(x => x.DisplayName).Contains(
                    _serverSetting.SystemSetting.RoleToForceSubmitPaused))
                {
                    // A user with the configured role always gets paused statuses in the switches
                    // below, and the consolidation steps run as for any mode other than
                    // StoreForLaterUse, even if the caller asked for WaitingFromStart.
                    submissionMode = LantavoSubmissionMode.SubmitButKeepPaused;
                }

                // Appended to each trace line; it yields an empty string unless the Id differs
                // from initialId, for example " (Id before storing: 42)" when a job that started
                // as 42 now has another Id.
                String IdChangedMessage()
                {
                    //If JobPackager has consolidated the whole job and flushed oo cache, a new ID could have been assigned.
                    return jobItem.Id != initialId ? $" (Id before storing: {initialId})" : "";
                }//IdChangedMessage

                // The providers are set on the whole job tree before consolidation and storage,
                // which run on the objects below the job item.
                jobItem.SetProvidersRecursively(_providers);

                // Jobs kept for later use are stored without consolidating their panels here or
                // their objects further below.
                if (submissionMode != LantavoSubmissionMode.StoreForLaterUse)
                {
                    jobItem.ConsolidateJobPanels(LantavoJobStorage.Providers?.TargetProvider, false);
                }

                bool updateDatabase = false;
                bool? updateQueue = false;
                StoreJobItemViaCache(jobItem, updateDatabase, updateQueue);
                // Each trace passes updateQueue != null as the UpdateQueue argument, so that
                // position in the log shows whether the flag was non-null rather than its value.
                LantavoTracer.TraceInfo("1st StoreJobItemViaCache done. ID={0} UpdateDatabase={1} UpdateQueue={2}" + IdChangedMessage(), jobItem.Id, updateDatabase, updateQueue != null);

                // Waiting modes move the opened statuses to waiting, and the paused-submit and
                // store-for-later modes move them to paused. Any other mode is only traced as an
                // error, so the statuses stay opened for the second store.
                switch (submissionMode)
                {
                    case LantavoSubmissionMode.WaitingFromStart:
                    case LantavoSubmissionMode.WaitingFromPrinting:
                        jobItem.SetStatusesWaitingFromOpened();
                        break;
                    case LantavoSubmissionMode.SubmitButKeepPaused:
                    case LantavoSubmissionMode.StoreForLaterUse:
                        jobItem.SetStatusesPausedFromOpened();
                        break;
                    default:
                        LantavoTracer.TraceError("Unexpected SubmissionMode {0}.", submissionMode);
                        break;
                }
                //After print statuses set, see LantavoCurrentStatus
                jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();

                updateDatabase = true;
                updateQueue = null;
                // The second pass writes to the database, with updateQueue null, after the
                // statuses have been moved out of opened.
                StoreJobItemViaCache(jobItem, updateDatabase, updateQueue);
                LantavoTracer.TraceInfo("2nd StoreJobItemViaCache done. ID={0} UpdateDatabase={1} UpdateQueue={2}" + IdChangedMessage(), jobItem.Id, updateDatabase, updateQueue != null);

                if (submissionMode != LantavoSubmissionMode.StoreForLaterUse)
                {
                    jobItem.ConsolidateJobObjects();
                }

                // The same transitions are applied again after ConsolidateJobObjects, so the third
                // store, with updateQueue set to true, gets the statuses for the objects as they
                // are after consolidation.
                switch (submissionMode)
                {
                    case LantavoSubmissionMode.WaitingFromStart:
                    case LantavoSubmissionMode.WaitingFromPrinting:
                        jobItem.SetStatusesWaitingFromOpened();
                        break;
                    case LantavoSubmissionMode.SubmitButKeepPaused:
                    case LantavoSubmissionMode.StoreForLaterUse:
                        jobItem.SetStatusesPausedFromOpened();
                        break;
                    default:
                        LantavoTracer.TraceError("Unexpected SubmissionMode {0}.", submissionMode);
                        break;
                }
                //After print statuses set, see LantavoCurrentStatus
                jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();

                updateDatabase = false;
                updateQueue = true;
                // Final pass with updateDatabase false and updateQueue true, following the
                // database pass.
                StoreJobItemViaCache(jobItem, updateDatabase, updateQueue);
                LantavoTracer.TraceInfo("3rd StoreJobItemViaCache done. ID={0} UpdateDatabase={1} UpdateQueue={2}" + IdChangedMessage(), jobItem.Id, updateDatabase, updateQueue != null);
            }

            // The entry is removed under the Id the job has after storing, and on the debug path
            // as well.
            _openingClientIdByJobId.TryRemove(jobItem.Id, out _);
        }

        /// <summary>
        /// Used by client during preview edition.
        /// </summary>
        public void StoreClosedJobItem(LantavoJobItem jobItem)
        {
            // Checks run in order: disposed, then not initialized, then a null job, so a disposed
            // manager throws ObjectDisposedException even for a null argument.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            // The statuses go from opened to waiting, and the job is stored with both flags false,
            // as in the first pass of a submission.
            jobItem.SetStatusesWaitingFromOpened();
            StoreJobItemViaCache(jobItem, false, false);
            LantavoTracer.TraceInfo("StoreClosedJobItem done. ID={0}", jobItem.Id);
        }

        public void UpdateJobObjectProgress(long jobObjectId, double progress)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // Only the in-memory pending object subset gets the new progress. Nothing is written
            // to storage, and _syncDatabaseAccess is not taken.
            UpdatePendingJobObjectSubset(
                        jobObjectId,
                        x =>
                        {
                            x.UpdateOverallProgress(progress);
                        });
        }

        public void UpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // Storage and the in-memory subset are both updated by DoUpdateJobObjectStatus, which
            // takes _syncDatabaseAccess itself.
            DoUpdateJobObjectStatus(jobObjectId, status, finishedAt);
        }

        public void UpdateJobObjectStatus(long jobObjectId, Tuple<LantavoProcessingStatuses, DateTime?> statusTuple)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // A null tuple is ignored without error after the disposed and initialization checks.
            if (statusTuple != null)
            {
                DoUpdateJobObjectStatus(jobObjectId, statusTuple.Item1, statusTuple.Item2);
            }
        }

        private void UpdateJobObjectStatus(IEnumerable<Tuple<long/*jobObjectId*/, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (statusChanges != null && statusChanges.Any())
            {
                // The whole batch runs under one hold of _syncDatabaseAccess.
                // DoUpdateJobObjectStatus locks the same object again, which a Monitor allows on
                // the owning thread.
                lock (_syncDatabaseAccess)
                {
                    foreach (Tuple<long/*jobObjectId*/, Tuple<LantavoProcessingStatuses, DateTime?>> statusTuple in statusChanges)
                    {
                        // Entries whose inner tuple is null are skipped, while the other entries
                        // of the batch are still applied.
                        if (statusTuple.Item2 != null)   //If error, disregard.
                        {
                            DoUpdateJobObjectStatus(statusTuple.Item1, statusTuple.Item2.Item1, statusTuple.Item2.Item2);
                        }
                    }
                }
            }
        }

        public void UpdateJobObjectStatusAddToCollection(IEnumerable<Tuple<long/*jobObjectId*/, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges)
        {
            // The batch is only added to _updateJobObjectStatusReceivedItems here, with no
            // disposed or initialization check and no status change applied by this call.
            _updateJobObjectStatusReceivedItems.Add(statusChanges);
        }

        public void UpdateScanStatus(long jobFileId, LantavoProcessingStatuses status)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            DateTime? finishedAt = null;
            // finishedAt gets the current local time only when HasOnly accepts the status against
            // the post-scan, pre-scan and validated flags. Otherwise null is passed on, and the
            // subset keeps its earlier ScanFinishedAt.
            if (status.HasOnly(LantavoProcessingStatuses.HasPostScanProcessed | LantavoProcessingStatuses.HasPreScanProcessed | LantavoProcessingStatuses.IsValidated))
            {
                finishedAt = DateTime.Now;
            }
            DoUpdateScanStatus(jobFileId, status, finishedAt);
        }

        private void DoUpdateScanStatus(long jobFileId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            // Storage is written first and the pending file subset second, both under the same
            // lock, so other holders of _syncDatabaseAccess never see one updated without the
            // other.
            lock (_syncDatabaseAccess)
            {
                LantavoJobStorage.UpdateScanStatus(jobFileId, status, finishedAt);
                UpdatePendingJobFileSubset(
                        jobFileId,
                        x =>
                        {
                            x.ScanStatus = status;
                            // A null finishedAt leaves the stored finish time of the subset as it
                            // was and only replaces the scan status.
                            if (finishedAt != null)
                            {
                                x.ScanFinishedAt = finishedAt;
                            }
                        });
            }
        }

        public void UpdateScanFileSize(long jobFileId, long fileSize)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            lock (_syncDatabaseAccess)
            {
                // Only storage is updated. No pending file subset gets the new size.
                LantavoJobStorage.UpdateScanFileSize(jobFileId, fileSize);
            }
        }

        public void UpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            lock (_syncDatabaseAccess)
            {
                // Only storage is updated. The pending subsets are left as they are.
                LantavoJobStorage.UpdateCostTrackingData(jobObjectId, costTrackingData);
            }
        }
        private void DoUpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            lock (_syncDatabaseAccess)
            {
                // The print status is written to storage only when the status has at least one of
                // the initiating, sending, sent or printed flags. Other statuses change the
                // in-memory subset alone.
                if (status.HasAny(LantavoProcessingStatuses.Initiating |
                                  LantavoProcessingStatuses.IsSentToPrinting |
                                  LantavoProcessingStatuses.IsSendingToPrinting |
                                  LantavoProcessingStatuses.IsPrinted))
                {
                    LantavoJobStorage.UpdatePrintStatus(jobObjectId, status, finishedAt);
                }

                UpdatePendingJobObjectSubset(
                        jobObjectId,
                        x =>
                        {
                            x.Status = status;
                            // A finish time marks the object as done. The progress is then set to
                            // 0.0 along with FinishedAt, while a null finishedAt leaves both as
                            // they were.
                            if (finishedAt != null)
                            {
                                x.FinishedAt = finishedAt;
                                x.UpdateOverallProgress(0.0);
                            }
                        });
            }
        }
        private void InitializeJobHistoryQueue(Collection<LantavoJobItem> historyJobItems)
        {
            lock (_syncJobHistoryQueue)
            {
                // Null entries are skipped. Each job is wrapped in a subset, so the queue holds
                // LantavoJobItemSubset copies rather than the loaded job items.
                for (int count = 0; count < historyJobItems.Count; count++)
                {
                    LantavoJobItem jobItem = historyJobItems[count];
                    if (jobItem != null)
                    {
                        _jobHistoryQueue.Add(new LantavoHistoryQueueItem(new LantavoJobItemSubset(jobItem)));
                    }
                }
            }

            // Runs after the queue lock is released, since it takes _syncClonedAllFinishedJobs and
            // then notifies every client.
            InformFinishedJobsChanged();
        }

        private void InformFinishedJobsChanged()
        {
            lock (_syncClonedAllFinishedJobs)
            {
                // The cached clone is dropped before clients are told, so a request prompted by
                // the notice does not find the earlier copy.
                _clonedAllFinishedJobs = null;
            }

            _sessionManager.AddChangeInfoToAllClients(LantavoChanges.FinishedJobs);
        }

        /// <summary>
        /// Refreshes History Queue, Cache and servers queue.
        /// </summary>
        /// <param name="removedPendingJobItemSubsets">List of pendingJobItems to add to history queue.</param>
        private void AddFinishedJobsToHistoryQueue(IEnumerable<LantavoJobItemSubset> removedPendingJobItemSubsets)
        {
            bool somethingChanged = false;

            //single jobs
            List<LantavoHistoryQueueItem> newHistoryItems = new List<LantavoHistoryQueueItem>();
            // Null subsets are dropped. Only jobs whose statuses pass HasOnly against the
            // self-deleted, user-deleted and printed flags move to the history, and the rest are
            // not added.
            IEnumerable<LantavoJobItemSubset> pendingJobsWithAllStatusesFinished = removedPendingJobItemSubsets.Where(
                                                                x => x != null && x.GetStatuses().HasOnly(
                                                                    LantavoProcessingStatuses.SelfDeleted |
                                                                    LantavoProcessingStatuses.UserDeleted |
                                                                    LantavoProcessingStatuses.IsPrinted));
            foreach (LantavoJobItemSubset item in pendingJobsWithAllStatusesFinished)
            {
                LantavoHistoryQueueItem newHistoryQueueItem = new LantavoHistoryQueueItem(item);
                lock (_syncJobHistoryQueue)
                {
                    // A job of the history that is stored again (a refused open, an undo) passes the
                    // pending queue once more; it stays listed once.
                    if (_jobHistoryQueue.Any(x => x.JobItemSubset.Id == item.Id))
                    {
                        continue;
                    }
                    _jobHistoryQueue.Add(newHistoryQueueItem);
                }
                somethingChanged = true;
                // Called outside the history lock. It takes _syncJobsForRecall on its own, so the
                // two locks are never held together here.
                SaveJobForRecall(item);
            }

            // From here on, the list holds only the purge candidates computed from the history
            // settings, which may include jobs added just above.
            newHistoryItems.AddRange(CalculateHistoryQueueItemsToDelete());

            //Remove jobs that are needed for recall
            lock (_syncJobsForRecall)
            {
                // A job held in _jobsForRecall is never deleted by this purge, even when a rule
                // such as secure file shredding selects every history item.
                newHistoryItems.RemoveAll(x => _jobsForRecall.Values.Any(y => y.Id == x.JobItemSubset.Id));
            }

            if (newHistoryItems.Count > 0)
            {
                // Distinct is needed because several rules can select the same item. With
                // shredding on and a job count limit, an over-limit job appears twice in the
                // candidate list.
                DeleteJobs(newHistoryItems.Select(x => x.JobItemSubset.Id).Distinct());
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                InformFinishedJobsChanged();
            }
        }

        private void SaveJobForRecall(LantavoJobItemSubset jobItemSubset)
        {
            lock (_syncJobsForRecall)
            {
                // Only Designer-created jobs with the Rerunable or PermanentJob flag are kept. The
                // key is the full JobType value, so each distinct flag combination keeps one job.
                if (jobItemSubset.JobCreatorType.HasFlag(LantavoClientTypes.Designer) && jobItemSubset.JobType.HasAny(LantavoJobTypes.Rerunable | LantavoJobTypes.PermanentJob))
                {
                    if (_jobsForRecall.TryGetValue(jobItemSubset.JobType, out LantavoJobItemSubset alreadyStoredJob))
                    {
                        // The newer submission wins. With a stored job submitted at time 10 and an
                        // incoming one at time 12, the stored one is replaced, and an equal time
                        // keeps the stored job.
                        if (alreadyStoredJob.LastSubmittedAt < jobItemSubset.LastSubmittedAt)
                        {
                            _jobsForRecall[jobItemSubset.JobType] = jobItemSubset;
                        }
                    }
                    else
                    {
                        _jobsForRecall[jobItemSubset.JobType] = jobItemSubset;
                    }
                }
            }//lock
        }

        /// <summary>
        /// Purges the history by the current settings without adding new jobs. It follows the same
        /// steps as the second half of AddFinishedJobsToHistoryQueue, including the protection of
        /// recall jobs.
        /// </summary>
        private void CheckAndDeleteHistoryQueueItems()
        {
            bool somethingChanged = false;
            List<LantavoHistoryQueueItem> itemToDelete = new List<LantavoHistoryQueueItem>();
            itemToDelete.AddRange(CalculateHistoryQueueItemsToDelete());
            //Remove jobs that are needed for recall
            lock (_syncJobsForRecall)
            {
                itemToDelete.RemoveAll(x => _jobsForRecall.Values.Any(y => y.Id == x.JobItemSubset.Id));
            }
            if (itemToDelete.Count > 0)
            {
                DeleteJobs(itemToDelete.Select(x => x.JobItemSubset.Id).Distinct());
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                InformFinishedJobsChanged();
            }
        }

        private void CheckAndDeleteStoredJobItems()
        {
            bool somethingChanged = false;
            List<LantavoJobItemSubset> itemToDelete = new List<LantavoJobItemSubset>();

            // The stored jobs are copied under _syncStoredQueue, and DeleteJobs runs after the
            // lock is released.
            lock (_syncStoredQueue)
            {
                // Shredding deletes every stored job. With shredding off, nothing is deleted here
                // and no stored-jobs notice is sent.
                if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
                {
                    itemToDelete.AddRange(_storedQueue);
                }
            }

            if (itemToDelete.Count > 0)
            {
                DeleteJobs(itemToDelete.Select(x => x.Id).Distinct());
                somethingChanged = true;
            }

            if (somethingChanged)
            {
                InformStoredJobsChanged();
            }
        }

        /// <summary>
        /// Collects purge candidates from the history queue without removing them from it. Each
        /// enabled rule appends its own selection, so the result can contain the same item more
        /// than once, and callers pass only distinct Ids to DeleteJobs.
        /// </summary>
        private IEnumerable<LantavoHistoryQueueItem> CalculateHistoryQueueItemsToDelete()
        {
            List<LantavoHistoryQueueItem> itemToDelete = new List<LantavoHistoryQueueItem>();

            lock (_syncJobHistoryQueue)
            {
                //delete immediately if option says so.
                if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
                {
                    // With shredding on, every history item is a candidate, whatever the other
                    // rules select.
                    itemToDelete.AddRange(_jobHistoryQueue);
                }

                if (_serverSetting.SystemSetting.HistoryQueueSetting.PurgeByJobCountEnabled)
                {
                    IEnumerable<LantavoHistoryQueueItem> queueToDeleteForMaximumNumberOfJobs =
                        ItemsToDeleteByCountCriteria(
                            _jobHistoryQueue,
                            _serverSetting.SystemSetting.HistoryQueueSetting.MaximumNumberOfJobs);
                    itemToDelete.AddRange(queueToDeleteForMaximumNumberOfJobs);
                }

                //0 means the history should not be kept
                if (_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize == 0)
                {
                    itemToDelete.AddRange(_jobHistoryQueue);
                }
                else if (_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize > 0)
                {
                    // Converting to long before multiplying keeps the product from overflowing
                    // int: QueueSize 2 gives 2 * 1024 * 1024 * 1024 = 2147483648 bytes, one more
                    // than int.MaxValue.
                    long queueSizeBytes = Convert.ToInt64(_serverSetting.SystemSetting.HistoryQueueSetting.QueueSize) * 1024 * 1024 * 1024;
                    IEnumerable<LantavoHistoryQueueItem> queueToDeleteFroQueueSize = ItemsToDeleteBySizeCriteria(_jobHistoryQueue, queueSizeBytes);

                    itemToDelete.AddRange(queueToDeleteFroQueueSize);
                }
            }

            return itemToDelete;
        }

        private void UserAccountingManager_SettingChanged(object sender, EventArgs e)
        {
            // Exceptions are traced and not rethrown, so a failure here does not propagate to
            // whatever raised SettingChanged.
            try
            {
                AdjustWaitingForInsecurePrintForAllPendingJobs();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HistoryQueueSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change runs all three checks in this order. An exception in one skips
            // the ones after it and is only traced.
            try
            {
                CheckAndDeleteHistoryQueueItems();
                CheckAndDeleteStoredJobItems();
                CheckStoredJobsQuota();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Release all pending jobs that have been submitted with or present in jobItemIds and the LantavoSecurePrintingMode.User.
        /// </summary>
        /// <param name="securityToken">uniquely identifies the session</param>
        /// <param name="jobItemIds">The jobs that will be released</param>
        public void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            // A null or empty Id list returns before _syncPendingJobs is taken, so no notification
            // is sent.
            if (jobItemIds == null || !jobItemIds.Any())
            {
                return;
            }

            int nrOfUnholdedPrintingObjects = 0;
            lock (_syncPendingJobs)
            {
                // A job is released only if it uses user secure printing, its token equals
                // securityToken by string equality, and its Id is in jobItemIds. Ids that match no
                // pending job are ignored.
                var selectedJobs = _pendingJobs.Where(
                        x => x.SecurePrintingMode == LantavoSecurePrintingMode.User &&
                             x.SecurePrintingToken == securityToken &&
                             jobItemIds.Contains(x.Id)
                        );

                foreach (LantavoJobItemSubset job in selectedJobs)
                {
                    // Flattens the file, page, area and panel levels into one list of job objects
                    // for the job.
                    var jobs = job.JobFileSubsets
                        .SelectMany(jf =>
                            jf.JobPageSubsets
                                .SelectMany(jp =>
                                    jp.JobAreaSubsets
                                        .SelectMany(ja =>
                                            ja.JobPanelSubsets
                                                .SelectMany(jq => jq.JobObjectSubsets)
                                        )
                                )
                        )
                        .ToList();

                    // The count is taken before clearing. A job with three objects, two of them
                    // holding, adds 2, and all three are then cleared, which is a no-op for the
                    // one without the flag.
                    nrOfUnholdedPrintingObjects += jobs.Count(jobObject => jobObject.WaitingReason.HasFlag(LantavoWaitingReasons.HoldPrinting));

                    // Only the HoldPrinting bit is removed. Any other waiting reasons on the
                    // object stay set.
                    jobs.ForEach(jobObject => { jobObject.WaitingReason &= ~LantavoWaitingReasons.HoldPrinting; });
                }
            }
            // The notifications run after the lock is released, and only when at least one object
            // actually had the hold.
            if (nrOfUnholdedPrintingObjects > 0)
            {
                InformPendingJobsChange();
                OnPendingJobsQueueStatusChanged();
                OnPendingJobsWaitingReasonsChanged();
            }
        }

        public void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (!Initialized)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, GetType().FullName));
            }

            if (jobItemIds == null || !jobItemIds.Any())
            {
                return;
            }

            // Each job is loaded from storage rather than taken from the pending queue. Ids with
            // no stored job are skipped.
            lock (_syncDatabaseAccess)
            {
                foreach (long jobItemId in jobItemIds)
                {
                    LantavoJobItem jobItem = LantavoJobStorage.RetrieveJobItemById(jobItemId);
                    if (jobItem != null)
                    {
                        foreach (LantavoJobArea jobArea in jobItem.AllJobAreas())
                        {
                            // Every area of the job gets IgnoreWastage set to true and
                            // ImageEnhancement set to -1 before the job is stored back.
                            jobArea.IgnoreWastage = true;
                            jobArea.ImageEnhancement = -1;
                        }

                        try
                        {
                            // Storage failures are wrapped in LantavoStorageException. An exception
                            // here stops the loop, leaving earlier jobs stored and later ones
                            // untouched, and the pending subsets are not updated.
                            LantavoJobStorage.StoreJobItemViaCache(jobItem, true);
                        }
                        catch (InvalidOperationException ex)
                        {
                            throw new LantavoStorageException(ex);
                        }
                        catch (System.Data.Entity.Core.UpdateException ex)
                        {
                            throw new LantavoStorageException(ex);
                        }
                    }
                }
            }

            // The pending subsets are updated after all stores have succeeded, and the clients are
            // notified only when that update reports a count above zero.
            if (ReleaseJobHoldWithWastageUpdateSupbets(jobItemIds) > 0)
            {
                InformPendingJobsChange();
                OnPendingJobsQueueStatusChanged();
                OnPendingJobsWaitingReasonsChanged();
            }
        }

        #endregion Methods
    }
}
