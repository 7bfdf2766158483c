/*
 * Keeps the in-memory pending-jobs queue and stored (forward) queue in step with job items
 * persisted through LantavoJobStorage, and holds the helpers that work on those queues. A storage
 * update runs under _syncDatabaseAccess and then rebuilds the job's pending subset under
 * _syncPendingJobs. That rebuild either drops Store/Forward jobs from the pending queue, leaves
 * the queue untouched in offline mode, or replaces or includes a fresh subset; the subset is then
 * removed again if it is finished, saved for recall and announced. The job-boy part listens for
 * new authentications on job-initiator sessions so that waiting reasons are recomputed. The
 * remaining helpers decide whether a pending job fits a printer, persist the pending order as an
 * XML id list, and resolve the concrete media and print mode of a job area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using System.Xml.Linq;

namespace De.Lantavo.Server.Logic
{
    public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
    {
        #region Job Boy Logic

        /// <summary>
        /// Job Boy helping authentications of <see cref="LantavoJob"/>s to find out, if the pending ones can be processed or not.
        /// </summary>
        private void RegisterSessionInfos()
        {
            // The session snapshot is taken before the lock, and the registered set is then diffed
            // against it in both directions.
            ICollection<LantavoSessionInfo> interestingSessions = _sessionManager.GetClientsByType(LantavoClientTypes.ClientJobInitiator);
            // The lock lets concurrent calls diff and change the registered set without
            // interleaving, so a session is never subscribed twice.
            lock (_registeredSessionInfos)
            {
                // ToList fixes the list of new sessions before the loop adds to
                // _registeredSessionInfos, which the Contains check reads.
                var sessionsNotRegisteredYet = interestingSessions.Where(x => !_registeredSessionInfos.Contains(x))
                                                                  .ToList();
                foreach (LantavoSessionInfo sessionInfo in sessionsNotRegisteredYet)
                {
                    // Adding and subscribing happen together, so each registered session carries
                    // exactly one handler. The cast throws InvalidCastException if Authentications
                    // does not implement INotifyCollectionChanged.
                    _registeredSessionInfos.Add(sessionInfo);
                    ((INotifyCollectionChanged)sessionInfo.Authentications).CollectionChanged += SessionInfo_Authentications_CollectionChanged;

                }

                // ToList is required here because the loop removes from _registeredSessionInfos,
                // and enumerating it lazily while it changes would throw.
                var sessionsNotExistingAnymore = _registeredSessionInfos.Where(x => !interestingSessions.Contains(x))
                                                                        .ToList();
                foreach (LantavoSessionInfo sessionInfo in sessionsNotExistingAnymore)
                {
                    // Unsubscribing on removal stops sessions that are gone from triggering
                    // recomputation and releases the handler reference they held.
                    _registeredSessionInfos.Remove(sessionInfo);
                    ((INotifyCollectionChanged)sessionInfo.Authentications).CollectionChanged -= SessionInfo_Authentications_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Runs on whichever thread changes the session's Authentications collection. The sender is
        /// ignored.
        /// </summary>
        private void SessionInfo_Authentications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Exceptions are traced and swallowed so that a failed recomputation never reaches the
            // code that added the authentication.
            try
            {
                // We only react on additions
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // Every pending job is re-evaluated, not only jobs tied to the sending
                    // session. Removals, replacements and resets do nothing.
                    AdjustWaitingForUserAuthenticationForAllPendingJobs();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion

        #region Job Queue Job Handling

        /// <summary>
        /// Decides whether a pending job may be handed to the given printer. Queue blocking, the
        /// immediate-only mode, waiting reasons and area targeting all have to agree.
        /// </summary>
        private bool IsJobForPrinter(LantavoJobItemSubset jobItemSubset, long printerId)
        {
            bool eligible = false;
            // For printerId -2L only the scan check applies. Queue status, waiting reasons and
            // targeting are not consulted on this path.
            if (printerId == -2L)
            {
                eligible = true;
                return eligible && IsScanJob(jobItemSubset);
            }
            else
            {
                // OutputJobsBlocked is tested first, so it wins when both it and
                // OutputImmediateJobsOnly are set.
                if (((LantavoPendingJobsQueueStatus)PendingJobsQueueStatus).HasFlag(LantavoPendingJobsQueueStatus.OutputJobsBlocked))
                {
                    eligible = false;
                }
                else if (((LantavoPendingJobsQueueStatus)PendingJobsQueueStatus).HasFlag(LantavoPendingJobsQueueStatus.OutputImmediateJobsOnly))
                {
                    eligible = jobItemSubset.JobPriority == LantavoPendingJobPriority.Immediate;
                }
                else
                {
                    eligible = true;
                }
            }

            // Example: the queue is in immediate-only mode, the job priority is Immediate, the job
            // has no waiting reason and one object targets this printer, so the result is true.
            // Any one failing condition gives false.
            return 
                eligible
                && jobItemSubset.GetWaitingReasons() == LantavoWaitingReasons.NoWaitingReason
                && ClusterJobTargeting_IsJobForPrinter(jobItemSubset, printerId);
        }

        private static bool IsScanJob(LantavoJobItemSubset jobItemSubset)
        {
            // A job counts as a scan job as soon as any one of its files has ScanStatus
            // WaitingForDevice.
            return jobItemSubset.JobFileSubsets.Any(x => x.ScanStatus == LantavoProcessingStatuses.WaitingForDevice);
        }

        private static bool ClusterJobTargeting_IsJobForPrinter(LantavoJobItemSubset jobItemSubset, long printerId)
        {
            // Walks file, page, area, panel and object. Only areas whose TargetId matches the
            // printer are followed. The result is true if at least one object there is
            // WaitingForDevice with no waiting reason, and Any stops at the first such object.
            return jobItemSubset.JobFileSubsets
                                .SelectMany(jf => jf.JobPageSubsets
                                                    .SelectMany(jp => jp.JobAreaSubsets
                                                                        .Where(ja => IsMatchingTargetId(ja.TargetId, printerId))
                                                                        .SelectMany(ja => ja.JobPanelSubsets.SelectMany(jq => jq.JobObjectSubsets.Where(jo => jo.Status == LantavoProcessingStatuses.WaitingForDevice && jo.WaitingReason == LantavoWaitingReasons.NoWaitingReason))
                                                    )))
                                .Any();
        }

        #endregion

        #region Helper Methods

        #region Update Stored Jobs


        /// <summary>
        /// Item1 holds the updated ids and Item2 the ids storage could not find. Ids whose update
        /// function returned false appear in neither list. A null adjustNextAfterUpdatePending
        /// leaves the pending queue untouched; any value refreshes it for each successful update.
        /// </summary>
        private Tuple<IEnumerable<long>, IEnumerable<long>> UpdateStoredJobItems(IEnumerable<long> jobItemIds, Func<LantavoJobItem, bool> updateFunction, bool? adjustNextAfterUpdatePending)
        {
            List<long> updatedJobItemIds = new List<long>();
            List<long> notFoundJobItemIds = new List<long>();
            Func<bool, bool> informPending;
            bool adjustNext;
            if (adjustNextAfterUpdatePending.HasValue)
            {
                // With a value, the pending subset is rebuilt exactly when the update function
                // reported success.
                informPending = ok => ok;
                adjustNext = adjustNextAfterUpdatePending.Value;
            }
            else
            {
                // Without a value, the updatePending predicate always refuses, so only storage is
                // changed.
                informPending = ok => false;
                adjustNext = false;
            }

            bool atLeastOnePendingJobUpdated = false;
            foreach (long jobItemId in jobItemIds)
            {
                bool updateResult;
                LantavoJobItem jobItem;
                // Passes false for per-item notification so that a batch raises at most one
                // pending-change event after the loop. The database predicate writes only
                // successful updates.
                UpdateStoredJobItem(jobItemId, updateFunction, out updateResult, out jobItem, (ji, ok) => ok, informPending, false, adjustNext);
                // A null job item means storage found no job for this id.
                if (jobItem == null)
                {
                    notFoundJobItemIds.Add(jobItemId);
                }
                else if (updateResult)
                {
                    updatedJobItemIds.Add(jobItemId);
                    if (adjustNextAfterUpdatePending.HasValue)
                    {
                        // The flag is set only when a pending refresh actually happened, which
                        // keeps the notification below in line with real queue changes.
                        atLeastOnePendingJobUpdated = true;
                    }
                }
            }

            // One notification for the whole batch, however many items changed.
            if (atLeastOnePendingJobUpdated)
            {
                InformPendingJobsChange();
            }

            if (notFoundJobItemIds.Count > 0)
            {
                // Example: if ids 5 and 9 are missing, the trace reads "Jobs not found. IDs: 5,
                // 9."
                LantavoTracer.TraceWarning("Jobs not found. IDs: {0}.", string.Join(", ", notFoundJobItemIds));
            }

            return new Tuple<IEnumerable<long>, IEnumerable<long>>(updatedJobItemIds, notFoundJobItemIds);
        }

        /// <summary>
        /// Maps the three-state doUpdateDatabase onto a predicate. Null writes only when
        /// updateFunction returned true, true always writes, and false never writes. The pending
        /// subset is rebuilt whenever the update returned true.
        /// </summary>
        private void UpdateStoredJobItem(long jobItemId, Func<LantavoJobItem, bool> updateFunction, out bool updateResult, out LantavoJobItem jobItem, bool? doUpdateDatabase = null, bool informPending = true, bool adjustNext = false)
        {
            Func<LantavoJobItem, bool, bool> updateDatabase;
            if (!doUpdateDatabase.HasValue)
                updateDatabase = (ji, ok) => ok;
            else if (doUpdateDatabase.Value)
                updateDatabase = (ji, ok) => true;
            else
                updateDatabase = (ji, ok) => false;

            UpdateStoredJobItem(jobItemId, updateFunction, out updateResult, out jobItem, updateDatabase, ok => ok, informPending, adjustNext);
        }

        private void UpdateStoredJobItem<TResult>(long jobItemId, Func<LantavoJobItem, TResult> updateFunction, out TResult updateResult, out LantavoJobItem jobItem, Func<LantavoJobItem, TResult, bool> updateDatabase, Func<TResult, bool> updatePending, bool informPending, bool adjustNext)
        {
            // The storage update and the pending rebuild share one lock, so another caller using
            // _syncDatabaseAccess cannot slip in between them. _syncPendingJobs is taken inside
            // this lock, never the other way round here.
            lock (_syncDatabaseAccess)
            {
                LantavoJobStorage.UpdateJobItemById<TResult>(jobItemId, updateFunction, updateDatabase, true, out jobItem, out updateResult);
                // The pending subset is rebuilt only for a found item whose result the
                // updatePending predicate accepts.
                if (jobItem != null && updatePending(updateResult))
                {
                    UpdatePendingJobItemSubset(jobItem, informPending, adjustNext);
                }
            }
        }

        /// <summary>
        /// A null adjustNext only stores the item. Any value also refreshes both the pending and
        /// the stored queue and raises their notifications.
        /// </summary>
        private void StoreJobItemViaCache(LantavoJobItem jobItem, bool doUpdateDatabase, bool? adjustNext)
        {
            lock (_syncDatabaseAccess)
            {
                try
                {
                    // EF and storage InvalidOperationException and UpdateException are wrapped
                    // into LantavoStorageException, so callers only need to handle the one
                    // storage exception type.
                    LantavoJobStorage.StoreJobItemViaCache(jobItem, doUpdateDatabase);
                }
                catch (InvalidOperationException ex)
                {
                    throw new LantavoStorageException(ex);
                }
                catch (System.Data.Entity.Core.UpdateException ex)
                {
                    throw new LantavoStorageException(ex);
                }

                // A storage exception is thrown before this point, so the queues are not touched
                // when storing fails.
                if (adjustNext.HasValue)
                {
                    // The pending refresh removes a Forward job from the pending queue, and the
                    // stored refresh then adds or replaces it in the stored queue. Together they
                    // move it from one queue to the other.
                    UpdatePendingJobItemSubset(jobItem, true, adjustNext.Value);
                    UpdateStoredJobItemSubset(jobItem, true);
                }
            }
        }

        // Needed when we cancel an entire job ("procratination" does not work in this case! because e.g. there could be a user dialog waiting.
        private LantavoJobItemSubset UpdatePendingJobItemSubset(LantavoJobItem jobItem, bool informPending, bool adjustNext)
        {
            // Null input gives null, as do the Store/Forward and offline paths. Callers must not
            // expect a subset in those cases.
            if (jobItem == null)
            {
                return null;
            }

            // Store and Forward jobs never stay in the pending queue. Any entry with the same id
            // is removed and the method returns null.
            if (jobItem.JobType.HasAny(LantavoJobTypes.Store | LantavoJobTypes.Forward))
            {
                lock (_syncPendingJobs)
                {
                    // A forward job can only be waiting. That is why we will remove it when it is changed to any other state information.
                    LantavoJobItemSubset pendingJobItemSubset = _pendingJobs.FirstOrDefault(x => x.Id == jobItem.Id);
                    if (pendingJobItemSubset != null)
                    {
                        _pendingJobs.Remove(pendingJobItemSubset);
                        // The notification fires only if an entry was actually removed.
                        if (informPending)
                        {
                            InformPendingJobsChange();
                        }
                    }
                }

                return null;
            }

            // In offline mode the pending queue is left untouched: the job stays in the storage's
            // cache, which drops only unchanged items outside the stored queue.
            if (_serverType.IsOffline())
            {
                LantavoJobStorage.RemoveJobItemsFromCache(_storedQueue.Select(x => x.Id), true);
                // Offline mode returns before the subset is built, so nothing is saved for recall.
                return null;
            }

            // The subset and its waiting reasons are built before taking _syncPendingJobs, which
            // keeps that lock short.
            LantavoJobItemSubset jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);

            lock (_syncPendingJobs)
            {
                // A negative index means the job is not queued yet. A job already queued keeps its
                // position.
                int indexOfExistingJobItemSubset = _pendingJobs.IndexOf(GetPendingJobItemSubset(jobItem.Id));
                if (indexOfExistingJobItemSubset >= 0)
                {
                    // adjustNext chooses between the indexer and Replace. Both put the new subset
                    // at the same index.
                    if (adjustNext)
                    {
                        _pendingJobs[indexOfExistingJobItemSubset] = jobItemSubset;
                    }
                    else
                    {
                        _pendingJobs.Replace(indexOfExistingJobItemSubset, jobItemSubset);
                    }
                }
                else
                {
                    // Jobs not yet pending go through Include with true.
                    _pendingJobs.Include(jobItemSubset, true);
                }
                // A job that is already finished is removed right after insertion, so finished
                // jobs do not stay in the queue.
                RemoveJobFromPendingQueueIfNotPending(jobItemSubset);
            }

            // Runs outside the lock and saves the subset even when it was just dropped from the
            // queue.
            SaveJobForRecall(jobItemSubset);

            if (informPending)
            {
                InformPendingJobsChange();
            }

            return jobItemSubset;
        }

        /// <summary>
        /// Upserts Forward jobs into the stored queue by id. Jobs without the Forward flag,
        /// including Store-only ones, return null and change nothing.
        /// </summary>
        private LantavoJobItemSubset UpdateStoredJobItemSubset(LantavoJobItem jobItem, bool informStored)
        {
            if (jobItem == null)
            {
                return null;
            }

            if (!jobItem.JobType.HasFlag(LantavoJobTypes.Forward))
            {
                return null;
            }

            LantavoJobItemSubset jobItemSubset = CreateJobItemSubsetAndAdjustWaitingReasons(jobItem);

            lock (_syncStoredQueue)
            {
                LantavoJobItemSubset existingJobItemSubset = _storedQueue.FirstOrDefault(x => x.Id == jobItem.Id);
                if (existingJobItemSubset == null)
                {
                    _storedQueue.Add(jobItemSubset);
                }
                else
                {
                    // Replaces the entry in place, so the stored queue keeps its order.
                    _storedQueue[_storedQueue.IndexOf(existingJobItemSubset)] = jobItemSubset;
                }
            }

            // Notifies whenever informStored is set, even if the new subset equals the old one.
            if (informStored)
            {
                InformStoredJobsChanged();
            }

            return jobItemSubset;
        }
        #endregion

        #region Update Pening Jobs

        /// <summary>
        /// The lock covers both the lookup and the update, so the subset cannot leave the queue in
        /// between. The nested lock in the overload re-enters the same monitor. Returns null when
        /// the file is not pending.
        /// </summary>
        private LantavoJobFileSubset UpdatePendingJobFileSubset(long jobFileId, Action<LantavoJobFileSubset> updateAction)
        {
            lock (_syncPendingJobs)
            {
                LantavoJobFileSubset jobFileSubset = GetPendingJobFileSubset(jobFileId);
                UpdatePendingJobFileSubset(jobFileSubset, updateAction);
                return jobFileSubset;
            }
        }

        private void UpdatePendingJobFileSubset(LantavoJobFileSubset jobFileSubset, Action<LantavoJobFileSubset> updateAction)
        {
            // Null means nothing to update, and no notification is raised.
            if (jobFileSubset != null)
            {
                lock (_syncPendingJobs)
                {
                    updateAction(jobFileSubset);
                    // After the change the owning job is dropped if all its statuses are now
                    // final.
                    RemoveJobFromPendingQueueIfNotPending(jobFileSubset.JobItemSubset);
                }
                // The notification is raised outside the inner lock, although the long-id overload
                // still holds it at this point.
                InformPendingJobsChange();
            }
        }

        /// <summary>
        /// Same pattern as the file variant, for a single job object.
        /// </summary>
        private LantavoJobObjectSubset UpdatePendingJobObjectSubset(long jobObjectId, Action<LantavoJobObjectSubset> updateAction)
        {
            lock (_syncPendingJobs)
            {
                LantavoJobObjectSubset jobObjectSubset = GetPendingJobObjectSubset(jobObjectId);
                UpdatePendingJobObjectSubset(jobObjectSubset, updateAction);
                return jobObjectSubset;
            }
        }

        private void UpdatePendingJobObjectSubset(LantavoJobObjectSubset jobObjectSubset, Action<LantavoJobObjectSubset> updateAction)
        {
            if (jobObjectSubset != null)
            {
                lock (_syncPendingJobs)
                {
                    updateAction(jobObjectSubset);
                    // Climbs from the object through panel, area, page and file to its job item,
                    // which is the unit kept in the queue.
                    RemoveJobFromPendingQueueIfNotPending(jobObjectSubset.JobPanelSubset.JobAreaSubset.JobPageSubset.JobFileSubset.JobItemSubset);
                }
                InformPendingJobsChange();
            }
        }

        /// <summary>
        /// Does not lock by itself; every caller here already holds _syncPendingJobs.
        /// </summary>
        private void RemoveJobFromPendingQueueIfNotPending(LantavoJobItemSubset jobItemSubset)
        {
            // HasOnly means every status is one of the three final ones. Example:
            // Completed|ErrorCanceled is removed, while Completed|WaitingForDevice stays.
            if (jobItemSubset.GetStatuses().HasOnly(LantavoProcessingStatuses.ErrorCanceled | LantavoProcessingStatuses.Completed | LantavoProcessingStatuses.CompletedOutput))
            {
                _pendingJobs.Remove(jobItemSubset);
            }
        }
        #endregion Update Pening Jobs

        #region Store and retrieve pending jobs order

        /// <summary>
        /// Stores the order of jobs currently displayed in job queue at the current station
        /// </summary>
        private void StorePendingJobsOrder()
        {
            // Only SerializationException is caught. Directory and other I/O errors reach the
            // caller.
            try
            {
                // If the folder is not found (it may have been deleted), then it will be re-created.
                string jobDataDirectory = _serverSetting.JobDataDirectory;
                LantavoNewTools.CheckOrCreateDirectory(jobDataDirectory);

                // This file name must match the one in RetrievePendingJobsOrder, or the saved
                // order will never be read back.
                string pendingJobsOrderFname = "pendingJobsOrder.xml";

                string fullPath = Path.Combine(jobDataDirectory, pendingJobsOrderFname);
                lock (_syncPendingJobs)
                {
                    // If we call this right at the time the _pendingJobs is being deinitialized then we get null. In such a case we won't save the order we just skip storing it.
                    if (_pendingJobs != null)
                    {
                        // Ids are taken in queue order, and that order is what gets persisted.
                        var idList = _pendingJobs.Select(x => x.Id).ToList();
                        // Serialization happens while _syncPendingJobs is held, so the file
                        // matches one consistent state of the queue.
                        LantavoXmlManager.SerializeInto(fullPath, idList);
                    }
                }
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceWarning("The pending jobs id list could not be saved to disc.");
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Returns the saved ids in order, or null when the file is missing or cannot be
        /// deserialized. Callers must treat null as meaning no saved order.
        /// </summary>
        private List<long> RetrievePendingJobsOrder()
        {
            try
            {
                // If the folder is not found (it may have been deleted), then it will be re-created.
                string jobDataDirectory = _serverSetting.JobDataDirectory;
                // The directory is created even on this read path, before the existence check.
                LantavoNewTools.CheckOrCreateDirectory(jobDataDirectory);

                string pendingJobsOrderFname = "pendingJobsOrder.xml";
                string fullPath = Path.Combine(jobDataDirectory, pendingJobsOrderFname);
                if (File.Exists(fullPath))
                {
                    var idList = LantavoXmlManager.DeserializeFrom<List<long>>(fullPath);
                    return idList;
                }
                return null;
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceWarning("The pending jobs id list could not be retrieved from the disc.");
                LantavoTracer.TraceException(ex);
                return null;
            }
        }
        #endregion Store and retrieve pending jobs order

        #region Nested / Unrefactored

        /// <summary> Resolves the print mode and medium identifier. </summary>
        /// <param name="jobArea"> The job area. </param>
        /// <param name="mediaInfoSubsets"> The media information subsets. </param>
        /// <exception cref="ArgumentNullException">
        ///   jobArea
        ///   or
        ///   mediaInfoSubsets
        /// </exception>
        private static void ResolveMediaAndPrintModeIdentifier(LantavoJobArea jobArea, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            if (jobArea == null)
            {
                throw new ArgumentNullException("jobArea");
            }
            if (mediaInfoSubsets == null)
            {
                throw new ArgumentNullException("mediaInfoSubsets");
            }

            // A non-Default tag type means the job names its media by tag, so a real medium must
            // be chosen. A Default tag type copies the requested identifiers directly.
            if (jobArea.MediaIdentifier.TagType != LantavoTagType.Default)
            {
                LantavoMediaInfoSubset mediaInfo = null;

                // search list of matchings
                IEnumerable<LantavoMediaInfoSubset> filteredMediaInfoSubsets = ResolveMediaAndPrintModeIdentifierCreateFilteredMediaInfoSubsets(jobArea, mediaInfoSubsets);

                // first find loaded media
                mediaInfo = filteredMediaInfoSubsets.FirstOrDefault(x => x.IsLoaded);

                // if no loaded media, try unloaded
                if (mediaInfo == null)
                {
                    // A loaded medium is preferred; otherwise the first matching unloaded one is
                    // used.
                    mediaInfo = filteredMediaInfoSubsets.FirstOrDefault();
                }

                // if we found something, set it in the job
                if (mediaInfo != null)
                {
                    jobArea.UsedMediaIdentifier.MediaGroupId = mediaInfo.Identifier.MediaGroupId;
                    jobArea.UsedMediaIdentifier.MediaId = mediaInfo.Identifier.MediaId;
                    jobArea.UsedMediaIdentifier.ColorantType = mediaInfo.Identifier.ColorantType;

                    // The filter already guarantees at least one print mode with this tag, so
                    // Single throws only when several match.
                    LantavoPrintModeIdentifier printModeIdentifier = mediaInfo.PrintModeSubsets.Single(x => x.Identifier.TagId == jobArea.PrintModeIdentifier.TagId && x.Identifier.TagType == jobArea.PrintModeIdentifier.TagType).Identifier;
                    jobArea.UsedPrintModeIdentifier.PrintModeId = printModeIdentifier.PrintModeId;
                    jobArea.UsedPrintModeIdentifier.PrintModeVersionId = printModeIdentifier.PrintModeVersionId;
                }
                else
                {
                    LantavoTracer.TraceError("No real medium found.");
                    // This is reached when no candidate matches, including every tag type other
                    // than Catalog and User, whose filtered list is empty.
                    throw new InvalidOperationException("Can't identify a real media for processing");
                }
            }
            else
            {
                jobArea.UsedMediaIdentifier.MediaGroupId = jobArea.MediaIdentifier.MediaGroupId;
                jobArea.UsedMediaIdentifier.MediaId = jobArea.MediaIdentifier.MediaId;
                jobArea.UsedMediaIdentifier.MediaVersionId = jobArea.MediaIdentifier.MediaVersionId;
                jobArea.UsedMediaIdentifier.ColorantType = jobArea.MediaIdentifier.ColorantType;
                jobArea.UsedPrintModeIdentifier.PrintModeId = jobArea.PrintModeIdentifier.PrintModeId;
                jobArea.UsedPrintModeIdentifier.PrintModeVersionId = jobArea.PrintModeIdentifier.PrintModeVersionId;

                // A PrintModeId of -1 takes the concrete print mode from the media matching
                // UsedMediaIdentifier, looked up by tag.
                if (jobArea.PrintModeIdentifier.PrintModeId == -1)
                {
                    LantavoPrintModeIdentifier printModeIdentifier =
                        mediaInfoSubsets.FirstOrDefault(x => x.Identifier.IsSameMedia(jobArea.UsedMediaIdentifier))
                            .PrintModeSubsets.Single(
                                x =>
                                x.Identifier.TagId == jobArea.PrintModeIdentifier.TagId &&
                                x.Identifier.TagType == jobArea.PrintModeIdentifier.TagType).Identifier;
                    jobArea.UsedPrintModeIdentifier.PrintModeId = printModeIdentifier.PrintModeId;
                    jobArea.UsedPrintModeIdentifier.PrintModeVersionId = printModeIdentifier.PrintModeVersionId;
                }
            }
        }

        /// <summary>
        /// Returns an empty list for tag types other than Catalog and User. The result is a lazy
        /// query that the caller enumerates up to twice.
        /// </summary>
        private static IEnumerable<LantavoMediaInfoSubset> ResolveMediaAndPrintModeIdentifierCreateFilteredMediaInfoSubsets(LantavoJobArea jobArea, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            IEnumerable<LantavoMediaInfoSubset> filteredMediaInfoSubsets = new List<LantavoMediaInfoSubset>();

            switch (jobArea.MediaIdentifier.TagType)
            {
                case LantavoTagType.Catalog:
                    // Catalog matches SystemTagIds and User matches UserTagIds. Both also require
                    // MediaId > -1 and a print mode with the job's tag id and tag type.
                    filteredMediaInfoSubsets = mediaInfoSubsets.Where(
                        x =>
                        x.SystemTagIds.Contains(jobArea.MediaIdentifier.TagId) && x.Identifier.MediaId > -1L &&
                        x.PrintModeSubsets.Any(
                            y =>
                            y.Identifier.TagId == jobArea.PrintModeIdentifier.TagId &&
                            y.Identifier.TagType == jobArea.PrintModeIdentifier.TagType));
                    break;
                case LantavoTagType.User:
                    filteredMediaInfoSubsets = mediaInfoSubsets.Where(
                        x =>
                        x.UserTagIds.Contains(jobArea.MediaIdentifier.TagId) && x.Identifier.MediaId > -1L &&
                        x.PrintModeSubsets.Any(
                            y =>
                            y.Identifier.TagId == jobArea.PrintModeIdentifier.TagId &&
                            y.Identifier.TagType == jobArea.PrintModeIdentifier.TagType));
                    break;
            }
            return filteredMediaInfoSubsets;
        }
        #endregion

        #endregion
    }
}
