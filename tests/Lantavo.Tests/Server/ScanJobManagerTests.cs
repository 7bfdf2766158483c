/*
 * Tests the scan job manager with a real graphics core command manager and setting manager, and
 * with fakes for the job manager, the mailboxes, the stamp presets and the user lookup. Jobs wait
 * in _pending and are announced by raising the pending-jobs handler the manager attached; the job
 * manager fake hands them out one per RetrieveNextJobItemForScan. Every UpdateScanStatus and
 * UpdateScanFileSize call becomes a (name, file id, value) tuple in _reports, and the tests read
 * these tuples in order with NextReport. An upload to a mailbox is written to a staging file and
 * ends only when a test raises the UploadFinished handler it captured from the mailbox fake.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The scan job manager taking scan jobs from the job manager one at a time and post-processing their
    /// scanned files in a real graphics engine worker: the output format, the demo stamp of unlicensed jobs,
    /// the scan status reported back, the upload to the mailbox the job names, and the failures.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class ScanJobManagerTests : IDisposable
    {
        /// <summary>
        /// Generous, because each report waits on real image processing in the graphics worker.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoGraphicsCoreCommandManager _commandManager;
        private readonly InterfaceFake<ILantavoJobManager> _jobManager = new InterfaceFake<ILantavoJobManager>();
        private readonly InterfaceFake<ILantavoMailboxManager> _mailboxes = new InterfaceFake<ILantavoMailboxManager>();
        private readonly InterfaceFake<ILantavoStampPresetProvider> _stamps = new InterfaceFake<ILantavoStampPresetProvider>();
        private readonly InterfaceFake<ILantavoUserAccountingProvider> _users = new InterfaceFake<ILantavoUserAccountingProvider>();
        /// <summary>
        /// The job manager fake dequeues one of these per request and answers null once the queue
        /// is empty.
        /// </summary>
        private readonly ConcurrentQueue<LantavoJobItem> _pending = new ConcurrentQueue<LantavoJobItem>();
        /// <summary>
        /// Filled from the job manager fake's threads and drained by the test, so blocking takes
        /// keep the arrival order.
        /// </summary>
        private readonly BlockingCollection<(string name, long id, object value)> _reports = new BlockingCollection<(string, long, object)>();
        private readonly LantavoScanJobManager _manager;
        private readonly string _image;
        private readonly string _staging;
        /// <summary>
        /// The handler the manager attached to the mailbox manager's UploadFinished, kept so a test
        /// can finish an upload.
        /// </summary>
        private EventHandler<LantavoUploadFinishedEventArgs> _uploadFinished;
        /// <summary>
        /// Incremented once per ScanJob, so in each test the jobs get ids 1, 2, 3 and their files
        /// 10, 20, 30.
        /// </summary>
        private long _nextId;

        public ScanJobManagerTests()
        {
            // Reset deletes the data folder, and it is created again before the test image is
            // written into it.
            Directory.CreateDirectory(ServerData.Reset());
            _image = EngineCoreTests.CreateImage(ServerData.Directory);
            _staging = Path.Combine(ServerData.Directory, "staging.tif");
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            _settingManager.ServerSetting.NumberOfGffThreads = 1;
            _commandManager = new LantavoGraphicsCoreCommandManager(_settingManager);
            // Each job manager call the manager makes is answered here: the next pending job, or a
            // status or size report.
            _jobManager.Answer(nameof(ILantavoJobManager.RetrieveNextJobItemForScan), a => _pending.TryDequeue(out var job) ? job : null)
                .Answer(nameof(ILantavoJobManager.UpdateScanStatus), a => Report("status", a))
                .Answer(nameof(ILantavoJobManager.UpdateScanFileSize), a => Report("size", a));
            // Mailbox 7 sends to the logged-in user's address from GetUserBySid, and mailbox 9 to
            // the address chosen on the device, which is the job's RecipientEmail; the upload
            // theory runs over both.
            var toUser = new LantavoMailboxInfo(1, "Mail", true, LantavoMailboxGroup.Email, string.Empty) { Id = 7, EmailRecipientMode = LantavoEmailAddressMode.LoggedInUsersEmail };
            var chosen = new LantavoMailboxInfo(1, "Mail", true, LantavoMailboxGroup.Email, string.Empty) { Id = 9, EmailRecipientMode = LantavoEmailAddressMode.ChooseOnDevice };
            // Only mailboxes 7 and 9 get upload preparations: they stage into _staging and target
            // the first three arguments joined as folder/name.extension, such as plans/scan.tif;
            // any other id, such as 8, gets null.
            _mailboxes.Answer("get_Presets", a => new ReadOnlyCollection<LantavoMailboxInfo>(new[] { toUser, chosen }))
                .Answer("add_UploadFinished", a => { _uploadFinished = (EventHandler<LantavoUploadFinishedEventArgs>)a[0]; return null; })
                .Answer(nameof(ILantavoMailboxManager.FileUploadPreparations), a => (int)a[3] == 7 || (int)a[3] == 9 ? new LantavoMailboxUploadHelper(_staging, (int)a[3], Path.Combine((string)a[0], (string)a[1] + "." + (string)a[2])) : null);
            // An empty list, so there are no active stamp presets.
            _stamps.Answer("get_ActiveListEntries", a => new ReadOnlyObservableCollection<LantavoStampPreset>(new ObservableCollection<LantavoStampPreset>()));
            _users.Answer(nameof(ILantavoUserAccountingProvider.GetUserBySid), a => new LantavoUser { Email = "anna@example.com" });
            _manager = new LantavoScanJobManager(_commandManager, _jobManager.Object, _stamps.Object, _mailboxes.Object, new LantavoLicenseManager(),
                _settingManager, new InterfaceFake<ILantavoTargetProvider>().Object, _users.Object);
            _manager.Initialize();
        }

        /// <summary>
        /// Disposed in the reverse order of creation.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
            _commandManager.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// The first argument is the file id as a long and the second the reported value; null is
        /// returned because the faked methods return nothing.
        /// </summary>
        private object Report(string name, object[] args)
        {
            _reports.Add((name, (long)args[0], args[1]));
            return null;
        }

        private (string name, long id, object value) NextReport()
        {
            Assert.True(_reports.TryTake(out var report, Timeout), "no report");
            return report;
        }

        /// <summary>A scan job of one file waiting for the device: the scanned sheet, written as TIFF.</summary>
        private LantavoJobItem ScanJob(string scanned, LantavoJobTypes jobType, int mailboxId = 0)
        {
            // A job with id n gets one file with id 10n, waiting for the device.
            var jobItem = new LantavoJobItem { Id = ++_nextId, JobType = jobType };
            var jobFile = new LantavoJobFile { Id = _nextId * 10, JobItem = jobItem, ScanStatus = LantavoProcessingStatuses.WaitingForDevice, FileDetail = new LantavoFileDetail { FilePoolFileName = scanned } };
            // 50.8 x 25.4 mm at 100 dpi is 200 x 100 pixels, and the single area covers the whole
            // page.
            jobFile.FileDetail.PageDetails.Add(new LantavoRasterPageDetail { Resolution = new LantavoResolution(100), Size = new LantavoMillimeterSize(50.8, 25.4) });
            var jobPage = new LantavoJobPage { JobFile = jobFile };
            jobPage.JobAreas.Add(new LantavoJobArea { AbsoluteRectangle = new LantavoMillimeterRectangle(0, 0, 50.8, 25.4) });
            jobFile.JobPages.Add(jobPage);
            // With the default mailbox id 0 the first test finds the output beside the scanned
            // file, with the .tif extension.
            jobFile.ScanSetting = new LantavoScanSetting { OutputResolution = 50, ColorMode = LantavoColorMode.Rgb24ColorMode, FileName = "scan", FileDestinationFolder = "plans", FileMailboxId = mailboxId, RecipientEmail = "bob@example.com" };
            jobFile.ScanSetting.FileFormatOutputSetting.ImageDataFormat = LantavoImageDataOutputFormat.TIFF;
            jobItem.JobFiles.Add(jobFile);
            return jobItem;
        }

        /// <summary>
        /// All jobs are queued first; then one Reset notice goes through the handler found among
        /// the calls recorded on the job manager fake.
        /// </summary>
        private void Schedule(params LantavoJobItem[] jobs)
        {
            foreach (var job in jobs)
            {
                _pending.Enqueue(job);
            }

            var changed = (EventHandler<NotifyCollectionChangedEventArgs>)_jobManager.Calls.First(x => x.name == "add_PendingJobsCollectionChanged").args[0];
            changed(_jobManager.Object, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Counts pixels darker than brightness 0.5 in the columns from 3/10 of the width on; for a
        /// width of 100 that is columns 30 to 99.
        /// </summary>
        private static int DarkPixelsOnTheRight(string tif)
        {
            using (var scan = new Bitmap(tif))
            {
                // Right of the red quarter the sheet is white.
                return Enumerable.Range(scan.Width * 3 / 10, scan.Width * 7 / 10).SelectMany(x => Enumerable.Range(0, scan.Height).Select(y => scan.GetPixel(x, y))).Count(c => c.GetBrightness() < 0.5f);
            }
        }

        [Fact]
        public void ScanJobsAreProcessedOneAfterTheOtherIntoTheirFormatWithTheDemoStampWhereUnlicensed()
        {
            // A plain scan job is licensed, so its output should carry no stamp.
            var licensed = ScanJob(_image, LantavoJobTypes.ScanJob);
            // Upload from the network is unlicensed: the output gets the demo stamp.
            var unlicensed = ScanJob(_image, LantavoJobTypes.ScanJob | LantavoJobTypes.UploadFileFromNetwork);

            Schedule(licensed, unlicensed);

            // Both jobs scan the same image and write to this same file, so the later check sees
            // the unlicensed job's output.
            string output = Path.ChangeExtension(_image, "tif");
            // Each file reports AnyWork, then its size, then HasPostScanProcessed.
            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.AnyWork), NextReport());
            var size = NextReport();
            Assert.Equal(("size", 10L, (object)new FileInfo(output).Length), size);
            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.HasPostScanProcessed), NextReport());
            Assert.Equal(0, DarkPixelsOnTheRight(output));
            // The next job is taken only when the first has finished.
            Assert.Equal(("status", 20L, (object)LantavoProcessingStatuses.AnyWork), NextReport());
            // The second job's size report, not checked here.
            NextReport();
            Assert.Equal(("status", 20L, (object)LantavoProcessingStatuses.HasPostScanProcessed), NextReport());
            Assert.True(DarkPixelsOnTheRight(output) > 0);
            // The final status is also set on the job's own scan setting.
            Assert.Equal(LantavoProcessingStatuses.HasPostScanProcessed, unlicensed.JobFiles[0].ScanSetting.ScanStatus);
            // Both jobs are stored as closed.
            Assert.Equal(2, _jobManager.Calls.Count(x => x.name == nameof(ILantavoJobManager.StoreClosedJobItem)));
        }

        [Theory]
        [InlineData(7, "anna@example.com")] // the job's user
        [InlineData(9, "bob@example.com")] // the address chosen on the device
        public void AScanIsUploadedToTheMailboxItsJobNamesAndEndsWithTheUpload(int mailboxId, string recipient)
        {
            var job = ScanJob(_image, LantavoJobTypes.ScanJob, mailboxId);

            Schedule(job);

            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.AnyWork), NextReport());
            var size = NextReport();
            // The size reported is that of the staging file, into which the scan was written for
            // the upload.
            Assert.Equal(("size", 10L, (object)new FileInfo(_staging).Length), size);
            // The status goes back to AnyWork while the upload is pending, not to
            // HasPostScanProcessed.
            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.AnyWork), NextReport());
            (string name, object[] args) call;
            // Other calls to the mailbox fake are skipped until the MailboxRequest arrives.
            do
            {
                Assert.True(_mailboxes.Calls.TryTake(out call, Timeout), "no mailbox request");
            }
            while (call.name != nameof(ILantavoMailboxManager.MailboxRequest));
            var request = (LantavoMailboxRequest)call.args[0];
            // A Write from the staging file to the chosen mailbox, at the job's folder and file
            // name with the tif extension.
            Assert.Equal((LantavoMailboxRequestType.Write, _staging, mailboxId, Path.Combine("plans", "scan.tif")), (request.RequestType, request.SourceMailboxObject.FullPath, request.TargetMailboxObject.MailboxId, request.TargetMailboxObject.FullPath));
            Assert.Equal(recipient, request.CurrentRecipientEmailAddress);

            // Raising UploadFinished with false is what ends the job, here with Error.
            _uploadFinished(_mailboxes.Object, new LantavoUploadFinishedEventArgs(request, false));

            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.Error), NextReport());
        }

        [Fact]
        public void AFileThatCannotBeProcessedOrUploadedFailsAndTheNextJobIsTaken()
        {
            // The scanned file does not exist, so post-processing cannot read it.
            var unreadable = ScanJob(Path.Combine(ServerData.Directory, "missing.pgf"), LantavoJobTypes.ScanJob);
            // Mailbox 8 is unknown to the fake, so FileUploadPreparations answers null.
            var noMailbox = ScanJob(_image, LantavoJobTypes.ScanJob, 8);
            var good = ScanJob(_image, LantavoJobTypes.ScanJob);

            Schedule(unreadable, noMailbox, good);

            // The unreadable file and the file without a mailbox each give one unchecked report
            // and then Error, with no size report in between.
            NextReport();
            Assert.Equal(("status", 10L, (object)LantavoProcessingStatuses.Error), NextReport());
            NextReport();
            Assert.Equal(("status", 20L, (object)LantavoProcessingStatuses.Error), NextReport());
            // The good job is still taken after the two failures and ends processed.
            NextReport();
            NextReport();
            Assert.Equal(("status", 30L, (object)LantavoProcessingStatuses.HasPostScanProcessed), NextReport());
        }
    }
}
