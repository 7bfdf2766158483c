/*
 * Removes, cancels and cleans up print jobs in the job manager's pending queue, and keeps that
 * queue in step with printers, settings and client sessions. RemoveJobs looks up each requested
 * job under _syncDatabaseAccess and lets RemoveJobsJobItem either hide the job or finish or
 * hard-cancel it. It then drops the marked jobs from _pendingJobs and adds finished ones to the
 * history queue, raising change notifications only after the locks are released. The
 * CancelPrintJob overloads reduce a job to its distinct target ids and, for each one, notify
 * delete handlers and ask a connected print service to interrupt processing. The event handlers
 * trace exceptions instead of rethrowing, and wherever both locks are held, _syncDatabaseAccess is
 * taken first, then _syncPendingJobs or _syncJobHistoryQueue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Entity.Core;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Persistence;
using De.Lantavo.Printer;

using File = System.IO.File;

namespace De.Lantavo.Server.Logic
{
  public sealed partial class LantavoJobManager : ILantavoJobManager, IDisposable
  {
    /// <summary>
    /// Resolves the stored file paths for the fingerprints of the given job files and deletes them,
    /// shredding them when the history queue setting asks for it.
    /// </summary>
    private void DeleteJobsDeleteFiles(List<LantavoJobFileSubset> jobFilesForDeletion)
    {
      IEnumerable<string> fingerprints = jobFilesForDeletion.Select(x => x.FileFingerprint);
      ICollection<string> pathsToDelete = GetFilePoolFilePathsByFingerprints(fingerprints, true).Values;

      string tempPath = LantavoNewTools.GetTempPath();
      // Only paths whose directory string is exactly the file pool directory or the temp path are
      // deleted; a file in a subfolder, or a path written in another form, is skipped without a
      // trace.
      foreach (string filePathToDelete in pathsToDelete.Where(x =>
        Path.GetDirectoryName(x) == _serverSetting.FilePoolDirectory ||
        Path.GetDirectoryName(x) == tempPath))
      {
        // A missing file is logged and skipped rather than treated as an error, so repeating a
        // deletion is harmless.
        if (!File.Exists(filePathToDelete))
        {
          LantavoTracer.TraceInfo("File already deleted: {0}", filePathToDelete);
          continue;
        }

        try
        {
          LantavoNewTools.SecureOrNormalDeleteFile(filePathToDelete,
            _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
        }
        catch (LantavoOperationFailedException ex)
        {
          // A failed deletion is traced and the loop goes on with the next path; the inner
          // exception is preferred so the trace shows the underlying cause.
          LantavoTracer.TraceExceptionMessageAndType(ex.InnerException ?? ex, "Error deleting file {0}", filePathToDelete);
        }
      }
    }

    /// <summary>
    /// Returns the ids that could not be loaded from storage. Jobs that are found but already
    /// hidden or not removable are only traced and do not appear in the result. For example, ids
    /// {5, 7} where 7 is not stored give {7}.
    /// </summary>
    private IEnumerable<long> RemoveJobs(IEnumerable<long> jobItemIds, bool doDelete)
    {
      List<LantavoJobItem> jobsToArchive = new List<LantavoJobItem>();
      List<long> jobItemIdsToRemoveFromPending = new List<long>();
      List<long> jobIdsNotFound = new List<long>();
      bool pendingJobsChanged = false;
      // Delete query handlers for the host printer are started on a worker task with
      // PrintingFinished as the intended status, before any lock is taken.
      Task.Run(() =>
        OnQueryJobItemsDelete(_targetManager.HostPrinter.Id, jobItemIds,
          LantavoProcessingStatuses.PrintingFinished)).WaitNot("LantavoJobManager.SetJobStatusPaused: OnQueryJobItemsDelete");
      // Lookups, status changes and the pending-list removal all run under _syncDatabaseAccess;
      // the helpers take _syncPendingJobs inside it.
      lock (_syncDatabaseAccess)
      {
        foreach (long jobItemId in jobItemIds)
        {
          LantavoJobItem jobItem = LantavoJobStorage.RetrieveJobItemById(jobItemId);
          if (jobItem != null)
          {
            // The found subset and status outputs are not used here; only the two flags steer the
            // batch.
            RemoveJobsJobItem(doDelete, jobItem, out LantavoJobItemSubset foundSubset, out LantavoProcessingStatuses jobStatus,
              out bool jobToRemoveFromPending,
              out bool jobToAddToHistory);
            if (jobToRemoveFromPending)
              jobItemIdsToRemoveFromPending.Add(jobItem.Id);
            if (jobToAddToHistory)
              jobsToArchive.Add(jobItem);
          }
          else
          {
            jobIdsNotFound.Add(jobItemId);
          }
        }

        // pendingJobsChanged is still false at this point, so the result only reports whether any
        // entry was actually removed.
        pendingJobsChanged = RemoveJobsPendingJobs(jobItemIdsToRemoveFromPending, pendingJobsChanged);
      }

      // Listeners are informed outside the lock, so their handlers cannot block or re-enter the
      // database lock held above.
      if (pendingJobsChanged)
      {
        InformPendingJobsChange();
      }

      bool changed = false;
      lock (_syncDatabaseAccess)
      {
        lock (_syncJobHistoryQueue)
        {
          foreach (LantavoJobItem jobItemToArchive in jobsToArchive)
          {
            // Each archived job is wrapped in a new subset built from the stored item, not from
            // the pending-list entry.
            _jobHistoryQueue.Add(new LantavoHistoryQueueItem(new LantavoJobItemSubset(jobItemToArchive)));
            changed = true;
          }
        }
      }

      if (changed)
      {
        InformFinishedJobsChanged();
      }

      if (jobIdsNotFound.Count != 0)
      {
        LantavoTracer.TraceWarning("Jobs not found. IDs: {0}.", string.Join(", ", jobIdsNotFound));
      }

      return jobIdsNotFound;
    }

    /// <summary>
    /// Handles one job on one of two paths. A deletable job whose statuses are all pending is
    /// hidden or finished in storage. Any other job gets its terminal statuses finished and is
    /// hard-canceled if it is still active. The out flags tell the caller what to do with the
    /// pending list and the history queue.
    /// </summary>
    private void RemoveJobsJobItem(bool doDelete, LantavoJobItem jobItem, out LantavoJobItemSubset foundSubset,
      out LantavoProcessingStatuses jobStatus, out bool jobToRemoveFromPending,
      out bool jobToAddToHistory)
    {
      jobToRemoveFromPending = false;
      jobToAddToHistory = false;

      lock (_syncPendingJobs)
      {
        // The status of the pending-list entry is preferred over the stored one when the job is
        // still pending.
        foundSubset = _pendingJobs.FirstOrDefault(x => x.Id == jobItem.Id);
      }

      jobStatus = foundSubset?.GetStatuses() ?? jobItem.GetStatuses();

      // Hidden jobs and jobs that refuse removal return with both flags false, so RemoveJobs
      // neither removes nor archives them.
      if (!jobItem.IsVisible)
      {
        LantavoTracer.TraceWarning("The job {0} cannot be removed from the queue because it has already been deleted.",
          jobItem.Id);
        return;
      }

      if (!jobItem.CanRemove())
      {
        LantavoTracer.TraceWarning("The job {0} cannot be removed from the queue because its status is {1}.",
          jobItem.Id, jobItem.GetStatuses());
        return;
      }

      if (jobItem.CanDelete() && jobStatus.HasOnly(LantavoProcessingStatuses.PendingMask))
      {
        // With doDelete the job becomes invisible; without it the job stays visible but is still
        // marked as finished below.
        jobItem.IsVisible = !doDelete;

        // Objects flagged for a repeat print from the application keep their status; all other
        // objects are set to PrintingFinished.
        foreach (LantavoJobObject jobObject in jobItem.AllJobObjects()
          .Where(x => x.Status.HasNo(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask)))
        {
          jobObject.Status = LantavoProcessingStatuses.PrintingFinished;
        }

        try
        {
          // A storage failure is traced and rethrown as LantavoStorageException, which leaves
          // RemoveJobs, so the pending-list removal and history steps of the whole batch are not
          // reached.
          LantavoJobStorage.StoreJobItemViaCache(jobItem, true);

          jobToRemoveFromPending = true;

          LantavoTracer.TraceInfo("The job {0} was removed from queue.", jobItem.Id);
        }
        catch (InvalidOperationException ex)
        {
          LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}", jobItem.Id,
            ex.MessageAndType());
          throw new LantavoStorageException(ex);
        }
        catch (UpdateException ex)
        {
          LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}", jobItem.Id,
            ex.MessageAndType());
          throw new LantavoStorageException(ex);
        }

        LantavoTracer.TraceInfo("The job {0} was removed from the queue by setting IsVisible=false.", jobItem.Id);
      }
      else
      {
        // The predicate accepts only Stopped, PrintingError and CanceledByServer, which are
        // replaced by PrintingFinished; other statuses stay as they are.
        jobItem.SetStatuses(LantavoProcessingStatuses.PrintingFinished, status => status switch
        {
          LantavoProcessingStatuses.Stopped => true,
          LantavoProcessingStatuses.PrintingError => true,
          LantavoProcessingStatuses.CanceledByServer => true,
          _ => false
        });

        LantavoProcessingStatuses newStatuses = jobItem.GetStatuses();

        // If any status is still outside the repeat-print mask, the job is active on some target,
        // so it is hard-canceled on every target it uses.
        if (!newStatuses.HasOnly(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask))
        {
          CancelPrintJob(jobItem, LantavoCancelType.Hard);

          LantavoTracer.TraceInfo("The job {0} was canceled by a hard cancel.", jobItem.Id);
        }

        try
        {
          LantavoJobStorage.StoreJobItemViaCache(jobItem, true);

          // Only a job whose statuses now lie fully within the repeat-print mask leaves the
          // pending list and goes to history. A hard-canceled job stays pending here, with only a
          // warning.
          if (newStatuses.HasOnly(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask))
          {
            jobToRemoveFromPending = true;
            jobToAddToHistory = true;

            LantavoTracer.TraceInfo("The job {0} was removed from queue and will be added to history.", jobItem.Id);
          }
          else
          {
            LantavoTracer.TraceWarning("The job {0} was not directly removed from queue due to its status {1}", jobItem.Id,
              newStatuses);
          }
        }
        catch (InvalidOperationException ex)
        {
          LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}", jobItem.Id,
            ex.MessageAndType());
          throw new LantavoStorageException(ex);
        }
        catch (UpdateException ex)
        {
          LantavoTracer.TraceWarning("The job {0} could not be removed from queue due to {1}", jobItem.Id,
            ex.MessageAndType());
          throw new LantavoStorageException(ex);
        }
      }
    }

    /// <summary>
    /// Removes every entry with each given id, repeating the search so duplicates are removed as
    /// well; a duplicate is traced as an impossible state. Returns true if the incoming flag was
    /// true or anything was removed.
    /// </summary>
    private bool RemoveJobsPendingJobs(List<long> jobItemIdsToRemoveFromPending, bool pendingJobsChanged)
    {
      lock (_syncPendingJobs)
      {
        foreach (long jobItemId in jobItemIdsToRemoveFromPending)
        {
          LantavoJobItemSubset foundSubset = _pendingJobs.FirstOrDefault(x => x.Id == jobItemId);

          while (foundSubset != null)
          {
            _pendingJobs.Remove(foundSubset);
            pendingJobsChanged = true;

            foundSubset = _pendingJobs.FirstOrDefault(x => x.Id == jobItemId);
            if (foundSubset != null)
            {
              LantavoTracer.TraceThisCannotHappen("More then one job was in the pending queue with id {0}.", jobItemId);
            }
          }
        }
      }

      return pendingJobsChanged;
    }

    /// <summary>
    /// Collects the target ids used by the job's area subsets and forwards them to the id-based
    /// overload.
    /// </summary>
    private void CancelPrintJob(LantavoJobItemSubset jobItemSubset, LantavoCancelType cancelType)
    {
      IEnumerable<long> usedTargetIds = jobItemSubset.AllJobAreaSubsets().Select(x => x.UsedTargetId);
      CancelPrintJob(jobItemSubset.Id, usedTargetIds, cancelType);
    }

    /// <summary>
    /// Same as the subset overload, but reads the target ids from the stored job item's areas.
    /// </summary>
    private void CancelPrintJob(LantavoJobItem jobItem, LantavoCancelType cancelType)
    {
      IEnumerable<long> usedTargetIds = jobItem.AllJobAreas().Select(x => x.UsedTargetId);
      CancelPrintJob(jobItem.Id, usedTargetIds, cancelType);
    }

    /// <summary>
    /// Each distinct target is handled once; areas on targets 3, 3 and 8 give two iterations. Only
    /// a Hard cancel has PrintingFinished as its intended status; every other type, including
    /// unknown values, maps to Stopped.
    /// </summary>
    private void CancelPrintJob(long jobItemId, IEnumerable<long> targetIdsUsedInJob, LantavoCancelType cancelType)
    {
      foreach (long targetId in targetIdsUsedInJob.Distinct().ToList())
      {
        LantavoProcessingStatuses intendedStatus;
        switch (cancelType)
        {
          case LantavoCancelType.Soft:
            intendedStatus = LantavoProcessingStatuses.Stopped;
            break;
          case LantavoCancelType.Hard:
            intendedStatus = LantavoProcessingStatuses.PrintingFinished;
            break;
          case LantavoCancelType.ControlQueueSoft:
            intendedStatus = LantavoProcessingStatuses.Stopped;
            break;
          case LantavoCancelType.ControlQueueHard:
            intendedStatus = LantavoProcessingStatuses.Stopped;
            break;
          case LantavoCancelType.ProcessNonUrgentJobsDeactivated:
            intendedStatus = LantavoProcessingStatuses.Stopped;
            break;
          default:
            intendedStatus = LantavoProcessingStatuses.Stopped;
            break;
        }

        Task.Run(() => OnQueryJobItemsDelete(targetId, jobItemId, intendedStatus))
          .WaitNot("LantavoJobManager.CancelPrintJob: OnQueryJobItemsDelete");
        Guid? connectedPrintService = _targetManager.GetAvailablePrintServiceForPrinter(targetId);
        // The interrupt request is sent only when a print service is available for the target. An
        // InvalidOperationException from the callback is traced, and the loop moves on to the next
        // target.
        if (connectedPrintService != null)
        {
          try
          {
            _callbackManager.Execute(connectedPrintService.Value,
              service =>
                service.OnServiceInterruptPrintJobProcessing(new LantavoPrintJobInterruptedEventArgs(jobItemId,
                  cancelType)));
          }
          catch (InvalidOperationException ex)
          {
            LantavoTracer.TraceExceptionMessageAndType(ex);
          }
        }
      }
    }

    /// <summary>
    /// Returns the first pending entry with the id, or null. These lookups take no lock of their
    /// own.
    /// </summary>
    private LantavoJobItemSubset GetPendingJobItemSubset(long jobItemId)
    {
      return _pendingJobs.FirstOrDefault(ji => ji.Id == jobItemId);
    }

    private LantavoJobFileSubset GetPendingJobFileSubset(long jobFileId)
    {
      // Searches the file subsets of all pending jobs and returns the first match, or null.
      return _pendingJobs.SelectMany(ji => ji.JobFileSubsets.Where(jo => jo.Id == jobFileId)).FirstOrDefault();
    }

    private LantavoJobObjectSubset GetPendingJobObjectSubset(long jobObjectId)
    {
      return _pendingJobs.SelectMany(ji => ji.AllJobObjectSubsets().Where(jo => jo.Id == jobObjectId)).FirstOrDefault();
    }

    /// <summary>
    /// Reacts to any change of the pending list. It informs clients, raises the event and stores
    /// the new order first. For removals, it deletes the jobs when shredding is on and archives
    /// them otherwise. It then trims the job cache; any exception is traced so that the change
    /// raising this event is not disturbed.
    /// </summary>
    private void PendingJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      try
      {
        InformPendingJobsChange();
        OnPendingJobsCollectionChanged(e);
        StorePendingJobsOrder();

        long[] jobIdsChangedInPendingList = null;
        if (e.Action == NotifyCollectionChangedAction.Remove)
        {
          LantavoJobItemSubset[] removedJobsSubset = e.OldItems.OfType<LantavoJobItemSubset>().ToArray();
          jobIdsChangedInPendingList = removedJobsSubset.Select(ji => ji.Id).ToArray();

          if (_serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding)
          {
            DeleteJobs(jobIdsChangedInPendingList);
          }
          else
          {
            AddFinishedJobsToHistoryQueue(removedJobsSubset);
          }
        }

        // Offline servers keep cached items for every id still in the stored queue, the pending
        // list or the history, and drop only unchanged others. Online, an empty pending list drops
        // all unchanged items, while a removal drops just the removed ids. Other changes leave the
        // cache alone.
        if (LantavoNewToolsPortable.IsOffline(_serverType))
        {
          LantavoJobStorage.RemoveJobItemsFromCache(_storedQueue
            .Union(_pendingJobs)
            .Union(_jobHistoryQueue.Select(x => x.JobItemSubset))
            .Select(x => x.Id)
            .Distinct()
            .ToArray(), limitToUnchanged: true);
        }
        else if (!_pendingJobs.Any())
        {
          LantavoJobStorage.RemoveJobItemsFromCache(idsToKeep: null, limitToUnchanged: true);
        }
        else if (jobIdsChangedInPendingList != null)
        {
          LantavoJobStorage.RemoveJobItemsFromCache(jobIdsChangedInPendingList);
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Copies the paused flag into the dynamic server settings, pushes all queue changes to every
    /// client and raises the event. When non-urgent processing is switched off, it also cancels
    /// running non-urgent jobs.
    /// </summary>
    private void HandlePendingJobsQueueStatusChanged()
    {
      _serverSetting.ServerSettingDynamic.IsJobManagerPaused =
        _pendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Paused);
      _sessionManager.AddChangeInfoToAllClients(LantavoChanges.AllQueueChanges);
      OnPendingJobsQueueStatusChanged();

      if (_pendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.ProcessNonUrgentJobsDeactivated))
        StopProcessingNonUrgentJob();
    }

    private void StopProcessingNonUrgentJob()
    {
      foreach (LantavoJobItemSubset ji in RetrievePendingJobs())
      {
        // Important jobs are never canceled here; other jobs are canceled only if some object is
        // ready, waiting, interrupted or already printing.
        if (ji.JobPriority == LantavoPendingJobPriority.Important) continue;

        if (ji.AllJobObjectSubsets().Any(x => NeedsCancel(x.Status)))
          CancelPrintJob(ji, LantavoCancelType.ProcessNonUrgentJobsDeactivated);
      }
    }

    private static bool NeedsCancel(LantavoProcessingStatuses status)
    {
      return status.HasAny(LantavoProcessingStatuses.ReadyForPrint | LantavoProcessingStatuses.AllWaitingReasons |
                           LantavoProcessingStatuses.Interrupted | LantavoProcessingStatuses.PrintingStarted);
    }

    /// <summary>
    /// Ignored after disposal, before initialization or without event data. Under _syncPendingJobs,
    /// it drops the target's category when the target still resolves as a printer, then recomputes
    /// waiting reasons for every job that is not stopped.
    /// </summary>
    private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
    {
      try
      {
        if (_disposed) return;
        if (!Initialized) return;
        if (e == null) return;

        int count = 0;
        lock (_syncPendingJobs)
        {
          if (_pendingJobs.ContainsCategory(e.TargetId) && _targetManager.GetPrinterById(e.TargetId) != null)
          {
            _pendingJobs.RemoveCategory(e.TargetId);
          }

          // The printer is null when the target is not an installed printer; that null is passed
          // on to AdjustWaitingReasons.
          LantavoInstalledPrinter printer = _targetManager.GetTarget(e.TargetId) as LantavoInstalledPrinter;
          foreach (LantavoJobItemSubset jobItemSubset in _pendingJobs.Where(x =>
            x.GetStatuses().HasNo(LantavoProcessingStatuses.Stopped)))
          {
            count += AdjustWaitingReasons(jobItemSubset, printer, e.ChangeType, e.TargetId);
          }
        }

        // Notifications are raised only if some waiting reason actually changed, and only after
        // the lock is released.
        if (count > 0)
        {
          InformPendingJobsChange();
          OnPendingJobsQueueStatusChanged();
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void HostPrinterSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Only the two maximum image length properties lead to a waiting-reason update; without
          // a host printer nothing changes.
          case nameof(LantavoHostPrinterSetting.MaximumImageLength):
          case nameof(LantavoHostPrinterSetting.MaximumImageLengthBehavior):
            int count = 0;
            LantavoInstalledPrinter hostPrinter = _targetManager.HostPrinter;
            if (hostPrinter != null)
            {
              lock (_syncPendingJobs)
              {
                foreach (LantavoJobItemSubset js in _pendingJobs)
                {
                  count += AdjustWaitingReasons(js, hostPrinter, LantavoTargetChangeTypes.MaxLengthSettingChanged,
                    hostPrinter.Id);
                }
              }
            }

            if (count > 0)
            {
              InformPendingJobsChange();
              OnPendingJobsQueueStatusChanged();
            }

            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void SessionManager_ClientLogOff(object sender, LantavoClientLogOnOffEventArgs e)
    {
      try
      {
        if (_disposed) return;
        if (!Initialized) return;
        if (e == null) return;

        // Every job opened by the client that logged off is reverted before sessions and
        // authentication waits are re-evaluated.
        foreach (long jobItemId in _openingClientIdByJobId.GetKeys(e.ClientId))
        {
          UndoOpenJobItem(jobItemId, e.ClientType);
        }

        RegisterSessionInfos();
        AdjustWaitingForUserAuthenticationForAllPendingJobs();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void SessionManager_ClientLogOn(object sender, LantavoClientLogOnOffEventArgs e)
    {
      try
      {
        RegisterSessionInfos();
        AdjustWaitingForUserAuthenticationForAllPendingJobs();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// The stored job is reverted only for clients that are not the administration desktop app. The
    /// opening-client entry is removed in every case.
    /// </summary>
    public void UndoOpenJobItem(long jobItemId, LantavoClientTypes clientType)
    {
      Task.Run(() =>
      {
        if (!clientType.HasFlag(LantavoClientTypes.AdministrationDesktopApp))
        {
          UpdateStoredJobItem(jobItemId, UndoOpenJobItemUpdater, out _, out LantavoJobItem _, adjustNext: true);
        }

        _openingClientIdByJobId.TryRemove(jobItemId, out Guid _);
      }).WaitNot("LantavoJobManager.UndoOpenJobItem");
    }

    /// <summary>
    /// Jobs with any waiting reason or a secure printing mode go back to waiting, others to paused.
    /// For example, no waiting reasons and SecurePrintingMode None gives paused. Always returns
    /// true.
    /// </summary>
    private static bool UndoOpenJobItemUpdater(LantavoJobItem jobItem)
    {
      if (jobItem.GetWaitingReasons() != LantavoWaitingReasons.None || jobItem.SecurePrintingMode != LantavoSecurePrintingMode.None)
      {
        jobItem.SetStatusesWaitingFromOpened();
      }
      else
      {
        jobItem.SetStatusesPausedFromOpened();
      }

      return true;
    }

    private void NotifyHostPrinterQueueStatusChanged()
    {
      LantavoInstalledPrinter printer = _targetManager.HostPrinter;
      if (printer != null)
      {
        // The state info is deep-cloned, and only the copy is changed before it is handed to the
        // target manager.
        LantavoPrinterStateInfo psi = ((LantavoPrinterInfo) printer).PrinterStateInfo.DeepClone();
        if (psi != null)
        {
          LantavoPrinterStatePrinterSpecificOpenApi openApi = psi.PrinterSpecific.PrinterStatePrinterSpecificOpenApi;
          // Without the open API section the cloned state is still pushed, unchanged; QueueActive
          // is true exactly when the pending queue is not paused.
          if (openApi != null)
          {
            openApi.ServerStatus.QueueActive =
              !PendingJobsQueueStatus.HasFlag(LantavoPendingJobsQueueStatus.Paused);
          }
          _targetManager.UpdatePrinterStateInfo(psi, printer.Id);
        }
        else
        {
          LantavoTracer.TraceError(
            "Unable to clone the PrinterStateInfo. Printer state was not properly set."
          );
        }
      }
    }
  }
}
