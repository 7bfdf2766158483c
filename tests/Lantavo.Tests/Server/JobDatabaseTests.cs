/*
 * Starts a server host, a print-service process and a logged-on client for each test, then reads
 * results back through the client's service channel. The preview test uploads a 200 x 100 px file
 * and, for each of two sizes, requests a preview, takes the server's file-interaction callback,
 * and decodes the returned stream to check its size. The restart test stores a job with the host
 * printer's medium and print mode and clears the job storage's cache. It then restarts the job
 * and, once it reaches the history, checks the print output and the identifiers the job was
 * printed with.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>
    /// What the job database gives back through the server's start: a detected file's pages for its previews, and a
    /// stored job's medium and print mode after the job storage's cache was cleared (as after a restart).
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class JobDatabaseTests : IDisposable
    {
        /// <summary>
        /// One upper bound for the printer wait and for every SpinUntil poll in these tests.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly StartedServer _server = new StartedServer();
        private readonly PrintServiceProcess _printService;
        private readonly ServiceClient _client;
        private readonly ILantavoTargetManager _printer;

        public JobDatabaseTests()
        {
            _printService = new PrintServiceProcess(_server, "lantavo-jobdb");
            // The host printer must exist before the target manager is fetched, because the
            // restart test reads its HostPrinter id.
            _printService.WaitForPrinter(Wait);
            _printer = _server.Get<ILantavoTargetManager>();
            _client = new ServiceClient(_server.Host.Address);
            _client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
            // Blocking on the task means each test starts with the authentication call already
            // answered.
            _client.Channel.ServiceAuthenticateUserAsync(new LantavoCredential { Identifier = "Administrator", Password = "wrong" }).Wait();
        }

        public void Dispose()
        {
            // Torn down in reverse order of creation: the client first, the server last.
            _client.Dispose();
            _printService.Dispose();
            _server.Dispose();
        }

        /// <summary>A new job with the client's uploaded raster file (200 x 100 px), its detail finished.</summary>
        private LantavoJobItem JobWithFile()
        {
            return _client.NewJobWithAFile(LantavoJobTypes.PrintColor, _printService.Folder).JobItem;
        }

        [Fact]
        public void ADetectedPagesStandardPreviewsComeBackInTheSmallAndTheMediumSize()
        {
            // Single makes the test fail unless the job carries exactly one file.
            var fingerprint = JobWithFile().JobFiles.Single().FileFingerprint;

            // Medium keeps the file's own 200 x 100 px; Small scales the width to 128, so 100 ×
            // 128 / 200 = 64 px high.
            foreach (var (size, expected) in new[] { (LantavoStandardPreviewSize.Small, new Size(128, 64)), (LantavoStandardPreviewSize.Medium, new Size(200, 100)) })
            {
                Assert.True(_client.Channel.ServiceRequestStandardPreviewTransfer(Guid.NewGuid(), fingerprint, 0, size), size.ToString());
                // The preview stream is read only after the client has taken the
                // ServiceCallbackInitiateFileInteraction callback that follows the request.
                _client.Next(nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction));
                using (var image = Image.FromStream(new MemoryStream(_client.Channel.ServiceGetPreviewStream(fingerprint, 0, size))))
                {
                    Assert.Equal(expected, image.Size);
                }
            }
        }

        [Fact]
        public void AStoredJobReadBackFromTheDatabaseKeepsItsMediumAndPrintModeAndPrintsWithThem()
        {
            // Single twice: the host printer must offer exactly one medium, and that medium
            // exactly one print mode.
            var media = _client.Channel.ServiceGetMediaInfoSubsetsByTargetId(_printer.HostPrinter.Id).Single();
            var printMode = media.PrintModeSubsets.Single().Identifier;
            var jobItem = JobWithFile();
            var area = jobItem.AllJobAreas().Single();
            area.RequestedFeederType = LantavoFeederType.Roll;
            area.MediaIdentifier = media.Identifier;
            area.PrintModeIdentifier = printMode;
            // StoreForLaterUse leaves the job in the pending queue instead of printing it, so the
            // wait polls that queue.
            _client.Channel.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.StoreForLaterUse, Guid.Empty);
            Assert.True(SpinWait.SpinUntil(() => _client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.Pending).Any(x => x.Id == jobItem.Id), Wait), "not stored");

            LantavoJobStorage.RemoveJobItemsFromCache(null);
            _client.Channel.ServiceModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.RestartAll, Guid.Empty);

            LantavoJobItemSubset printed = null;
            // The lambda assigns printed, so after the wait it holds the history's only job;
            // SingleOrDefault fails if more than one is there.
            Assert.True(SpinWait.SpinUntil(() => (printed = _client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.History).SingleOrDefault()) != null, Wait), "not printed");
            Assert.Equal(LantavoProcessingStatuses.Printed, printed.GetStatuses());
            Assert.Single(Directory.GetFiles(_printService.Output));
            var used = LantavoJobStorage.RetrieveJobItemById(printed.Id).AllJobAreas().Single();
            // Both ids are compared as one tuple, so a single failure message shows the medium and
            // the print mode together.
            Assert.Equal((media.Identifier.MediaId, printMode.PrintModeId), (used.UsedMediaIdentifier.MediaId, used.UsedPrintModeIdentifier.PrintModeId));
        }
    }
}
