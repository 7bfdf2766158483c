namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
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
        private readonly PrintServiceProcess _printService;

        public PrintPathTests()
        {
            _printService = new PrintServiceProcess(_server, "lantavo-print");
        }

        public void Dispose()
        {
            _printService.Dispose();
            _server.Dispose();
        }

        [Fact]
        public void AClientsJobWithAnUploadedRasterFileIsPrintedIntoThePrintServicesFolder()
        {
            _printService.WaitForPrinter(Wait);
            using (var client = new ServiceClient(_server.Host.Address))
            {
                client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
                client.Channel.ServiceAuthenticateUserAsync(new LantavoCredential { Identifier = "Administrator", Password = "wrong" }).Wait();

                // The client announces its file, sends it when asked and gets the job file with the file's details.
                var jobFile = client.NewJobWithAFile(LantavoJobTypes.PrintColor, _printService.Folder);
                var jobItem = jobFile.JobItem;
                // The default template asks for the collating feeder; the client asks for the roll the stand-in has loaded.
                jobFile.JobPages.Single().JobAreas.Single().RequestedFeederType = LantavoFeederType.Roll;
                client.Channel.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.SubmitToQueue, Guid.Empty);

                Assert.True(SpinWait.SpinUntil(() => client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.History).Any(x => x.Id == jobItem.Id), Wait), "not in the history");
                Assert.Equal(LantavoProcessingStatuses.Printed, client.Channel.ServiceGetJobsInQueue(LantavoJobQueue.History).Single(x => x.Id == jobItem.Id).GetStatuses());
                Assert.Single(Directory.GetFiles(_printService.Output));

                // The month's accounting log is there, but without the licence's feature 2 no printed job is logged.
                Assert.Empty(File.ReadAllLines(Directory.GetFiles(_server.Setting.AccountingLogDirectory, "MonoLog-*.Log").Single()));
            }
        }
    }
}
