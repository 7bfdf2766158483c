namespace De.Lantavo.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Migrations;
    using System.Linq;

    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence.Migrations;

    /// <summary>
    /// Creates, migrates and cleans the job and accounting databases and reads the job items of the queues.
    /// </summary>
    public static class LantavoDatabaseManagement
    {
        private static bool _jobDatabaseInitialized;

        /// <summary>
        /// Gets the type of the server the databases belong to.
        /// </summary>
        public static LantavoServerType ServerType { get; private set; }

        /// <summary>
        /// Prepares the database management for a server.
        /// </summary>
        /// <param name="serverType">The type of the server.</param>
        public static void Initialize(LantavoServerType serverType)
        {
            ServerType = serverType;
        }

        /// <summary>
        /// Creates the job database with its tables when it is missing, brings it to the latest migration and finds
        /// the highest id it holds. The connection string must have been set (<see cref="LantavoJobDefinitionContext.SetConnectionString"/>).
        /// </summary>
        /// <param name="databaseName">The name of the job database.</param>
        /// <param name="databaseDirectory">The server's database folder (not used by the database server).</param>
        /// <param name="lastUsedId">The highest id of a job item or of one of its parts; 0 for none.</param>
        public static void InitializeJobDatabase(string databaseName, string databaseDirectory, out long lastUsedId)
        {
            LantavoTracer.TraceInfo("Initializing the job database {0}.", databaseName);
            using (var context = new LantavoJobDefinitionContext())
            {
                CreateIfMissing(context);
            }

            new DbMigrator(new Configuration()).Update();
            LantavoJobStorage.ClearCache();

            using (var context = new LantavoJobDefinitionContext())
            {
                lastUsedId = new[]
                {
                    context.DbJobItems.Select(x => (long?)x.Id).Max(),
                    context.DbJobFiles.Select(x => (long?)x.Id).Max(),
                    context.DbJobPages.Select(x => (long?)x.Id).Max(),
                    context.DbJobAreas.Select(x => (long?)x.Id).Max(),
                    context.DbJobPanels.Select(x => (long?)x.Id).Max(),
                    context.DbJobObjects.Select(x => (long?)x.Id).Max(),
                }.Max() ?? 0;
            }

            _jobDatabaseInitialized = true;
        }

        /// <summary>
        /// Creates the accounting database with its tables when it is missing, holding the built-in users the user
        /// accounting expects: <see cref="LantavoUser.USERNAME_ADMINISTRATOR"/>, <see cref="LantavoUser.USERNAME_GUEST"/>
        /// and <see cref="LantavoUser.USERNAME_SERVICE"/>, each with its role and without a password. The connection
        /// string must have been set (<see cref="LantavoAccountingContext.SetConnectionString"/>).
        /// </summary>
        /// <param name="databaseName">The name of the accounting database.</param>
        /// <param name="databaseDirectory">The server's database folder (not used by the database server).</param>
        public static void InitializeAccountingDatabase(string databaseName, string databaseDirectory)
        {
            LantavoTracer.TraceInfo("Initializing the accounting database {0}.", databaseName);
            using (var context = new LantavoAccountingContext())
            {
                if (CreateIfMissing(context))
                {
                    AddBuiltInUsers(context);
                }
            }
        }

        /// <summary>
        /// Prints that were on their way to a printer when the server stopped are interrupted: the objects being
        /// transferred, sent or printing (on the host printer, or on any printer when none is given) are set to
        /// <see cref="LantavoProcessingStatuses.Interrupted"/>.
        /// </summary>
        /// <param name="hostPrinterId">The id of the host printer; null on a server without one.</param>
        public static void CleanJobDatabase(long? hostPrinterId)
        {
            var inFlight = (int)(LantavoProcessingStatuses.Initiating | LantavoProcessingStatuses.InSendingToPrinter | LantavoProcessingStatuses.IsSentToPrinting);
            using (var context = new LantavoJobDefinitionContext())
            {
                var jobObjects = context.DbJobObjects
                    .Where(x => ((int)x.Status & inFlight) != 0 && (hostPrinterId == null || x.AttachedTargetId == hostPrinterId))
                    .ToList();
                foreach (var jobObject in jobObjects)
                {
                    jobObject.Status = LantavoProcessingStatuses.Interrupted;
                }

                LantavoJobStorage.SaveChanges(context);
                LantavoTracer.TraceInfo("{0} interrupted prints were found in the job database.", jobObjects.Count);
            }

            LantavoJobStorage.ClearCache();
        }

        /// <summary>
        /// Cancels the pending jobs: every object that still waits to be printed is set to
        /// <see cref="LantavoProcessingStatuses.CanceledByServer"/>, which moves its job to the history.
        /// </summary>
        /// <returns>The ids of the jobs cancelled; null when the job database has not been initialized.</returns>
        public static Collection<long> CleanPendingJobs()
        {
            if (!_jobDatabaseInitialized)
            {
                return null;
            }

            var canceled = new Collection<long>();
            foreach (var jobItem in FetchJobItemsForPendingQueue())
            {
                foreach (var jobObject in LantavoJobStorage.AllJobObjects(jobItem)
                    .Where(x => !x.Status.HasOnly(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask)))
                {
                    jobObject.Status = LantavoProcessingStatuses.CanceledByServer;
                }

                LantavoJobStorage.StoreJobItemViaCache(jobItem, true);
                canceled.Add(jobItem.Id);
            }

            return canceled;
        }

        /// <summary>
        /// The jobs of the pending queue: those with a status outside the final ones that are not only stored.
        /// </summary>
        /// <returns>The job items.</returns>
        public static Collection<LantavoJobItem> FetchJobItemsForPendingQueue()
        {
            return FetchJobItems(statuses => !IsHistory(statuses) && !IsStored(statuses));
        }

        /// <summary>
        /// The jobs of the history queue: those whose statuses are all final (printed, cancelled, deleted).
        /// </summary>
        /// <returns>The job items.</returns>
        public static Collection<LantavoJobItem> FetchJobItemsForHistoryQueue()
        {
            return FetchJobItems(IsHistory);
        }

        /// <summary>
        /// The jobs of the stored queue: those kept without being printed.
        /// </summary>
        /// <returns>The job items.</returns>
        public static Collection<LantavoJobItem> FetchJobItemsForStoredQueue()
        {
            return FetchJobItems(statuses => !IsHistory(statuses) && IsStored(statuses));
        }

        private static bool IsHistory(LantavoProcessingStatuses statuses)
        {
            return statuses != LantavoProcessingStatuses.None && statuses.HasOnly(LantavoProcessingStatuses.SetToRepeatPrintFromApplicationMask);
        }

        private static bool IsStored(LantavoProcessingStatuses statuses)
        {
            return statuses.HasAny(LantavoProcessingStatuses.Stored);
        }

        private static Collection<LantavoJobItem> FetchJobItems(Func<LantavoProcessingStatuses, bool> belongs)
        {
            List<LantavoJobItem> jobItems;
            using (var context = new LantavoJobDefinitionContext())
            {
                jobItems = context.DbJobItems.Include("JobFiles.JobPages.JobAreas.JobPanels.JobObjects").ToList();
                LantavoJobStorage.FillFileDetails(context, jobItems);
            }

            var result = new Collection<LantavoJobItem>();
            foreach (var jobItem in jobItems.OrderBy(x => x.Id))
            {
                var statuses = LantavoJobStorage.AllJobObjects(jobItem).Select(x => x.Status)
                    .Concat(jobItem.JobFiles.Select(x => x.ScanStatus))
                    .Aggregate(LantavoProcessingStatuses.None, (all, status) => all | status);
                if (belongs(statuses))
                {
                    LantavoJobStorage.SortParts(jobItem);
                    result.Add(jobItem);
                }
            }

            return result;
        }

        private static bool CreateIfMissing(DbContext context)
        {
            if (context.Database.Exists())
            {
                return false;
            }

            ((IObjectContextAdapter)context).ObjectContext.CreateDatabase();
            return true;
        }

        private static void AddBuiltInUsers(LantavoAccountingContext context)
        {
            // The roles grant no feature: a new database holds none. The guest is active, as secure print is not
            // enforced by default; a local user's Sid is its id in decimal, which LantavoUser gives.
            var users = new[]
            {
                BuiltInUser(LantavoUser.USERNAME_ADMINISTRATOR, LantavoRole.ROLENAME_ADMINISTRATOR),
                BuiltInUser(LantavoUser.USERNAME_GUEST, LantavoRole.ROLENAME_GUEST),
                BuiltInUser(LantavoUser.USERNAME_SERVICE, LantavoRole.ROLENAME_SERVICETECHNICIAN),
            };
            context.DbUsers.AddRange(users);
            context.SaveChanges();
            LantavoTracer.TraceInfo("The built-in users and their roles were stored in the new accounting database.");
        }

        private static LantavoUser BuiltInUser(string userName, string roleName)
        {
            return new LantavoUser
            {
                DisplayName = userName,
                IsLocal = true,
                IsActive = true,
                Language = string.Empty,
                CreatedAt = DateTime.Now,
                Roles = { new LantavoRole { DisplayName = roleName, AllowRename = false, AllowDelete = false } },
            };
        }
    }
}
