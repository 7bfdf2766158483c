namespace Lantavo.Tests.Server
{
    using System;
    using System.Diagnostics;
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
    /// The print path through the server's start: the print-service stand-in (its own process) logs on and gets the host
    /// printer of the shipped folder printer definition; a client uploads a raster file into a job, submits it, and the
    /// stand-in prints it into its folder.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class PrintPathTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);
        private readonly StartedServer _server = new StartedServer();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "lantavo-print-" + Guid.NewGuid().ToString("N"));
        private readonly Process _printService;

        public PrintPathTests()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LantavoPrintService.exe");
            _printService = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {_server.Host.Address} \"{Path.Combine(_folder, "out")}\"") { UseShellExecute = false });
        }

        public void Dispose()
        {
            _printService.Kill();
            _printService.WaitForExit(10000);
            _printService.Dispose();
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AClientsJobWithAnUploadedRasterFileIsPrintedIntoThePrintServicesFolder()
        {
            var printer = _server.Get<ILantavoTargetManager>();
            Assert.True(SpinWait.SpinUntil(() => printer.HostPrinter?.IsAvailable == true && printer.HostPrinter.PrinterStateInfo.Feeders.Any(), Wait), "no printer");
            using (var client = new ServiceClient(_server.Host.Address))
            {
                client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
                client.Channel.ServiceAuthenticateUserAsync(new LantavoCredential { Identifier = "Administrator", Password = "wrong" }).Wait();
                var customId = Guid.NewGuid();
                client.Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.PrintColor });
                var constructed = client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult));
                Assert.Equal(LantavoJobItemResult.Success, constructed[0]);
                var jobItem = (LantavoJobItem)constructed[2];

                // The client announces its file, sends it when asked and gets the job file with the file's details.
                Directory.CreateDirectory(_folder);
                var image = EngineCoreTests.CreateImage(_folder);
                var interactionId = Guid.NewGuid();
                client.Channel.ServiceInitiateFileInteraction(interactionId, customId, LantavoInteractionCategory.FileForAdd, new LantavoFileInfoBasic(5, image), new LantavoFileDetectionOption { TemplateId = (Guid)constructed[3] });
                Assert.True((bool)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply))[2]);
                client.Channel.ServiceBeginSaveFile(interactionId);
                client.Channel.ServiceSaveFilePackage(interactionId, File.ReadAllBytes(image));
                client.Channel.ServiceEndSaveFile(interactionId);
                var jobFile = (LantavoJobFile)client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailFinished))[2];
                jobFile.JobItem = jobItem;
                // The default template asks for the collating feeder; the client asks for the roll the stand-in has loaded.
                jobFile.JobPages.Single().JobAreas.Single().RequestedFeederType = LantavoFeederType.Roll;
                jobItem.JobFiles.Add(jobFile);
                client.Channel.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);

                Assert.True(SpinWait.SpinUntil(() => client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.History).Any(x => x.Id == jobItem.Id), Wait), "not in the history");
                Assert.Equal(LantavoProcessingStatuses.Printed, client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.History).Single(x => x.Id == jobItem.Id).GetStatuses());
                Assert.Single(Directory.GetFiles(Path.Combine(_folder, "out")));

                // The month's accounting log is there, but without the licence's feature 2 no printed job is logged.
                Assert.Empty(File.ReadAllLines(Directory.GetFiles(_server.Setting.AccountingLogDirectory, "MonoLog-*.Log").Single()));
            }
        }
    }
}
