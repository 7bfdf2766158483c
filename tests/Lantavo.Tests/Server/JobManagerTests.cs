namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Printer;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The job manager on a fresh job and accounting database of its own; its storage is static, so it runs
    /// with the persistence tests, one test after another.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public class JobManagerTests
    {
        [Fact]
        public void ASubmittedJobIsPendingPausedResumedAndDeletedIntoTheHistory()
        {
            using (var server = new Server())
            {
                // The settings fake hands back this same Setting object, so a change made after
                // construction still reaches the manager; the 30 s is the one pause expected
                // between the two sets.
                server.Setting.SystemSetting.WorkflowSetting.DelayBetweenSets = TimeSpan.FromSeconds(30);
                // One copy and two sets: Job builds a single object, and after storing, the job
                // holds one object for each set.
                var jobItem = Job(1, 2);
                server.Manager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, server.Authentication);

                // The objects are consolidated to the two sets of the job: one panel, one copy, two objects.
                var pending = Assert.Single(server.Manager.RetrievePendingJobs());
                Assert.Equal(jobItem.Id, pending.Id);
                var stored = server.Manager.GetJobItem(jobItem.Id);
                // The set numbers are sorted before comparing, because the stored objects come
                // back in no guaranteed order.
                Assert.Equal(new[] { 0, 1 }, stored.AllJobObjects().Select(x => x.SetNumber).OrderBy(x => x));
                Assert.All(stored.AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Waiting, x.Status));
                var subset = server.Manager.GetJobItemSubset(jobItem.Id);
                Assert.Equal(LantavoProcessingStatuses.Waiting, subset.GetStatuses());
                // Timed on the host printer: the panel covers its A4 area, and the two sets make one pause between them.
                Assert.Equal(TimeSpan.FromSeconds(30), subset.PrintingTime);

                // Pause and Resume act on every object of the job: first PauseRequested, then
                // Waiting again.
                server.Manager.ModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.Pause, server.Authentication);
                Assert.All(server.Manager.GetJobItem(jobItem.Id).AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.PauseRequested, x.Status));
                server.Manager.ModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.Resume, server.Authentication);
                Assert.All(server.Manager.GetJobItem(jobItem.Id).AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Waiting, x.Status));

                // Deleting hides the job and finishes its objects; a printed job goes to the history.
                server.Manager.ModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.Delete, server.Authentication);
                Assert.Empty(server.Manager.RetrievePendingJobs());
                var deleted = server.Manager.GetJobItem(jobItem.Id);
                Assert.False(deleted.IsVisible);
                Assert.All(deleted.AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Finished, x.Status));

                // A second job with one copy and one set, so the manager stores exactly one object
                // for it.
                var printed = Job(1, 1);
                server.Manager.StoreSubmittedJobItem(printed, LantavoSubmissionMode.SubmitToQueue, server.Authentication);
                var printedObject = Assert.Single(server.Manager.GetJobItem(printed.Id).AllJobObjects());
                // The move to the finished jobs happens after this call returns, hence the poll of
                // up to 20 s.
                server.Manager.UpdateJobObjectStatus(printedObject.Id, LantavoProcessingStatuses.PrintingFinished, DateTime.Now);
                Assert.True(SpinWait.SpinUntil(() => server.Manager.RetrieveAllFinishedJobs().Any(x => x.Id == printed.Id), TimeSpan.FromSeconds(20)));
                Assert.Empty(server.Manager.RetrievePendingJobs());
            }
        }

        [Fact]
        public void AJobTicketIsExportedWithItsFileAndCustomStampAndImportedIntoThePendingQueue()
        {
            // The import directory lies under the test's own database folder, so the Server's
            // Dispose deletes it with everything else.
            using (var server = new Server(x => x.JobTicketImportDirectory = Path.Combine(x.DatabaseDirectory, "import")))
            {
                // The Server leaves its debug directory uncreated; creating it here makes the
                // following submit an export.
                Directory.CreateDirectory(server.Setting.JobTicketDebugDirectory);
                var stamp = new LantavoStampPreset { Id = 7, DisplayName = "Logo", TagType = LantavoTagType.Custom };
                // Property getters reach the proxy as methods named get_<Property>, so this answer
                // replaces the Server's empty preset list with the Id 7 preset.
                server.Stamps.Answer("get_Presets", _ => new[] { stamp }.ToList().AsReadOnly());
                string addedName = null;
                // The fake records the name the manager adds the preset under and gives the preset
                // Id 9, the id the imported area must then carry.
                server.Stamps.Answer("AddUpdatePresets", args =>
                {
                    var added = ((IEnumerable<LantavoStampPreset>)args[0]).Single();
                    addedName = added.DisplayName;
                    added.Id = 9;
                    return new[] { ("Logo", 0, true) };
                });
                var jobItem = Job(1, 1);
                jobItem.AllJobAreas().Single().StampId = 7;
                // The pool file is placed in the Server's folder and given content so the export
                // has a real file to copy.
                jobItem.JobFiles[0].FileDetail.FilePoolFileName = Path.Combine(server.Directory, "plan.pdf");
                File.WriteAllText(jobItem.JobFiles[0].FileDetail.FilePoolFileName, "pdf");

                // With the debug folder present the ticket, the file and the custom stamp are written out, nothing is stored.
                server.Manager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, server.Authentication);
                // The export goes to a subfolder named after the job id, holding the ticket as
                // <id>.xml, the file and CustomStamps/7.xml.
                var exported = Path.Combine(server.Setting.JobTicketDebugDirectory, jobItem.Id.ToString());
                Assert.True(File.Exists(Path.Combine(exported, jobItem.Id + ".xml")));
                Assert.True(File.Exists(Path.Combine(exported, "plan.pdf")));
                Assert.True(File.Exists(Path.Combine(exported, "CustomStamps", "7.xml")));
                Assert.Empty(server.Manager.RetrievePendingJobs());

                // The import timer takes the folder in: the file goes to the pool, the stamp gets its local id.
                File.Delete(jobItem.JobFiles[0].FileDetail.FilePoolFileName);
                // Moving the whole debug directory makes its job folder appear under the import
                // directory, where the import timer picks it up.
                Directory.Move(server.Setting.JobTicketDebugDirectory, server.Setting.JobTicketImportDirectory);
                Assert.True(SpinWait.SpinUntil(() => server.Manager.RetrievePendingJobs().Any(), TimeSpan.FromSeconds(30)));
                var imported = server.Manager.GetJobItem(jobItem.Id);
                Assert.Equal(9, imported.AllJobAreas().Single().StampId);
                // The imported stamp is renamed with the job id appended, e.g. "Logo 42" for job
                // id 42.
                Assert.Equal("Logo " + jobItem.Id, addedName);
                // The pool file deleted before the move is back, so the import wrote the file into
                // the pool folder.
                Assert.True(File.Exists(Path.Combine(server.Directory, "plan.pdf")));
                // The job's import folder is removed after the import, which can lag the job's
                // appearance in the pending queue.
                Assert.True(SpinWait.SpinUntil(() => !Directory.Exists(Path.Combine(server.Setting.JobTicketImportDirectory, jobItem.Id.ToString())), TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ForcedSecurePrintingHoldsEveryObjectForTheCommandAndTheJobModeOnlyWhileEnforced()
        {
            using (var server = new Server())
            {
                // Two copies give the forced job two objects, both of which must wait for the
                // secure print command.
                var forced = Job(2, 1);
                forced.SecurePrintingMode = LantavoSecurePrintingMode.ForceSecurePrinting;
                var jobMode = Job(1, 1);
                jobMode.SecurePrintingMode = LantavoSecurePrintingMode.DependsOnJobMode;
                server.Manager.StoreSubmittedJobItem(forced, LantavoSubmissionMode.SubmitToQueue, server.Authentication);
                server.Manager.StoreSubmittedJobItem(jobMode, LantavoSubmissionMode.SubmitToQueue, server.Authentication);

                var forcedObjects = server.Manager.GetJobItemSubset(forced.Id).AllJobObjectSubsets().ToList();
                Assert.Equal(2, forcedObjects.Count);
                Assert.All(forcedObjects, x => Assert.True(x.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingForSecurePrintCommand)));
                // Under the Server's default settings, none of the three secure-print waiting
                // reasons appears on the DependsOnJobMode job's objects.
                Assert.All(server.Manager.GetJobItemSubset(jobMode.Id).AllJobObjectSubsets(), x =>
                {
                    Assert.False(x.WaitingReason.HasFlag(LantavoWaitingReasons.WaitingForSecurePrintCommand));
                    Assert.False(x.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationInsecurePrint));
                    Assert.False(x.WaitingReason.HasFlag(LantavoWaitingReasons.NoUserAuthenticationResult));
                });
            }
        }

        [Fact]
        public void StorageFailuresComeAsStorageExceptionsAndWriteOnlyIsRefusedWhileShredding()
        {
            using (var server = new Server())
            {
                // A file detail without its key (the fingerprint) cannot be stored.
                Assert.Throws<LantavoStorageException>(() => server.Manager.StoreFileDetail(new LantavoFileDetail { FileSizeInBytes = 1 }));

                // With secure file shredding on, a WriteOnly submission throws, and the next
                // assert shows that nothing was stored.
                server.Setting.SystemSetting.HistoryQueueSetting.SecureFileShredding = true;
                Assert.Throws<InvalidOperationException>(() => server.Manager.StoreSubmittedJobItem(Job(1, 1), LantavoSubmissionMode.WriteOnly, server.Authentication));
                Assert.Empty(server.Manager.RetrievePendingJobs());
            }
        }

        [Fact]
        public void RestartingOnlyTheNewPartsCopiesTheJobWithoutItsPrintedObjects()
        {
            using (var server = new Server())
            {
                // Two copies give two objects; the first is marked Printed and the test polls
                // until that status is visible.
                var jobItem = Job(2, 1);
                server.Manager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, server.Authentication);
                var printedId = server.Manager.GetJobItem(jobItem.Id).AllJobObjects().First().Id;
                server.Manager.UpdateJobObjectStatus(printedId, LantavoProcessingStatuses.Printed, DateTime.Now);
                Assert.True(SpinWait.SpinUntil(() => server.Manager.GetJobItem(jobItem.Id).AllJobObjects().Any(x => x.Status == LantavoProcessingStatuses.Printed), TimeSpan.FromSeconds(20)));

                // RestartNew keeps the original job and adds a new pending one, found as the only
                // pending job with a different id.
                server.Manager.ModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.RestartNew, server.Authentication);
                var copy = Assert.Single(server.Manager.RetrievePendingJobs(), x => x.Id != jobItem.Id);
                var copied = server.Manager.GetJobItem(copy.Id);
                var jobObject = Assert.Single(copied.AllJobObjects());
                Assert.NotEqual(printedId, jobObject.Id);
                // Job numbers its copies 0 and 1; the copy keeps only the unprinted copy 1, as a
                // new object that is Waiting again.
                Assert.Equal(1, jobObject.CopyNumber);
                Assert.Equal(LantavoProcessingStatuses.Waiting, jobObject.Status);
            }
        }

        /// <summary>
        /// Builds one file, one page, one A4 area (210 x 297 mm) and one panel, with one Waiting
        /// object per copy numbered 0 to copies − 1. Sets only go into PrintSetting.SetCount:
        /// Job(1, 2) yields a single object, and the manager makes the second.
        /// </summary>
        private static LantavoJobItem Job(int copies, int sets)
        {
            var jobItem = LantavoJobItemHelperStatic.CreateJobItemStructure();
            jobItem.JobCreatorType = LantavoClientTypes.Server;
            jobItem.DisplayName = "plan";
            jobItem.PrintSetting.SetCount = sets;
            // The fingerprint gets a new Guid for each job, so files from jobs built in the same
            // test never share a key.
            var jobFile = new LantavoJobFile { Id = LantavoIdGenerator.NextInt64(), JobItem = jobItem, OriginalFileName = "plan.pdf", FileFingerprint = "fp" + Guid.NewGuid().ToString("N"), DisplayName = "plan.pdf" };
            jobFile.FileDetail = new LantavoFileDetail { FileFingerprint = jobFile.FileFingerprint, OriginalFileName = "plan.pdf", FileSizeInBytes = 3, TotalNumberOfPages = 1 };
            jobItem.JobFiles.Add(jobFile);
            var jobPage = new LantavoJobPage { Id = LantavoIdGenerator.NextInt64(), JobFile = jobFile, DisplayNumber = 1 };
            jobFile.JobPages.Add(jobPage);
            // TargetId 1 and print mode 1 match the fake host printer, whose Id is also 1.
            var jobArea = new LantavoJobArea { Id = LantavoIdGenerator.NextInt64(), JobPage = jobPage, TargetId = 1, AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 210, 297) };
            jobArea.PrintModeIdentifier.PrintModeId = 1;
            jobPage.JobAreas.Add(jobArea);
            var jobPanel = new LantavoJobPanel { Id = LantavoIdGenerator.NextInt64(), JobArea = jobArea, Copies = copies, Rectangle = new LantavoMillimeterRectangle(0, 0, 1, 1) };
            jobArea.JobPanels.Add(jobPanel);
            for (var copy = 0; copy < copies; copy++)
            {
                var jobObject = LantavoJobItemHelperStatic.ConstructOneJobObject();
                jobObject.CopyNumber = copy;
                jobObject.Status = LantavoProcessingStatuses.Waiting;
                jobObject.JobPanel = jobPanel;
                jobPanel.JobObjects.Add(jobObject);
            }
            return jobItem;
        }

        /// <summary>A job manager over fakes of the managers around it, on databases of its own.</summary>
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Guid-based folder and database names keep every Server apart. configure runs before
            /// the fakes capture Setting. Calls without an answer return their return type's
            /// default, e.g. null for the session manager's results.
            /// </summary>
            public Server(Action<LantavoServerSetting> configure = null)
            {
                Directory = Path.Combine(Path.GetTempPath(), "lantavo-jobs-" + Guid.NewGuid().ToString("N"));
                System.IO.Directory.CreateDirectory(Directory);
                Setting = new LantavoServerSetting
                {
                    JobDatabaseName = "lantavo_jobs_" + Guid.NewGuid().ToString("N"),
                    AccountingDatabaseName = "lantavo_accounting_" + Guid.NewGuid().ToString("N"),
                    DatabaseDirectory = Directory,
                    FilePoolDirectory = Directory,
                    JobTicketDebugDirectory = Path.Combine(Directory, "no-debug"),
                };
                configure?.Invoke(Setting);
                var settings = new InterfaceFake<ILantavoSettingManager>()
                    .Answer("get_ServerSetting", _ => Setting)
                    .Answer("get_ServerType", _ => LantavoServerType.OnlineWithPrint);
                var printer = new LantavoInstalledPrinter { Id = 1 };
                var targets = new InterfaceFake<ILantavoTargetManager>().Answer("get_HostPrinter", _ => printer);
                // The media fake always answers with one empty medium subset, whatever target id
                // it is asked about.
                Media = new InterfaceFake<ILantavoMediaManager>().Answer("GetMediaInfoSubsetsByTargetId", _ => new List<LantavoMediaInfoSubset> { new LantavoMediaInfoSubset() });
                Stamps = new InterfaceFake<ILantavoStampPresetManager>().Answer("get_Presets", _ => new List<LantavoStampPreset>().AsReadOnly());
                var users = new InterfaceFake<ILantavoUserAccountingManager>().Answer("get_UserSidGuest", _ => "guest");
                Manager = new LantavoJobManager(new InterfaceFake<ILantavoSessionManager>().Object, settings.Object, Stamps.Object,
                    new InterfaceFake<ILantavoTemplateManager>().Object, new InterfaceFake<ILantavoCallbackManager<ILantavoServiceCallback>>().Object,
                    users.Object, Media.Object, targets.Object, new LantavoProviders());
                var initialized = new ManualResetEventSlim();
                // The handler is attached before Initialize, so the event cannot be missed if it
                // is raised during the call.
                Manager.PendingQueueInitialized += (s, e) => initialized.Set();
                Manager.Initialize();
                Assert.True(Manager.Initialized);
                // Initialized is true once Initialize returns; the pending queue event is waited
                // for separately, up to 60 s.
                Assert.True(initialized.Wait(TimeSpan.FromSeconds(60)));
                Authentication = new LantavoSessionAuthenticationInfo(new LantavoUser { Sid = "S-1", DisplayName = "anna" });
            }

            public string Directory { get; }

            public LantavoServerSetting Setting { get; }

            public LantavoJobManager Manager { get; }

            public InterfaceFake<ILantavoMediaManager> Media { get; }

            public InterfaceFake<ILantavoStampPresetManager> Stamps { get; }

            public LantavoSessionAuthenticationInfo Authentication { get; }

            public void Dispose()
            {
                // The manager is stopped before its databases and folder go, and the job cache is
                // cleared so the next Server does not see these jobs.
                Manager.Dispose();
                LantavoJobStorage.RemoveJobItemsFromCache(null);
                using (var context = new LantavoJobDefinitionContext())
                {
                    context.Database.Delete();
                }
                using (var context = new LantavoAccountingContext())
                {
                    context.Database.Delete();
                }
                // Deleted recursively, which includes the pool files and any export or import
                // folders a test made.
                System.IO.Directory.Delete(Directory, true);
            }
        }
    }
}
