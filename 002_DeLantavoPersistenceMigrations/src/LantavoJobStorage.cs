namespace De.Lantavo.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Threading;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// Stores job items and file details in the job database; database writes wait in a task queue.
    /// </summary>
    /// <remarks>
    /// Job items are kept in a cache once stored or read. An item stored without updating the database stays
    /// changed in the cache until it is written; reading an item takes the cached one first. An offline server has no job
    /// database (<see cref="LantavoDatabaseManagement.ServerType"/>): its items stay in the cache.
    /// </remarks>
    public static class LantavoJobStorage
    {
        private const string JobItemGraph = "JobFiles.JobPages.JobAreas.JobPanels.JobObjects";

        private static readonly object _syncCache = new object();
        private static readonly Dictionary<long, LantavoJobItem> _cache = new Dictionary<long, LantavoJobItem>();
        private static readonly HashSet<long> _changed = new HashSet<long>();
        private static int _databaseTasksQueueCount;

        /// <summary>
        /// Occurs when the number of waiting database tasks has changed.
        /// </summary>
        public static event EventHandler<EventArgs> DatabaseTasksQueueCountChanged;

        /// <summary>
        /// Gets the number of database tasks waiting in the queue.
        /// </summary>
        public static int DatabaseTasksQueueCount
        {
            get { return Volatile.Read(ref _databaseTasksQueueCount); }
        }

        /// <summary>
        /// Gets or sets the providers (targets, media, presets) the job items are worked out with.
        /// </summary>
        public static ILantavoProviders Providers { get; set; }

        /// <summary>
        /// Gets a job item with its files, pages, areas, panels and objects, from the cache or else from the database.
        /// </summary>
        /// <param name="jobItemId">The id of the job item.</param>
        /// <returns>The job item; null when there is none with this id.</returns>
        public static LantavoJobItem RetrieveJobItemById(long jobItemId)
        {
            lock (_syncCache)
            {
                if (_cache.TryGetValue(jobItemId, out var cached))
                {
                    return cached;
                }
            }

            LantavoJobItem jobItem;
            using (var context = new LantavoJobDefinitionContext())
            {
                jobItem = context.DbJobItems.Include(JobItemGraph).FirstOrDefault(x => x.Id == jobItemId);
                if (jobItem == null)
                {
                    return null;
                }

                FillFileDetails(context, new[] { jobItem });
            }

            SortParts(jobItem);
            lock (_syncCache)
            {
                if (_cache.TryGetValue(jobItemId, out var cached))
                {
                    return cached;
                }

                _cache[jobItemId] = jobItem;
                return jobItem;
            }
        }

        /// <summary>
        /// Puts a job item into the cache and, when asked, writes it with its parts and file details into the database.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <param name="updateDatabase">Whether the database is written now; otherwise the item stays changed in the cache.</param>
        /// <exception cref="System.Data.Entity.Core.UpdateException">The database refused the item.</exception>
        public static void StoreJobItemViaCache(LantavoJobItem jobItem, bool updateDatabase)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException(nameof(jobItem));
            }

            lock (_syncCache)
            {
                _cache[jobItem.Id] = jobItem;
                _changed.Add(jobItem.Id);
            }

            if (updateDatabase && !LantavoDatabaseManagement.ServerType.IsOffline())
            {
                RunDatabaseTask(() => WriteJobItem(jobItem));
                lock (_syncCache)
                {
                    _changed.Remove(jobItem.Id);
                }
            }
        }

        /// <summary>
        /// Changes a job item through a function and stores it.
        /// </summary>
        /// <typeparam name="TResult">What the function returns.</typeparam>
        /// <param name="jobItemId">The id of the job item.</param>
        /// <param name="updateFunction">Changes the job item.</param>
        /// <param name="updateDatabase">Tells from the item and the function's result whether the database is written.</param>
        /// <param name="viaCache">Whether the changed item is kept in the cache; otherwise only the database is written.</param>
        /// <param name="jobItem">The job item; null when there is none with this id.</param>
        /// <param name="updateResult">The function's result; the default when the item was not found.</param>
        public static void UpdateJobItemById<TResult>(
            long jobItemId,
            Func<LantavoJobItem, TResult> updateFunction,
            Func<LantavoJobItem, TResult, bool> updateDatabase,
            bool viaCache,
            out LantavoJobItem jobItem,
            out TResult updateResult)
        {
            jobItem = RetrieveJobItemById(jobItemId);
            updateResult = default(TResult);
            if (jobItem == null)
            {
                return;
            }

            updateResult = updateFunction(jobItem);
            var doUpdateDatabase = updateDatabase(jobItem, updateResult);
            if (viaCache)
            {
                StoreJobItemViaCache(jobItem, doUpdateDatabase);
            }
            else if (doUpdateDatabase)
            {
                var item = jobItem;
                RunDatabaseTask(() => WriteJobItem(item));
            }
        }

        /// <summary>
        /// Sets the print status of a job object, and its finish time when one is given.
        /// </summary>
        /// <param name="jobObjectId">The id of the job object.</param>
        /// <param name="status">The status.</param>
        /// <param name="finishedAt">When printing finished; null leaves the finish time as it is.</param>
        public static void UpdatePrintStatus(long jobObjectId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            UpdateJobObject(jobObjectId, jobObject =>
            {
                jobObject.Status = status;
                if (finishedAt != null)
                {
                    jobObject.FinishedAt = finishedAt;
                }
            });
        }

        /// <summary>
        /// Sets what printing a job object cost.
        /// </summary>
        /// <param name="jobObjectId">The id of the job object.</param>
        /// <param name="costTrackingData">The cost tracking data.</param>
        public static void UpdateCostTrackingData(long jobObjectId, LantavoCostTrackingData costTrackingData)
        {
            UpdateJobObject(jobObjectId, jobObject => jobObject.CostTrackingData = costTrackingData);
        }

        /// <summary>
        /// Sets the scan status of a job file, and its finish time when one is given.
        /// </summary>
        /// <param name="jobFileId">The id of the job file.</param>
        /// <param name="status">The status.</param>
        /// <param name="finishedAt">When scanning finished; null leaves the finish time as it is.</param>
        public static void UpdateScanStatus(long jobFileId, LantavoProcessingStatuses status, DateTime? finishedAt)
        {
            UpdateJobFile(jobFileId, jobFile =>
            {
                jobFile.ScanStatus = status;
                if (finishedAt != null)
                {
                    jobFile.ScanFinishedAt = finishedAt;
                }
            });
        }

        /// <summary>
        /// Sets the size of a scanned job file in its file detail.
        /// </summary>
        /// <param name="jobFileId">The id of the job file.</param>
        /// <param name="fileSize">The size in bytes.</param>
        public static void UpdateScanFileSize(long jobFileId, long fileSize)
        {
            string fingerprint = null;
            foreach (var jobFile in CachedJobFiles(jobFileId))
            {
                fingerprint = jobFile.FileFingerprint;
                if (jobFile.FileDetail != null)
                {
                    jobFile.FileDetail.FileSizeInBytes = fileSize;
                }
            }

            RunDatabaseTask(() =>
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    fingerprint = fingerprint ?? context.DbJobFiles.Where(x => x.Id == jobFileId).Select(x => x.FileFingerprint).FirstOrDefault();
                    var fileDetail = fingerprint == null ? null : context.DbFileDetails.FirstOrDefault(x => x.FileFingerprint == fingerprint);
                    if (fileDetail != null)
                    {
                        fileDetail.FileSizeInBytes = fileSize;
                        SaveChanges(context);
                    }
                }
            });
        }

        /// <summary>
        /// Gets the file detail of a file fingerprint.
        /// </summary>
        /// <param name="fileFingerprint">The fingerprint.</param>
        /// <returns>The file detail; null when there is none.</returns>
        public static LantavoFileDetail RetrieveFileDetailByFileFingerprint(string fileFingerprint)
        {
            return RetrieveFileDetailsByFileFingerprints(new[] { fileFingerprint }).FirstOrDefault();
        }

        /// <summary>
        /// Gets the file details of file fingerprints; fingerprints without one are left out.
        /// </summary>
        /// <param name="fileFingerprints">The fingerprints.</param>
        /// <returns>The file details.</returns>
        public static IEnumerable<LantavoFileDetail> RetrieveFileDetailsByFileFingerprints(IEnumerable<string> fileFingerprints)
        {
            var fingerprints = fileFingerprints.Where(x => x != null).Distinct().ToList();
            if (fingerprints.Count == 0)
            {
                return new List<LantavoFileDetail>();
            }

            using (var context = new LantavoJobDefinitionContext())
            {
                return context.DbFileDetails.AsNoTracking().Where(x => fingerprints.Contains(x.FileFingerprint)).ToList();
            }
        }

        /// <summary>
        /// Writes a file detail into the database, replacing the one of the same fingerprint.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <exception cref="System.Data.Entity.Core.UpdateException">The database refused the file detail.</exception>
        public static void StoreFileDetail(LantavoFileDetail fileDetail)
        {
            StoreFileDetails(new[] { fileDetail });
        }

        /// <summary>
        /// Writes file details into the database, replacing those of the same fingerprints.
        /// </summary>
        /// <param name="fileDetails">The file details.</param>
        /// <exception cref="System.Data.Entity.Core.UpdateException">The database refused a file detail.</exception>
        public static void StoreFileDetails(IEnumerable<LantavoFileDetail> fileDetails)
        {
            var details = fileDetails.Where(x => x != null).ToList();
            RunDatabaseTask(() =>
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    MergeFileDetails(context, details);
                    SaveChanges(context);
                }
            });
        }

        /// <summary>
        /// Drops job items from the cache.
        /// </summary>
        /// <param name="idsToKeep">The ids of the items that stay; null drops all.</param>
        /// <param name="limitToUnchanged">Whether only items whose changes are all in the database are dropped.</param>
        public static void RemoveJobItemsFromCache(IEnumerable<long> idsToKeep, bool limitToUnchanged = false)
        {
            var keep = new HashSet<long>(idsToKeep ?? Enumerable.Empty<long>());
            lock (_syncCache)
            {
                foreach (var id in _cache.Keys.ToList())
                {
                    if (!keep.Contains(id) && !(limitToUnchanged && _changed.Contains(id)))
                    {
                        _cache.Remove(id);
                        _changed.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the cache, for a database that was replaced.
        /// </summary>
        internal static void ClearCache()
        {
            lock (_syncCache)
            {
                _cache.Clear();
                _changed.Clear();
            }
        }

        /// <summary>
        /// Gives the job items their parts in the order they were made (by id).
        /// </summary>
        internal static void SortParts(LantavoJobItem jobItem)
        {
            jobItem.JobFiles = jobItem.JobFiles.OrderBy(x => x.Id).ToList();
            foreach (var jobFile in jobItem.JobFiles)
            {
                jobFile.JobPages = jobFile.JobPages.OrderBy(x => x.Id).ToList();
                foreach (var jobPage in jobFile.JobPages)
                {
                    jobPage.JobAreas = jobPage.JobAreas.OrderBy(x => x.Id).ToList();
                    foreach (var jobArea in jobPage.JobAreas)
                    {
                        jobArea.JobPanels = jobArea.JobPanels.OrderBy(x => x.Id).ToList();
                        foreach (var jobPanel in jobArea.JobPanels)
                        {
                            jobPanel.JobObjects = jobPanel.JobObjects.OrderBy(x => x.Id).ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the file detail of every file of the job items from the database.
        /// </summary>
        internal static void FillFileDetails(LantavoJobDefinitionContext context, IEnumerable<LantavoJobItem> jobItems)
        {
            var jobFiles = jobItems.SelectMany(x => x.JobFiles).ToList();
            var fingerprints = jobFiles.Select(x => x.FileFingerprint).Where(x => x != null).Distinct().ToList();
            if (fingerprints.Count == 0)
            {
                return;
            }

            var details = context.DbFileDetails.AsNoTracking().Where(x => fingerprints.Contains(x.FileFingerprint)).ToList();
            foreach (var jobFile in jobFiles)
            {
                jobFile.FileDetail = details.FirstOrDefault(x => x.FileFingerprint == jobFile.FileFingerprint);
            }
        }

        /// <summary>
        /// Saves a context's changes; a refused change comes as the <see cref="System.Data.Entity.Core.UpdateException"/>
        /// of the object context, as the callers expect it.
        /// </summary>
        internal static void SaveChanges(DbContext context)
        {
            ((IObjectContextAdapter)context).ObjectContext.SaveChanges();
        }

        private static void RunDatabaseTask(Action task)
        {
            ChangeDatabaseTasksQueueCount(1);
            try
            {
                task();
            }
            finally
            {
                ChangeDatabaseTasksQueueCount(-1);
            }
        }

        private static void WriteJobItem(LantavoJobItem jobItem)
        {
            using (var context = new LantavoJobDefinitionContext())
            using (var transaction = context.Database.BeginTransaction())
            {
                // The stored graph is replaced as a whole; the parts go with the item (cascading delete).
                context.Database.ExecuteSqlCommand("DELETE FROM \"JobItems\" WHERE \"Id\" = @p0", jobItem.Id);
                context.DbJobItems.Add(jobItem);
                MergeFileDetails(context, jobItem.JobFiles.Select(x => x.FileDetail).Where(x => x != null).ToList());
                SaveChanges(context);
                transaction.Commit();
            }
        }

        private static void MergeFileDetails(LantavoJobDefinitionContext context, List<LantavoFileDetail> details)
        {
            foreach (var detail in details.GroupBy(x => x.FileFingerprint).Select(x => x.Last()))
            {
                var stored = context.DbFileDetails.FirstOrDefault(x => x.FileFingerprint == detail.FileFingerprint);
                if (stored == null)
                {
                    context.DbFileDetails.Add(detail);
                }
                else if (!ReferenceEquals(stored, detail))
                {
                    context.Entry(stored).CurrentValues.SetValues(detail);
                }
            }
        }

        private static void UpdateJobObject(long jobObjectId, Action<LantavoJobObject> update)
        {
            lock (_syncCache)
            {
                foreach (var jobObject in _cache.Values.SelectMany(AllJobObjects).Where(x => x.Id == jobObjectId))
                {
                    update(jobObject);
                }
            }

            RunDatabaseTask(() =>
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    var stored = context.DbJobObjects.FirstOrDefault(x => x.Id == jobObjectId);
                    if (stored != null)
                    {
                        update(stored);
                        SaveChanges(context);
                    }
                }
            });
        }

        private static void UpdateJobFile(long jobFileId, Action<LantavoJobFile> update)
        {
            foreach (var jobFile in CachedJobFiles(jobFileId))
            {
                update(jobFile);
            }

            RunDatabaseTask(() =>
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    var stored = context.DbJobFiles.FirstOrDefault(x => x.Id == jobFileId);
                    if (stored != null)
                    {
                        update(stored);
                        SaveChanges(context);
                    }
                }
            });
        }

        private static List<LantavoJobFile> CachedJobFiles(long jobFileId)
        {
            lock (_syncCache)
            {
                return _cache.Values.SelectMany(x => x.JobFiles).Where(x => x.Id == jobFileId).ToList();
            }
        }

        /// <summary>
        /// The job objects of a job item.
        /// </summary>
        internal static IEnumerable<LantavoJobObject> AllJobObjects(LantavoJobItem jobItem)
        {
            return jobItem.JobFiles.SelectMany(f => f.JobPages).SelectMany(p => p.JobAreas).SelectMany(a => a.JobPanels).SelectMany(p => p.JobObjects);
        }

        /// <summary>
        /// Adds the given amount (negative when tasks are done) to the queue count and tells the listeners; a
        /// listener that fails is traced and does not fail the database task.
        /// </summary>
        /// <param name="delta">The change of the count.</param>
        private static void ChangeDatabaseTasksQueueCount(int delta)
        {
            Interlocked.Add(ref _databaseTasksQueueCount, delta);
            try
            {
                LantavoNewToolsPortable.Raise(DatabaseTasksQueueCountChanged, null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
    }
}
