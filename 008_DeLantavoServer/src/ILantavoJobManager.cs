using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Defines an interface to communicate with the job data management.
    /// </summary>
    public interface ILantavoJobManager
    {
        #region Members

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        bool Initialized { get; }

        /// <summary>
        /// Gets or sets the pending jobs queue status.
        /// </summary>
        /// <value>The pending jobs queue status.</value>
        LantavoPendingJobsQueueStatus PendingJobsQueueStatus { get; set; }

        /// <summary>
        /// Returns a locked and cloned version of the current pilot job collection, as this might be accessed by multiple threads.
        /// </summary>
        ICollection<LantavoJobItemSubset> ClonedPendingJobs { get; }

        /// <summary>
        /// Returns a locked and cloned version of all finished jobs, as this might be access by multiple threads.
        /// </summary>
        ICollection<LantavoJobItemSubset> ClonedAllFinishedJobs { get; }

        /// <summary>
        /// Returns all stored jobs as a clone.
        /// </summary>
        ICollection<LantavoJobItemSubset> ClonedStoredJobs { get; }

        /// <summary>
        /// Returns a value indicating whether the pending queue is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if the pending queue is initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsPendingQueueInitialized { get; }

        /// <summary>
        /// Returns a value indicating whether the stored queue is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if the stored queue is initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsStoredQueueInitialized { get; }

        /// <summary>
        /// Returns a value indicating whether the history queue is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if the history queue is initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsHistoryQueueInitialized { get; }

        #endregion Members

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        // Events

        /// <summary>
        /// Occurs when the pilot job collection has been changed by adding, deleting or moving entries.
        /// </summary>
        event EventHandler<NotifyCollectionChangedEventArgs> PendingJobsCollectionChanged;

        /// <summary>
        /// Occurs when the pilot job queue status has been changed.
        /// </summary>
        event EventHandler<EventArgs> PendingJobsQueueStatusChanged;

        /// <summary>
        /// Occurs when the pilot jobs have been changed.
        /// </summary>
        event EventHandler<EventArgs> PendingJobsChanged;

        /// <summary>
        /// Occurs when the pilot jobs waiting reasons have been changed.
        /// </summary>
        event EventHandler<EventArgs> PendingJobsWaitingReasonsChanged;

        /// <summary>
        /// Occurs when one or more job items have been deleted.
        /// </summary>
        event EventHandler<LantavoJobItemSubsetsEventArgs> JobItemsDeleted;
        /// <summary>
        /// Raised before job items are deleted, so handlers can inspect the request first.
        /// </summary>
        event EventHandler<LantavoQueryJobItemsDeleteEventArgs> QueryJobItemsDelete;

        /// <summary>
        /// The three queues initialize separately. Each raises its own event, matching the
        /// Is…QueueInitialized flags above.
        /// </summary>
        event EventHandler<EventArgs> PendingQueueInitialized;
        event EventHandler<EventArgs> HistoryQueueInitialized;
        event EventHandler<EventArgs> StoredQueueInitialized;

        /// <summary>
        /// Creates a new job item for the specific client identification.
        /// </summary>
        /// <param name="clientId">The client identification.</param>
        /// <param name="customId">The custom id.</param>
        /// <param name="templateOptions">The template options.</param>
        /// <param name="clientType">The type of the client.</param>
        /// <exception cref="LantavoException">If the user has reached his file count limitation.</exception>
        void ConstructNewJobItem(Guid clientId, Guid customId, LantavoTemplateRequestOption templateOptions, LantavoClientTypes clientType);

        /// <summary>
        /// Constructs a new job item from an existing one id.
        /// </summary>
        /// <param name="clientId">The client identification.</param>
        /// <param name="customId">The custom id for the request.</param>
        /// <param name="jobItemId">The job item id.</param>
        /// <param name="onlyNotPrintedItems">if set to <c>true</c> [only not printed items].</param>
        /// <param name="getWorkingTemplate">If set to <code>true</code> the engine tries to restore the job in a  so called working template (works only for job items in edit mode  - no done jobs).</param>
        /// <param name="securityToken">Optional: Add this security token to a created job item.</param>
        /// <param name="getLastJobTemplate">if set to <c>true</c>, do not take job from job manager but reinitialize from last job template</param>
        void ConstructNewJobItemFromExisting(Guid clientId, Guid customId, long jobItemId, bool onlyNotPrintedItems, bool getWorkingTemplate, string securityToken, bool getLastJobTemplate);

        /// <summary>
        /// Constructs a new instance of the <see cref="LantavoJobFile"/> type.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="filePath">The file path.</param>
        /// <returns>New job file.</returns>
        LantavoJobFile ConstructNewJobFile(LantavoFileDetail fileDetail, string filePath, Guid templateId);

        /// <summary>
        /// Constructs a new instance of the <see cref="LantavoJobPage"/> type.
        /// </summary>
        /// <param name="pageDetail">The page detail, which must be initialized by item in pageDetails list of already created <see cref="LantavoFileDetail"/> instance on client side. This can be accessed over the instance provided with the <see cref="LantavoJobFile"/> instance created by <see cref="ConstructNewJobFile"/> by accessing the <see cref="LantavoJobFile.FileDetail"/> property.</param>
        /// <returns>New job page.</returns>
        LantavoJobPage ConstructNewJobPage(LantavoPageDetail pageDetail, Guid templateId);

        /// <summary>
        /// tests if provided job page consists of a valid structure including all parent objects
        /// </summary>
        bool IsValidStructure(LantavoJobPage jobPage);

        /// <summary>
        /// Lists the structure problems of a page, for example missing parent objects; an empty
        /// list means the structure is valid.
        /// </summary>
        ICollection<string> StructureInvalidities(LantavoJobPage jobPage);

        /// <summary>
        /// Same check starting at a job area.
        /// </summary>
        ICollection<string> StructureInvalidities(LantavoJobArea jobArea);

        /// <summary>
        /// Same check starting at a job panel.
        /// </summary>
        ICollection<string> StructureInvalidities(LantavoJobPanel jobPanel);

        /// <summary>
        /// Same check starting at a job object.
        /// </summary>
        ICollection<string> StructureInvalidities(LantavoJobObject jobObject);

        /// <summary>
        /// Gets the basic job data of the job item for the given job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        ILantavoBasicJobData GetBasicJobData(long jobId);

        /// <summary>
        /// Gets the job item subset for the given job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        LantavoJobItemSubset GetJobItemSubset(long jobId);

        /// <summary>
        /// Gets the job item for the given job id.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        LantavoJobItem GetJobItem(long jobId);

        /// <summary>
        /// Opens a job item which has been closed/added to storage, and re-adds it to the pending job queue
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="customId">The custom id.</param>
        /// <param name="jobItemId">The job item id.</param>
        /// <param name="getWorkingTemplate">If set to <code>true</code> the engine tries to restore the job in a  so called working template (works only for job items in edit mode  - no done jobs).</param>
        /// <param name="securityToken">The security token.</param>
        void OpenJobItem(Guid clientId, Guid customId, long jobItemId, bool getWorkingTemplate, string securityToken);

        /// <summary>
        /// Retrieve job items in finished state (done) from the last 
        /// number of days
        /// </summary>
        /// <returns>See description</returns>
        IEnumerable<LantavoJobItemSubset> RetrieveAllFinishedJobs();

        /// <summary>
        /// Retrieve the file detail from persistent storage layer.
        /// </summary>
        /// <param name="fileFingerprint">Custom file identifier. Usually a hash string describing the content of the file.</param>
        /// <returns>File detail object.</returns>
        LantavoFileDetail RetrieveFileDetailByFingerprint(string fileFingerprint);

        /// <summary>
        /// Gets the file paths from file pool by fingerprints.
        /// </summary>
        /// <param name="fileFingerprints">The file fingerprints.</param>
        /// <param name="ignoreUnavailable">if set to <c>true</c> [ignore unavailable].</param>
        Dictionary<string, string> GetFilePoolFilePathsByFingerprints(IEnumerable<string> fileFingerprints, bool ignoreUnavailable);

        /// <summary>
        /// Stores the specified file detail to the database.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        void StoreFileDetail(LantavoFileDetail fileDetail);

        /// <summary>
        /// Stores a job item that has been submitted by the client.
        /// </summary>
        /// <param name="jobItem">Submitted job item.</param>
        /// <param name="submissionMode">The submission mode.</param>
        void StoreSubmittedJobItem(LantavoJobItem jobItem, LantavoSubmissionMode submissionMode, LantavoSessionAuthenticationInfo authentication);

        /// <summary>
        /// Stores a job item that has been closed by the client.
        /// </summary>
        /// <param name="jobItem">Closed user job</param>
        void StoreClosedJobItem(LantavoJobItem jobItem);

        /// <summary>
        /// Hands back the open job item control to the queue. This is the counterpart to OpenJobItem
        /// </summary>
        /// <param name="jobItemId">Job item to hand back control</param>
        /// <param name="clientType">The type of the client.</param>
        void UndoOpenJobItem(long jobItemId, LantavoClientTypes clientType);

        /// <summary>
        /// Updates the job object progress value.
        /// </summary>
        /// <param name="jobObjectId">The job object id.</param>
        /// <param name="progress">The progress.</param>
        void UpdateJobObjectProgress(long jobObjectId, double progress);

        /// <summary>
        /// Updates the job object status.
        /// </summary>
        /// <param name="jobObjectId">The job object id.</param>
        /// <param name="status">The status.</param>
        /// <param name="finishedAt">Date of time the processsing has finished.</param>
        void UpdateJobObjectStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt);
        /// <summary>
        /// Overload that takes status and finish time as one tuple, the same form the batch update
        /// uses.
        /// </summary>
        void UpdateJobObjectStatus(long jobObjectId, Tuple<LantavoProcessingStatuses, DateTime?> statusTuple);

        /// <summary>
        /// Updates the job object status.
        /// </summary>
        /// <param name="statusChanges">The job object ids with their status and the date of time the processing has finished.</param>
        void UpdateJobObjectStatusAddToCollection(IEnumerable<Tuple<long, Tuple<LantavoProcessingStatuses, DateTime?>>> statusChanges);

        /// <summary>
        /// Updates the scan status.
        /// </summary>
        /// <param name="jobFileId">The job file identifier.</param>
        /// <param name="status">The status.</param>
        void UpdateScanStatus(long jobFileId, LantavoProcessingStatuses status);

        /// <summary>
        /// Updates the scan file size.
        /// </summary>
        /// <param name="jobFileId">The job file identifier.</param>
        /// <param name="fileSize">Size of the file.</param>
        void UpdateScanFileSize(long jobFileId, long fileSize);

        /// <summary>
        /// Updates the cost tracking data of a job object.
        /// </summary>
        /// <param name="jobObjectId">The job object id.</param>
        /// <param name="costTrackingData">cost tracking data of the job</param>
        void UpdateJobObjectCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData);

        /// <summary>
        /// Unblocks specific client jobs which were blocked before with the identifier of specific security token
        /// and identifier of the given job items
        /// </summary>
        /// <param name="securityToken">Security token</param>
        /// <param name="jobItemIds">id of the print jobs</param>
        void ReleasePendingJobsWithSecurityToken(string securityToken, IEnumerable<long> jobItemIds);

        /// <summary>
        /// Removes specified job items from the pending job queue and adds them to the job history queue.
        /// </summary>
        /// <param name="jobItemIds">id of the print jobs</param>
        void ReleaseJobHoldWithWastage(IEnumerable<long> jobItemIds);

        /// <summary>
        /// Retrieves the pending jobs (ordered).
        /// </summary>
        ICollection<LantavoJobItemSubset> RetrievePendingJobs();

        /// <summary>
        /// Moves the provided job items (<paramref name="jobItemIds"/> either by a specified relative value (<paramref name="value"/>).
        /// </summary>
        /// <param name="jobItemIds">The job item ids.</param>
        /// <param name="value">The relative value.</param>
        /// <param name="moveRelative">If <code>true</code>, the method performs relative jobs movements starting with the job item in the collection. If <code>false</code>, the methods performs relative job movements for given jobs item id's!</param>
        void MovePendingJobs(IEnumerable<long> jobItemIds, int value, bool moveRelative);

        /// <summary>
        /// Resets the job item tracking for the specific printer ID.
        /// </summary>
        /// <param name="printerId">The printer id.</param>
        void ResetNextJobItemForPrinter(long printerId);

        /// <summary>
        /// Gets the next job item for the specific printer ID.
        /// </summary>
        /// <param name="printerId">The printer id.</param>
        /// <returns>The next job item for the given printer ID.</returns>
        LantavoJobItem GetNextJobItemForPrinter(long printerId);

        /// <summary>
        /// Resets the next job item for scan.
        /// </summary>
        void ResetNextJobItemForScan();

        /// <summary>
        /// Gets the next job item for scan.
        /// </summary>
        /// <returns>The next job item for scan.</returns>
        LantavoJobItem RetrieveNextJobItemForScan();

        /// <summary>
        /// modify one or more jobs and remove them from pending queue and mark them as finished, stored or cancelled
        /// </summary>
        /// <param name="jobItemIds">id of the print jobs</param>
        /// <param name="modification">Store, finish, cancel</param>
        void ModifyJobStatus(IEnumerable<long> jobItemIds, LantavoJobItemModification modification, LantavoSessionAuthenticationInfo authentication);

        /// <summary>
        /// retrieve stored jobs from storage
        /// </summary>
        IEnumerable<LantavoJobItemSubset> RetrieveStoredJobs();

        /// <summary>
        /// Determines whether some job items exist for specific printer ID in database which are ready for printing.
        /// </summary>
        /// <param name="printer">The printer.</param>
        bool? AreAnyActiveJobsForPrinterAvailable(LantavoInstalledPrinter printer);

        /// <summary>
        /// service method to get the status of a storage queue
        /// </summary>
        LantavoJobQueueStatus GetJobQueueStatus(LantavoJobQueue queue);
    }
}
