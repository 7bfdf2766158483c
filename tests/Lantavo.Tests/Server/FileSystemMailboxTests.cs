/*
 * Tests file system mailboxes end to end: a real server is started, a service client logs on as a
 * generic client, and the test drives mailboxes through service calls, picking the answers out of
 * the received callbacks by name. Mailboxes are found by display name, and browsing sends a
 * mailbox request and takes the mailbox objects from the second argument of the response callback.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>
    /// The mailboxes of the file system type (the module beside the server) through the server's start: the static
    /// mailboxes with the shipped content, a file of one taken into a job, and the log files uploaded into one.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class FileSystemMailboxTests : IDisposable
    {
        /// <summary>
        /// Started for each test and disposed after the client.
        /// </summary>
        private readonly StartedServer _server = new StartedServer();
        private readonly ServiceClient _client;

        public FileSystemMailboxTests()
        {
            _client = new ServiceClient(_server.Host.Address);
            _client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
        }

        public void Dispose()
        {
            _client.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Single throws unless exactly one mailbox has that display name.
        /// </summary>
        private int MailboxId(string name) => _client.Channel.ServiceGetMailboxes().Single(x => x.DisplayName == name).Id;

        private LantavoMailboxResponse Browse(LantavoMailboxRequestType requestType, int mailboxId, string path)
        {
            _client.Channel.ServiceMailboxRequest(new LantavoMailboxRequest { RequestType = requestType, SourceMailboxObject = new LantavoMailboxObject(mailboxId, path, true) });
            // Next waits for the named callback and returns its arguments; the response is the
            // second one.
            return (LantavoMailboxResponse)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseMailboxObjects))[1];
        }

        [Fact]
        public void TheStaticMailboxesAreListedAndAFileOfOneIsTakenIntoAJobWithItsDetails()
        {
            // The static mailboxes are listed in this order.
            Assert.Equal(new[] { "Service", "Sample Images", "Photo Sample Images", "Scans" }, _client.Channel.ServiceGetMailboxes().Select(x => x.DisplayName));
            int samples = MailboxId("Sample Images");
            // A Root request with an empty path yields one object, whose full path the Children
            // request then lists; the sample folder holds exactly one image.
            var root = Browse(LantavoMailboxRequestType.Root, samples, string.Empty).MailboxObjects.Single();
            var image = Browse(LantavoMailboxRequestType.Children, samples, root.FullPath).MailboxObjects.Single();
            Assert.Equal("Placeholder.png", Path.GetFileName(image.FullPath));

            // A job takes its template from the host printer of the shipped folder printer definition.
            _server.Get<ILantavoTargetManager>().InitializeHostPrinter("FolderPrinter", null);
            var customId = Guid.NewGuid();
            _client.Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.PrintColor });
            // The template id is the fourth argument of the job item result.
            var templateId = (Guid)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult))[3];
            var interactionId = Guid.NewGuid();
            _client.Channel.ServiceInitiateFileInteraction(interactionId, customId, LantavoInteractionCategory.FileForAdd, new LantavoFileInfoBasic(samples, image.FullPath), new LantavoFileDetectionOption { TemplateId = templateId });

            // The reply's third argument is false here, whereas it is true for a file from the
            // client's own file system.
            Assert.False((bool)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply))[2]);
            var jobFile = (LantavoJobFile)_client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleFileDetailFinished))[2];
            // 64 is the pixel width of the shipped placeholder image.
            Assert.Equal(64, Assert.IsType<LantavoRasterPageDetail>(Assert.Single(jobFile.FileDetail.PageDetails)).SizePixel.Width);
        }

        [Fact]
        public void AMailboxSavedAsANewEntryAnswersARequestAtOnce()
        {
            // Afterwards the mailbox is found by its name, not by the id passed here.
            _client.Channel.ServiceAddUpdateMailboxes(new[] { new LantavoMailboxInfo(1, "Share", true, LantavoMailboxGroup.Local, string.Empty) });

            var root = Browse(LantavoMailboxRequestType.Root, MailboxId("Share"), string.Empty).MailboxObjects.Single();
            // Its root is a folder named after the mailbox inside the server's mailbox directory.
            Assert.Equal(Path.Combine(_server.Setting.MailboxDirectory, "Share"), root.FullPath);
        }

        [Fact]
        public void TheLogFilesUploadedIntoAMailboxEndInItsFolder()
        {
            // A log file placed in the engine debug folder for the upload to include.
            File.WriteAllText(Path.Combine(_server.Setting.GraphicsEngineDebugPath, "gff.log"), "engine log");
            var requestId = Guid.NewGuid();

            _client.Channel.ServiceCustomFilesToMailbox(requestId, LantavoCustomUploadCategory.CshtmlLogFiles, MailboxId("Scans"), string.Empty);

            // The upload callback carries the request id and true.
            Assert.Equal(new object[] { requestId, true }, _client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleServerFileUpload)));
            // The upload lands as exactly one zip, whose name starts with SystemLog, in the Scans
            // mailbox folder.
            Assert.StartsWith("SystemLog", Path.GetFileName(Directory.GetFiles(Path.Combine(_server.Setting.MailboxDirectory, "Scans"), "*.zip").Single()), StringComparison.Ordinal);
        }
    }
}
