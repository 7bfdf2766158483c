namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>
    /// Where jobs end, through the server's start with the print-service stand-in: a printed job repeated as a whole is
    /// printed again (and a deleted user template is no longer listed), a history job that a client tries to open stays
    /// listed once; a scan job, with a session of the test playing the scan service, ends in the history once the scan
    /// job manager has post-processed its scanned file.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class JobQueueEndTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly StartedServer _server = new StartedServer();
        private readonly PrintServiceProcess _printService;

        public JobQueueEndTests()
        {
            _printService = new PrintServiceProcess(_server, "lantavo-queue-end");
        }

        public void Dispose()
        {
            _printService.Dispose();
            _server.Dispose();
        }

        [Fact]
        public void APrintedJobRepeatedWithRestartAllIsPrintedAgainAndADeletedTemplateIsNotListed()
        {
            using (var client = LogOn(LantavoClientTypes.GenericClient))
            {
                var c = client.Channel;
                var jobFile = client.NewJobWithAFile(LantavoJobTypes.PrintColor, _printService.Folder);
                var jobItem = jobFile.JobItem;
                jobFile.JobPages.Single().JobAreas.Single().RequestedFeederType = LantavoFeederType.Roll;

                // A user template made from the job is listed until it is deleted.
                var templateId = c.ServiceCreateTemplate(jobItem, 0, "plans", "S-1", false);
                Assert.Contains(c.ServiceGetUserTemplateSubsets(), x => x.Id == templateId);
                c.ServiceDeleteTemplate(templateId);
                Assert.DoesNotContain(c.ServiceGetUserTemplateSubsets(), x => x.Id == templateId);

                // The printed job, repeated as a whole, is printed again: a second print file.
                c.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);
                string output = _printService.Output;
                Assert.True(SpinWait.SpinUntil(() => Directory.Exists(output) && Directory.GetFiles(output).Length == 1 && c.ServiceGetJobsInQueue(LantavoJobQueue.History).Any(x => x.Id == jobItem.Id), Wait), "not printed");
                c.ServiceModifyJobStatus(new[] { jobItem.Id }, LantavoJobItemModification.RestartAll, Guid.Empty);
                Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(output).Length == 2, Wait), "not printed again");
            }
        }

        [Fact]
        public void AHistoryJobRefusedToOpenAndUndoneIsListedOnce()
        {
            using (var client = LogOn(LantavoClientTypes.GenericClient))
            {
                var c = client.Channel;
                var jobFile = client.NewJobWithAFile(LantavoJobTypes.PrintColor, _printService.Folder);
                long jobId = jobFile.JobItem.Id;
                jobFile.JobPages.Single().JobAreas.Single().RequestedFeederType = LantavoFeederType.Roll;
                c.ServiceSubmitJobItem(jobFile.JobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);
                Assert.True(SpinWait.SpinUntil(() => c.ServiceGetJobsInQueue(LantavoJobQueue.History).Any(x => x.Id == jobId), Wait), "not printed");

                c.ServiceOpenJobItem(Guid.NewGuid(), jobId, false, null);
                Assert.Equal(LantavoJobItemResult.InternalError, (LantavoJobItemResult)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult))[0]);
                c.ServiceUndoOpenJobItem(jobId);
                Thread.Sleep(2000);

                Assert.Single(c.ServiceGetJobsInQueue(LantavoJobQueue.History), x => x.Id == jobId);
                Assert.Equal(1, c.ServiceGetJobQueueStatus(LantavoJobQueue.History).NumberOfJobs);
            }
        }

        [Fact]
        public void AScannedJobIsPostProcessedEndsInTheHistoryKeepsItsEngineLogAndIsAccountedForItsOwner()
        {
            using (var client = LogOn(LantavoClientTypes.ScanService))
            {
                var c = client.Channel;
                var jobFile = client.NewJobWithAFile(LantavoJobTypes.ScanColor, _printService.Folder);
                var jobItem = jobFile.JobItem;
                jobItem.JobOwner = "Anna";

                // The scanned file waits for its post-processing; its objects are those of the scan template, for no printer.
                jobFile.ScanStatus = LantavoProcessingStatuses.WaitingForDevice;
                c.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);
                Assert.True(SpinWait.SpinUntil(() => c.ServiceGetJobsInQueue(LantavoJobQueue.History).Any(x => x.Id == jobItem.Id), Wait), "not in the history");
                var done = c.ServiceGetJobsInQueue(LantavoJobQueue.History).Single(x => x.Id == jobItem.Id).JobFileSubsets.Single();
                Assert.Equal(LantavoProcessingStatuses.HasPostScanProcessed, done.ScanStatus);
                string output = Path.GetFileName(Path.ChangeExtension(jobFile.FileDetail.FilePoolFileName, jobFile.ScanSetting.FileFormatOutputSetting.DefaultExtension));
                Assert.Contains(Directory.GetFiles(_server.Setting.GraphicsEngineDebugPath, "gff_*.log"), x => File.ReadAllText(x).Contains(output));

                // The scan service accounts for the job, which has no user id: the line names its owner.
                jobFile.ScanFinishedAt = done.ScanFinishedAt;
                c.ServiceScanAccounting(jobItem);
                Assert.Contains("\"Anna\"", File.ReadAllText(Directory.GetFiles(_server.Setting.AccountingLogDirectory, "ScanLog-*.Log").Single()));
            }
        }

        /// <summary>Once the host printer is there, a client logged on as a guest.</summary>
        private ServiceClient LogOn(LantavoClientTypes clientType)
        {
            _printService.WaitForPrinter(Wait);
            var client = new ServiceClient(_server.Host.Address);
            client.Channel.ServiceLogOn(Guid.NewGuid(), clientType);
            client.Channel.ServiceAuthenticateUserAsync(new LantavoCredential { Identifier = "Administrator", Password = "wrong" }).Wait();
            return client;
        }
    }
}
