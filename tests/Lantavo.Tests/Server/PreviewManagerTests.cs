/*
 * Runs the preview manager against a real graphics engine command manager, while file detail
 * lookup and file transfer are fakes. The constructor writes a test image and has the engine
 * detect its size to get a real file detail. It then gives that detail a fingerprint that the fake
 * lookup answers to. Each request the tests make is observed through the transfer fake's recorded
 * InitiateFileInteraction calls.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Drawing;
    using System.IO;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The preview manager having previews made in a real graphics engine worker and handing them to the file transfer.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class PreviewManagerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for waits on engine results and recorded transfers.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoGraphicsCoreCommandManager _commandManager;
        private readonly InterfaceFake<ILantavoFileTransferManager> _fileTransfer = new InterfaceFake<ILantavoFileTransferManager>();
        private readonly LantavoPreviewManager _manager;
        private readonly LantavoFileDetail _detail;

        public PreviewManagerTests()
        {
            // Reset returns the data directory, which must exist before the test image is written
            // into it.
            Directory.CreateDirectory(ServerData.Reset());
            string image = EngineCoreTests.CreateImage(ServerData.Directory);
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The thread count is set to one before the command manager is created from these
            // settings.
            _settingManager.ServerSetting.NumberOfGffThreads = 1;
            Directory.CreateDirectory(_settingManager.ServerSetting.PreviewDirectory);
            _commandManager = new LantavoGraphicsCoreCommandManager(_settingManager);

            // The file's detail as the size detection gives it.
            var detected = new BlockingCollection<LantavoFileDetail>();
            // The callback may come from the engine's side, so the detail is passed through a
            // blocking collection and awaited with the timeout.
            _commandManager.AddCommandFromParameter(new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Normal, image, true, true, null, null, (s, e) => detected.Add(e.FileDetail), null));
            Assert.True(detected.TryTake(out _detail, Timeout));
            // The fingerprint is the key the tests pass to the request methods, and the pool file
            // name points the engine at the image.
            _detail.FileFingerprint = "fingerprint";
            _detail.FilePoolFileName = image;

            var fileDetails = new InterfaceFake<ILantavoFileDetailManager>()
                .Answer(nameof(ILantavoFileDetailManager.GetFileDetailByFingerprint), a => (string)a[0] == _detail.FileFingerprint ? _detail : null);
            _manager = new LantavoPreviewManager(_commandManager, fileDetails.Object, _fileTransfer.Object, new InterfaceFake<ILantavoJobManager>().Object, _settingManager,
                new InterfaceFake<ILantavoStampPresetProvider>().Object, new InterfaceFake<ILantavoTargetManager>().Object);
        }

        public void Dispose()
        {
            _manager.Dispose();
            _commandManager.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// Takes the next recorded transfer and checks that it is a preview interaction for the
        /// given client and custom id. It returns the file info passed as the fourth argument.
        /// </summary>
        private ILantavoFileInfoBasic NextTransfer(Guid client, Guid customId)
        {
            Assert.True(_fileTransfer.Calls.TryTake(out var call, Timeout), "no transfer");
            Assert.Equal(nameof(ILantavoFileTransferManager.InitiateFileInteraction), call.name);
            Assert.Equal(new object[] { client, customId, LantavoInteractionCategory.Preview }, new[] { call.args[0], call.args[1], call.args[2] });
            return (ILantavoFileInfoBasic)call.args[3];
        }

        [Fact]
        public void APreviewIsMadeOnceAndTransferredToTheClient()
        {
            var client = Guid.NewGuid();
            var customId = Guid.NewGuid();
            // Requests before Initialize throw.
            Assert.Throws<InvalidOperationException>(() => _manager.RequestCustomPreviewTransfer(client, customId, "fingerprint", 0, new LantavoPixelSize(100, 100)));
            _manager.Initialize();

            Assert.True(_manager.RequestCustomPreviewTransfer(client, customId, "fingerprint", 0, new LantavoPixelSize(100, 100)));

            var preview = NextTransfer(client, customId);
            // The preview file name joins fingerprint, page index and requested size, so
            // "fingerprint", 0 and 100 by 100 give fingerprint_0_100x100.png.
            Assert.Equal(Path.Combine(_settingManager.ServerSetting.PreviewDirectory, "fingerprint_0_100x100.png"), preview.FullPath);
            using (var image = Image.FromFile(preview.FullPath))
            {
                // A 100 by 100 request yields a 100 by 50 image, so the preview does not simply
                // fill the square box.
                Assert.Equal(new Size(100, 50), image.Size);
            }

            // The preview made before is transferred again without a new command.
            DateTime made = File.GetLastWriteTimeUtc(preview.FullPath);
            Assert.True(_manager.RequestCustomPreviewTransfer(client, customId, "fingerprint", 0, new LantavoPixelSize(100, 100)));
            Assert.Equal(preview.FullPath, NextTransfer(client, customId).FullPath);
            // An unchanged write time shows the file was not rendered again.
            Assert.Equal(made, File.GetLastWriteTimeUtc(preview.FullPath));

            // A tile preview of that size starts no command, and the path stays free for the next requests.
            Assert.True(_manager.RequestTilePreviewTransfer(client, customId, "fingerprint", 0, new LantavoGffPreviewTile[0], new LantavoPixelSizeWithScaling { TargetSize = new LantavoPixelSize(100, 100) }, null));
            // The tile request has no tiles, and the custom request is then repeated twice, each
            // time receiving the same file.
            for (int i = 0; i < 2; i++)
            {
                Assert.True(_manager.RequestCustomPreviewTransfer(client, customId, "fingerprint", 0, new LantavoPixelSize(100, 100)));
                Assert.Equal(preview.FullPath, NextTransfer(client, customId).FullPath);
            }
        }

        [Fact]
        public void AnUnknownFileOrPageStartsNoPreview()
        {
            _manager.Initialize();

            // A fingerprint the lookup does not know and page index 1 of the known file both
            // return false.
            Assert.False(_manager.RequestCustomPreviewTransfer(Guid.NewGuid(), null, "unknown", 0, new LantavoPixelSize(100, 100)));
            Assert.False(_manager.RequestCustomPreviewTransfer(Guid.NewGuid(), null, "fingerprint", 1, new LantavoPixelSize(100, 100)));
            // One second without a recorded transfer confirms that neither request started one.
            Assert.False(_fileTransfer.Calls.TryTake(out _, TimeSpan.FromSeconds(1)));
        }
    }
}
