/*
 * Tests file routing with real session, setting, transfer, mailbox, image preset, font preset and
 * file pool managers over a reset data directory, while the job, detail and update managers are
 * fakes that record their calls. Each routing test goes through Send: the card is routed, the test
 * waits for the reply callback that asks for the file, and then it plays the client by saving the
 * content through the transfer manager's begin, package and end steps. Results are checked where
 * they land: on disk, in the image presets, or in the arguments of a recorded fake call, which
 * Call finds by skipping other calls until the named one appears.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The file routing manager taking a file a client sends (from its own file system, mailbox 5) to where
    /// the file's interaction says: a stamp image or font into its resource folder, a file to add into the
    /// file pool with the detail manager told, an update package next to the others for verification.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class FileRoutingManagerTests : IDisposable
    {
        /// <summary>
        /// The mailbox id that every card uses for the client's own file system.
        /// </summary>
        private const int LocalFileSystem = 5;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly LantavoFileTransferManager _transfers;
        private readonly LantavoMailboxManager _mailboxes;
        private readonly LantavoImagePresetManager _images;
        private readonly LantavoFontPresetManager _fonts;
        private readonly LantavoFilePoolManager _pool;
        private readonly InterfaceFake<ILantavoJobManager> _jobs = new InterfaceFake<ILantavoJobManager>();
        private readonly InterfaceFake<ILantavoFileDetailManager> _details = new InterfaceFake<ILantavoFileDetailManager>();
        private readonly InterfaceFake<ILantavoSoftwareUpdateManager> _updates = new InterfaceFake<ILantavoSoftwareUpdateManager>();
        private readonly string _updateFolder = Path.Combine(ServerData.Directory, "Updates");
        private readonly LantavoFileRoutingManager _routing;

        public FileRoutingManagerTests()
        {
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The resource, database, file pool and update folders must exist before the managers
            // that use them are created and initialized.
            Directory.CreateDirectory(_settingManager.ServerSetting.ResourceDirectory);
            Directory.CreateDirectory(_settingManager.ServerSetting.DatabaseDirectory);
            Directory.CreateDirectory(_settingManager.ServerSetting.FilePoolDirectory);
            Directory.CreateDirectory(_updateFolder);
            // Built by the transfer manager tests' factory, with a faked sheet manager.
            _transfers = FileTransferManagerTests.NewManager(_sessionManager, _settingManager, _jobs.Object, new InterfaceFake<ILantavoSheetManager>().Object);
            _mailboxes = new LantavoMailboxManager(_sessionManager, _settingManager, _transfers, new LantavoCallbackManager(_sessionManager));
            _mailboxes.Initialize();
            _images = new LantavoImagePresetManager(_sessionManager, _settingManager);
            _images.Initialize();
            _fonts = new LantavoFontPresetManager(_settingManager);
            _pool = new LantavoFilePoolManager(_settingManager, _jobs.Object);
            _pool.Initialize();
            // The fake update manager places every update file name directly in _updateFolder, so
            // the test decides where packages are numbered.
            _updates.Answer(nameof(ILantavoSoftwareUpdateManager.CombinePathWithFileName), a => Path.Combine(_updateFolder, (string)a[0]));
            _routing = new LantavoFileRoutingManager(
                new LantavoCallbackManager(_sessionManager), _mailboxes, _pool, _details.Object, _jobs.Object, _images, _fonts,
                new InterfaceFake<ILantavoMediaManager>().Object, _updates.Object);
        }

        public void Dispose()
        {
            _mailboxes.Dispose();
            _transfers.Dispose();
            _images.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void AStampImageAndAFontAreTakenIntoTheirResourceFoldersAndTheImageIsListed()
        {
            // The stamp is a real generated image so the image preset manager can list it; the
            // font content is three arbitrary bytes that must arrive unchanged.
            Send(Card(LantavoInteractionCategory.RequestImageTransfer, "/client/stamps/logo.png"), File.ReadAllBytes(EngineCoreTests.CreateImage(ServerData.Directory)));
            Send(Card(LantavoInteractionCategory.RequestFontTransfer, "/client/fonts/plan.ttf"), new byte[] { 7, 8, 9 });

            // Polls, because the move and the listing may finish after Send returns.
            Assert.True(SpinWait.SpinUntil(() => _images.Presets.Any(x => x.RelativeFileName.EndsWith("logo.png", StringComparison.Ordinal)), Timeout), "image not listed");
            Assert.True(SpinWait.SpinUntil(() => File.Exists(_fonts.ResolveFontPath("plan.ttf")), Timeout), "font not in place");
            Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(_fonts.ResolveFontPath("plan.ttf")));
        }

        [Fact]
        public void AFileToAddGetsItsJobFileAndIsTakenIntoThePoolUnderItsFingerprint()
        {
            var templateId = Guid.NewGuid();
            // Answers with an empty job file so routing can carry on.
            _jobs.Answer(nameof(ILantavoJobManager.ConstructNewJobFile), a => new LantavoJobFile());
            var card = Card(LantavoInteractionCategory.FileForAdd, "/client/plans/plan.pdf", templateId);

            Send(card, new byte[] { 1, 2, 3 });

            // The pooled name is the card's fingerprint ab12 plus the client file's extension
            // .pdf.
            string pooled = Path.Combine(_settingManager.ServerSetting.FilePoolDirectory, "ab12.pdf");
            object[] done = Call(_details, nameof(ILantavoFileDetailManager.DownloadComplete));
            // DownloadComplete receives the card, the pooled path and true for a successful
            // transfer.
            Assert.Equal(new object[] { card, pooled, true }, done);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(pooled));
            var construct = Call(_jobs, nameof(ILantavoJobManager.ConstructNewJobFile));
            // The template id given on the card reaches ConstructNewJobFile as its third argument.
            Assert.Equal(templateId, construct[2]);
        }

        [Fact]
        public void AnUpdatePackageIsNumberedPastTheOnesThereAndHandedOverForVerificationWhateverItsName()
        {
            // A package with the same name, braces included, is already there, and the received
            // file must not overwrite it.
            File.WriteAllText(Path.Combine(_updateFolder, "pkg{1}.zip"), "old");
            var card = Card(LantavoInteractionCategory.UpdatePackage, "/client/updates/pkg{1}.zip");

            Send(card, new byte[] { 4, 5 });

            object[] received = Call(_updates, nameof(ILantavoSoftwareUpdateManager.ReceivedUpdateForVerification));
            // The new name appends the five-digit counter 00001 to the unchanged base name, braces
            // and all.
            string moved = Path.Combine(_updateFolder, "pkg{1}00001.zip");
            // The arguments are the card's custom id, the sending client and the new path.
            Assert.Equal(new object[] { card.CustomId.Value, _client.ClientId, moved }, received);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(moved));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_updateFolder, "pkg{1}.zip")));
        }

        [Fact]
        public void CardsWithoutTemplateOrFileNameAreRefusedAndUnroutedOnesDropped()
        {
            Assert.Throws<ArgumentNullException>(() => _routing.HandleInitiateFileInteraction(null));
            // FileForAdd and RequestFileTransferWithoutClientFileSizeDetection without a template
            // id, and a font path ending in a slash with no file name, are refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => _routing.HandleInitiateFileInteraction(Card(LantavoInteractionCategory.FileForAdd, "/client/plans/plan.pdf")));
            Assert.Throws<ArgumentException>(() => _routing.HandleInitiateFileInteraction(Card(LantavoInteractionCategory.RequestFileTransferWithoutClientFileSizeDetection, "/client/plans/plan.pdf")));
            Assert.Throws<ArgumentException>(() => _routing.HandleInitiateFileInteraction(Card(LantavoInteractionCategory.RequestFontTransfer, "/client/fonts/")));

            // Preview is not routed: there is no exception, and no callback reaches the client
            // within 300 ms.
            _routing.HandleInitiateFileInteraction(Card(LantavoInteractionCategory.Preview, "/client/plans/plan.pdf"));

            Assert.False(_client.Callbacks.TryTake(out _, TimeSpan.FromMilliseconds(300)));
        }

        private LantavoFileInteractionCard Card(LantavoInteractionCategory category, string path, Guid? templateId = null)
        {
            // Every card shares the fingerprint ab12, from which the pooled file name is built.
            var file = new LantavoFileInfoBasic(LocalFileSystem, path) { Fingerprint = "ab12" };
            // The template id is optional here, but cards for adding a file are refused without
            // one.
            return new LantavoFileInteractionCard(_client.ClientId, Guid.NewGuid(), Guid.NewGuid(), category, file, false, templateId);
        }

        /// <summary>Routes the card and plays the client sending the file it is asked for.</summary>
        private void Send(LantavoFileInteractionCard card, byte[] content)
        {
            // Other callbacks may arrive before the reply, so they are skipped until the reply
            // turns up.
            _routing.HandleInitiateFileInteraction(card);
            object[] reply;
            do
            {
                Assert.True(_client.Callbacks.TryTake(out var call, Timeout), "file not asked for");
                reply = call.name == nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply) ? call.args : null;
            }
            while (reply == null);
            // The reply must carry the interaction id, the custom id and true; that true is what
            // this test takes as the request to send the file.
            Assert.Equal(new object[] { card.InteractionId, card.CustomId, true }, reply);
            // Begin, one package, end: the whole content is sent as a single package.
            _transfers.HandleBeginSaveFile(card.InteractionId);
            _transfers.HandleSaveFilePackage(card.InteractionId, content);
            _transfers.HandleEndSaveFile(card.InteractionId);
        }

        private static object[] Call<T>(InterfaceFake<T> fake, string name)
            where T : class
        {
            (string name, object[] args) call;
            do
            {
                // Takes recorded calls in order and discards those with other names until the
                // named call appears or Timeout passes; every call taken, skipped ones included,
                // is gone from the queue.
                Assert.True(fake.Calls.TryTake(out call, Timeout), "no call " + name);
            }
            while (call.name != name);
            return call.args;
        }
    }
}
