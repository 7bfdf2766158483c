namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The offline server that prints, through the server's start: its host printer from the shipped demo printer; an offline
    /// client's files reach its job with the details the client detects, and a submitted job stays with the server (in the
    /// job storage's cache, outside the pending queue), where the client opens it again: an offline server has no job database.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class OfflineServerTests : IDisposable
    {
        private readonly StartedServer _server = new StartedServer(LantavoServerType.OfflineWithPrint);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-offline-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AnOfflineClientsFilesReachItsJobWithTheirDetailsAndTheSubmittedJobStaysWithTheServer()
        {
            Assert.Equal("FolderPrinter", _server.Get<ILantavoTargetManager>().HostPrinter?.PrinterDescription.Model);
            using (var client = new ServiceClient(_server.Host.Address))
            {
                client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.OfflineClient);
                var customId = Guid.NewGuid();
                client.Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.PrintColor });
                var constructed = client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult));
                var jobItem = (LantavoJobItem)constructed[2];
                var option = new LantavoFileDetectionOption { TemplateId = (Guid)constructed[3] };
                Directory.CreateDirectory(_folder);
                var image = EngineCoreTests.CreateImage(_folder);

                // A file to the file pool: the client is asked for its details and for the file, and sends both.
                var added = Guid.NewGuid();
                client.Channel.ServiceInitiateFileInteraction(added, customId, LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection, new LantavoFileInfoBasic(5, image), option);
                Assert.True((bool)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply))[2]);
                client.Channel.ServiceBeginSaveFile(added);
                client.Channel.ServiceSaveFilePackage(added, File.ReadAllBytes(image));
                client.Channel.ServiceEndSaveFile(added);
                var pooled = Detect(client, added, customId);

                // A file the client keeps: only its details are asked for.
                var kept = Guid.NewGuid();
                client.Channel.ServiceInitiateFileInteraction(kept, customId, LantavoInteractionCategory.RequestFileTransferWithExtendedClientFileSizeDetection, new LantavoFileInfoBasic(5, image), option);
                Assert.True((bool)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackRequestFileDetailDetection))[3]);
                var local = Detect(client, kept, customId);

                Assert.Equal(_server.Setting.FilePoolDirectory, Path.GetDirectoryName(pooled.FileDetail.FilePoolFileName));
                Assert.Equal(image, local.FileDetail.FilePoolFileName);
                foreach (var jobFile in new[] { pooled, local })
                {
                    Assert.Equal(200, ((LantavoRasterPageDetail)jobFile.FileDetail.PageDetails.Single()).SizePixel.Width);
                    jobFile.JobItem = jobItem;
                    jobItem.JobFiles.Add(jobFile);
                }

                client.Channel.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);

                Assert.True(SpinWait.SpinUntil(() => client.Channel.ServiceGetJobItemSubset(jobItem.Id)?.GetStatuses() == LantavoProcessingStatuses.Waiting, TimeSpan.FromSeconds(30)), "not stored");
                client.Channel.ServiceOpenJobItem(customId, jobItem.Id, false, null);
                var opened = client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult));
                Assert.Equal(LantavoJobItemResult.Success, opened[0]);
                Assert.Equal(new[] { pooled.FileFingerprint, local.FileFingerprint }, ((LantavoJobItem)opened[2]).JobFiles.Select(x => x.FileFingerprint));
            }
        }

        /// <summary>Plays the client's own size detection of the 200 x 100 pixel test image and gives the job file the server returns.</summary>
        private static LantavoJobFile Detect(ServiceClient client, Guid interactionId, Guid customId)
        {
            var page = new LantavoRasterPageDetail { PageIndex = 0, SizePixel = new LantavoPixelSize(200, 100), Resolution = new LantavoResolution(100, 100), Size = new LantavoMillimeterSize(50.8, 25.4) };
            client.Channel.ServiceClientFileDetailInit(interactionId, customId, new LantavoFileDetail { FileType = LantavoFileType.Image, TotalNumberOfPages = 1 });
            client.Channel.ServiceClientPageDetailDone(interactionId, customId, page, 0);
            var detail = new LantavoFileDetail { FileType = LantavoFileType.Image, TotalNumberOfPages = 1 };
            detail.PageDetails.Add(page);
            client.Channel.ServiceClientFileDetailDone(interactionId, customId, detail);
            return (LantavoJobFile)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailFinished))[2];
        }
    }
}
