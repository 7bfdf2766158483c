/*
 * Runs real PostgreSQL round trips for the job storage, the job database management and the
 * accounting context. Job builds a tree of file, page, area, panel and object.
 * StoreJobItemViaCache puts that tree into the static cache and, when asked, into the database.
 * RemoveJobItemsFromCache(null) empties the cache, so a following RetrieveJobItemById has to load
 * from the database. JobDatabase sets the static connection string before the database is created
 * and migrated. It empties the cache before the database is dropped, so no test sees items of an
 * earlier test's database.
 */
namespace Lantavo.Tests.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Core;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using Xunit;

    /// <summary>
    /// The job and accounting databases on the PostgreSQL server of the configuration; each test makes a database
    /// of its own and drops it at its end. The storage's connection strings and cache are static, so the tests
    /// run one after another, and apart from the other tests: building EF's models loads the machine enough to
    /// delay the graphics engine workers those start.
    /// </summary>
    [Collection(nameof(PersistenceTests))]
    public class PersistenceTests
    {
        [Fact]
        public void AJobItemIsStoredWithItsPartsInAFreshMigratedJobDatabaseAndReadBack()
        {
            // A fresh database holds no rows, so the id reported for seeding the id generator is
            // 0.
            using (var database = new JobDatabase(out long lastUsedId))
            {
                Assert.Equal(0, lastUsedId);
                // Scalar uses Single, so this also checks that the migration history holds exactly
                // one row.
                Assert.Equal("201609091139440_UpdateToEF6", database.Scalar("SELECT \"MigrationId\" FROM \"__MigrationHistory\""));

                var jobItem = Job(100, LantavoProcessingStatuses.Waiting);
                jobItem.JobFiles[0].FileDetail = new LantavoFileDetail { FileFingerprint = "fp100", FileSizeInBytes = 12, TotalNumberOfPages = 1 };
                // With true the item is written to the database as well as cached. The cache test
                // shows that with false it never reaches the database.
                LantavoJobStorage.StoreJobItemViaCache(jobItem, true);
                // Emptying the cache makes the read below come from the database. NotSame confirms
                // it is a new instance.
                LantavoJobStorage.RemoveJobItemsFromCache(null);

                var read = LantavoJobStorage.RetrieveJobItemById(100);
                Assert.NotSame(jobItem, read);
                var jobFile = Assert.Single(read.JobFiles);
                Assert.Equal("plan.pdf", jobFile.OriginalFileName);
                Assert.Equal(12, jobFile.FileDetail.FileSizeInBytes);
                var jobPage = Assert.Single(jobFile.JobPages);
                // The part loaded from the database points back to the same file instance that
                // lists it.
                Assert.Same(jobFile, jobPage.JobFile);
                var jobArea = Assert.Single(jobPage.JobAreas);
                Assert.Equal(LantavoRotation.Rotate90, jobArea.UserRotation);
                var jobObject = Assert.Single(Assert.Single(jobArea.JobPanels).JobObjects);
                Assert.Equal(LantavoProcessingStatuses.Waiting, jobObject.Status);
                // An id with no row gives null rather than an exception.
                Assert.Null(LantavoJobStorage.RetrieveJobItemById(999));

                // Storing the item again replaces its parts; the database's highest id seeds the id generator.
                read.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects.Add(new LantavoJobObject { Id = 107, Order = 1 });
                // Storing the loaded item again replaces its parts. The waiting job is in the
                // pending queue, and its panel now has 2 objects there.
                LantavoJobStorage.StoreJobItemViaCache(read, true);
                Assert.Equal(2, LantavoDatabaseManagement.FetchJobItemsForPendingQueue().Single().JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects.Count);
                // Initializing the existing database again reports the highest id over all parts.
                // Job 100 used ids 101 to 106, and the added object is 107, so 107 is reported.
                LantavoDatabaseManagement.InitializeJobDatabase(database.Name, null, out lastUsedId);
                Assert.Equal(107, lastUsedId);
            }
        }

        [Fact]
        public void StatusUpdatesReachTheDatabaseAndTheCachedItem()
        {
            // Job(200) gives file 201 and object 206; the updates below use these part ids.
            using (new JobDatabase(out _))
            {
                var jobItem = Job(200, LantavoProcessingStatuses.Waiting);
                jobItem.JobFiles[0].FileDetail = new LantavoFileDetail { FileFingerprint = "fp200", FileSizeInBytes = 1 };
                LantavoJobStorage.StoreJobItemViaCache(jobItem, true);
                var finishedAt = new DateTime(2024, 5, 6, 7, 8, 9);

                // Status updates address the object by its id. The second call overwrites the
                // status, but its null finish time leaves the first call's time in place, as the
                // read back shows.
                LantavoJobStorage.UpdatePrintStatus(206, LantavoProcessingStatuses.Printed, finishedAt);
                LantavoJobStorage.UpdatePrintStatus(206, LantavoProcessingStatuses.PrintingFinished, null);
                // Scan status and scan finish time are kept on the file, so these calls take the
                // file id 201.
                LantavoJobStorage.UpdateScanStatus(201, LantavoProcessingStatuses.Scanned, finishedAt);
                // The size ends up on the file detail. It is checked below through that detail's
                // fingerprint "fp200".
                LantavoJobStorage.UpdateScanFileSize(201, 4096);
                // The cached instance itself carries the new status, without a reload.
                Assert.Equal(LantavoProcessingStatuses.PrintingFinished, jobItem.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].Status);

                // Emptying the cache proves that each update also reached the database.
                LantavoJobStorage.RemoveJobItemsFromCache(null);
                var read = LantavoJobStorage.RetrieveJobItemById(200);
                var jobObject = read.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0];
                Assert.Equal(LantavoProcessingStatuses.PrintingFinished, jobObject.Status);
                Assert.Equal(finishedAt, jobObject.FinishedAt);
                Assert.Equal(LantavoProcessingStatuses.Scanned, read.JobFiles[0].ScanStatus);
                Assert.Equal(finishedAt, read.JobFiles[0].ScanFinishedAt);
                Assert.Equal(4096, LantavoJobStorage.RetrieveFileDetailByFileFingerprint("fp200").FileSizeInBytes);
            }
        }

        [Fact]
        public void TheQueuesAreSortedByTheStatusesAndTheCleaningInterruptsOrCancels()
        {
            using (new JobDatabase(out _))
            {
                var printing = Job(300, LantavoProcessingStatuses.Printing);
                // The two printing jobs are attached to different targets, 7 and 8, so the
                // cleaning below can affect one and not the other.
                printing.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].AttachedTargetId = 7;
                var otherPrinter = Job(400, LantavoProcessingStatuses.Printing);
                otherPrinter.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].AttachedTargetId = 8;
                foreach (var jobItem in new[] { printing, otherPrinter, Job(500, LantavoProcessingStatuses.Printed), Job(600, LantavoProcessingStatuses.Stored) })
                {
                    LantavoJobStorage.StoreJobItemViaCache(jobItem, true);
                }

                // The pending queue holds the Printing jobs in id order, the history holds Printed
                // and the stored queue holds Stored.
                Assert.Equal(new long[] { 300, 400 }, LantavoDatabaseManagement.FetchJobItemsForPendingQueue().Select(x => x.Id));
                Assert.Equal(new long[] { 500 }, LantavoDatabaseManagement.FetchJobItemsForHistoryQueue().Select(x => x.Id));
                Assert.Equal(new long[] { 600 }, LantavoDatabaseManagement.FetchJobItemsForStoredQueue().Select(x => x.Id));

                // CleanJobDatabase(7) marks job 300's object, which is attached to target 7, as
                // Interrupted. Job 400 on target 8 stays Printing.
                LantavoDatabaseManagement.CleanJobDatabase(7);
                var pending = LantavoDatabaseManagement.FetchJobItemsForPendingQueue();
                Assert.Equal(LantavoProcessingStatuses.Interrupted, pending[0].JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].Status);
                Assert.Equal(LantavoProcessingStatuses.Printing, pending[1].JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].Status);

                // CleanPendingJobs returns the ids of the jobs it took out of the pending queue.
                // Those jobs then appear in the history next to 500.
                Assert.Equal(new long[] { 300, 400 }, LantavoDatabaseManagement.CleanPendingJobs());
                Assert.Empty(LantavoDatabaseManagement.FetchJobItemsForPendingQueue());
                Assert.Equal(new long[] { 300, 400, 500 }, LantavoDatabaseManagement.FetchJobItemsForHistoryQueue().Select(x => x.Id));
            }
        }

        [Fact]
        public void TheCacheKeepsChangesNotYetWrittenAndARefusedWriteIsAnUpdateException()
        {
            using (new JobDatabase(out _))
            {
                var unwritten = Job(700, LantavoProcessingStatuses.Waiting);
                // With false the item is only cached; it is not written.
                LantavoJobStorage.StoreJobItemViaCache(unwritten, false);
                // limitToUnchanged keeps the unwritten item in the cache, so the same instance
                // comes back.
                LantavoJobStorage.RemoveJobItemsFromCache(null, limitToUnchanged: true);
                Assert.Same(unwritten, LantavoJobStorage.RetrieveJobItemById(700));
                // Removing by id leaves the unwritten item cached as well.
                LantavoJobStorage.RemoveJobItemsFromCache(new long[] { 700 });
                Assert.Same(unwritten, LantavoJobStorage.RetrieveJobItemById(700));
                LantavoJobStorage.RemoveJobItemsFromCache(null);
                // Only a full removal drops it. The read then finds no database row, which shows
                // it was never written.
                Assert.Null(LantavoJobStorage.RetrieveJobItemById(700));

                // Another job with a part of the same id: the database refuses it, the callers wrap the error.
                LantavoJobStorage.StoreJobItemViaCache(Job(800, LantavoProcessingStatuses.Waiting), true);
                var clash = Job(900, LantavoProcessingStatuses.Waiting);
                // Job(800) already stored object 806, so this object id is taken.
                clash.JobFiles[0].JobPages[0].JobAreas[0].JobPanels[0].JobObjects[0].Id = 806;
                // The refused write surfaces as the Entity Framework UpdateException.
                Assert.Throws<UpdateException>(() => LantavoJobStorage.StoreJobItemViaCache(clash, true));
                // The failed store leaves no database task behind in the queue.
                Assert.Equal(0, LantavoJobStorage.DatabaseTasksQueueCount);
            }
        }

        [Fact]
        public void UsersRolesAndAccountingItemsAreStoredAndTheQueriesLeaveOutTheDeletedAndTheServiceUser()
        {
            // The accounting context's connection string is static, so it is set before the
            // database is initialized and before any context below is created.
            var name = "lantavo_accounting_" + Guid.NewGuid().ToString("N");
            LantavoAccountingContext.SetConnectionString(name, null);
            LantavoDatabaseManagement.InitializeAccountingDatabase(name, null);
            try
            {
                using (var context = new LantavoAccountingContext())
                {
                    var print = new LantavoFeature { Key = "PRINT", DisplayName = "Print", IsActive = true };
                    // A freshly initialized accounting database already holds the Administrator
                    // role.
                    var admin = context.DbRolesQuery().Single(x => x.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR);
                    admin.Features.Add(print);
                    // A deleted role is counted only when the roles query includes deleted rows: 3
                    // without them, 4 with.
                    context.DbRoles.Add(new LantavoRole { DisplayName = "Old", IsDeleted = true });
                    context.DbUsers.Add(new LantavoUser { DisplayName = "anna", IsActive = true, Roles = { admin }, ServerAuthenticationSecret = new byte[] { 1, 2, 3 } });
                    // A user with DeletedAt set is left out of the default users query, and only
                    // DbUsersQuery(true) finds it.
                    context.DbUsers.Add(new LantavoUser { DisplayName = "gone", DeletedAt = new DateTime(2020, 1, 1) });
                    var project = new LantavoAccountingTag { DisplayName = "Project" };
                    context.DbAccountingItems.Add(new LantavoAccountingItem { DisplayName = "Tunnel", AccountingTag = project });
                    context.DbAccountingItems.Add(new LantavoAccountingItem { DisplayName = "Bridge", AccountingTag = project });
                    context.DbAccountingItems.Add(new LantavoAccountingItem { DisplayName = "Other", AccountingTag = new LantavoAccountingTag { DisplayName = "Cost centre" } });
                    context.SaveChanges();
                }

                using (var context = new LantavoAccountingContext())
                {
                    // The new database holds the built-in users Administrator, Guest and Service.
                    var users = context.DbUsersQuery().ToList();
                    // The default query leaves out the Service user and the deleted "gone".
                    // Ordinal order puts upper case first, so "anna" comes last.
                    Assert.Equal(new[] { "Administrator", "Guest", "anna" }, users.Select(x => x.DisplayName).OrderBy(x => x, StringComparer.Ordinal));
                    var anna = users.Single(x => x.DisplayName == "anna");
                    // The byte array secret comes back unchanged from the round trip.
                    Assert.Equal(new byte[] { 1, 2, 3 }, anna.ServerAuthenticationSecret);
                    // anna's only feature comes through the administrator role, which PRINT was
                    // added to above.
                    Assert.Equal("PRINT", Assert.Single(anna.GetFeatures()).Key);
                    // With the service user included and deleted users excluded, the count is 4:
                    // Administrator, Guest, Service and anna.
                    Assert.Equal(4, context.DbUsersQuery(false, includeServiceUser: true).Count());
                    Assert.Equal(1, context.DbUsersQuery(true).Count(x => x.DisplayName == "gone"));
                    Assert.Equal(3, context.DbRolesQuery().Count());
                    Assert.Equal(4, context.DbRolesQuery(true).Count());
                    Assert.True(context.DbUsersQuery().Any(x => x.Roles.Any(r => r.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR)));

                    var tagId = context.DbAccountingTags.Single(x => x.DisplayName == "Project").Id;
                    // Filtering on the tag id picks the two "Project" items. Include loads their
                    // tag, so it can be read after the query.
                    var items = context.DbAccountingItems.Include(x => x.AccountingTag).Where(x => x.AccountingTagId == tagId).OrderBy(x => x.DisplayName).ToList();
                    Assert.Equal(new[] { "Bridge", "Tunnel" }, items.Select(x => x.DisplayName));
                    Assert.Equal("Project", items[0].AccountingTag.DisplayName);
                }
            }
            finally
            {
                using (var context = new LantavoAccountingContext())
                {
                    // In the finally block the accounting database is dropped even when an
                    // assertion failed. The context still uses the connection string set at the
                    // start.
                    context.Database.Delete();
                }
            }
        }

        /// <summary>
        /// A job with one file, page, area, panel and object; the parts' ids follow the job's.
        /// </summary>
        private static LantavoJobItem Job(long id, LantavoProcessingStatuses status)
        {
            var jobItem = new LantavoJobItem { Id = id };
            // Part ids for Job(100): file 101, page 102, area 103, panel 104, object 106; the
            // fingerprint is "fp100".
            var jobFile = new LantavoJobFile { Id = id + 1, JobItem = jobItem, OriginalFileName = "plan.pdf", FileFingerprint = "fp" + id };
            var jobPage = new LantavoJobPage { Id = id + 2, JobFile = jobFile, PageIndex = 0, DisplayNumber = 1 };
            var jobArea = new LantavoJobArea { Id = id + 3, JobPage = jobPage, UserRotation = LantavoRotation.Rotate90 };
            var jobPanel = new LantavoJobPanel { Id = id + 4, JobArea = jobArea };
            // Each part has both the link to its parent and an entry in the parent's list, so the
            // tree can be walked both ways.
            jobPanel.JobObjects.Add(new LantavoJobObject { Id = id + 6, JobPanel = jobPanel, Status = status });
            jobArea.JobPanels.Add(jobPanel);
            jobPage.JobAreas.Add(jobArea);
            jobFile.JobPages.Add(jobPage);
            jobItem.JobFiles.Add(jobFile);
            return jobItem;
        }

        /// <summary>
        /// A fresh job database, created and migrated through the database management; dropped when disposed.
        /// </summary>
        private sealed class JobDatabase : IDisposable
        {
            public JobDatabase(out long lastUsedId)
            {
                // A GUID in the name lets each test create and drop a database of its own.
                Name = "lantavo_jobs_" + Guid.NewGuid().ToString("N");
                // The connection string has to be set before InitializeJobDatabase and before any
                // context is created.
                LantavoJobDefinitionContext.SetConnectionString(Name, null);
                LantavoDatabaseManagement.InitializeJobDatabase(Name, null, out lastUsedId);
            }

            public string Name { get; }

            public object Scalar(string sql)
            {
                using (var context = new LantavoJobDefinitionContext())
                {
                    // Single throws unless the query returns exactly one row.
                    return context.Database.SqlQuery<string>(sql).Single();
                }
            }

            public void Dispose()
            {
                // The static cache is emptied before the drop, so the next test starts without
                // items of this database.
                LantavoJobStorage.RemoveJobItemsFromCache(null);
                using (var context = new LantavoJobDefinitionContext())
                {
                    context.Database.Delete();
                }
            }
        }
    }

    /// <summary>
    /// The persistence tests run alone.
    /// </summary>
    [CollectionDefinition(nameof(PersistenceTests), DisableParallelization = true)]
    public class PersistenceTestsCollection
    {
    }
}
