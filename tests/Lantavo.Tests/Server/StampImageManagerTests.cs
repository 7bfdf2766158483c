/*
 * Tests that the stamp image manager offers a listed stamp image to a client through the file
 * transfer manager, and that the client receives exactly the file's bytes. After the file is
 * deleted, the same request is refused and no callback is sent. The constructor builds sessions,
 * then settings, image presets, stamp presets and file transfers, each initialized before the next
 * one is built from it. Dispose releases them in reverse order.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// A stamp image listed by the image presets and sent to a client through the file transfer manager.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class StampImageManagerTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly LantavoImagePresetManager _images;
        private readonly LantavoStampPresetManager _stamps;
        private readonly LantavoFileTransferManager _transfers;

        public StampImageManagerTests()
        {
            // Reset returns the data directory, which is created here before any manager writes
            // into it.
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The resource directory is created before the image preset manager is built and
            // initialized over it.
            Directory.CreateDirectory(_settingManager.ServerSetting.ResourceDirectory);
            _images = new LantavoImagePresetManager(_sessionManager, _settingManager);
            _images.Initialize();
            _stamps = new LantavoStampPresetManager(_sessionManager, _settingManager, _images);
            _stamps.Initialize();
            // The job and sheet manager dependencies are InterfaceFake objects with no answers set
            // up.
            _transfers = FileTransferManagerTests.NewManager(_sessionManager, _settingManager, new InterfaceFake<ILantavoJobManager>().Object, new InterfaceFake<ILantavoSheetManager>().Object);
        }

        public void Dispose()
        {
            _transfers.Dispose();
            _stamps.Dispose();
            _images.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void AListedStampImageIsSentToTheClientAndAMissingOneIsRefused()
        {
            string image = _images.CombinePathWithFileName("stamp.png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            File.Copy(EngineCoreTests.CreateImage(ServerData.Directory), image);
            // The copied image is registered as a preset, and AddImageEntry reports success with
            // true.
            Assert.True(_images.AddImageEntry(image));
            // The entry is found by the end of its relative file name, because the preset list
            // does not hold full paths.
            LantavoImageEntry entry = _images.Presets.Single(x => x.RelativeFileName.EndsWith("stamp.png", StringComparison.Ordinal));
            var manager = new LantavoStampImageManager(_stamps, _transfers);
            var custom = Guid.NewGuid();

            Assert.True(manager.RequestImageDownload(_client.ClientId, custom, entry));

            object[] offer = FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction));
            // The offer's arguments are the transfer id, the custom id passed in, the category and
            // the file info whose full path is the image.
            Assert.Equal((custom, LantavoInteractionCategory.ImagePresetDownload, image), ((Guid?)offer[1], (LantavoInteractionCategory)offer[2], ((LantavoFileInfoBasic)offer[3]).FullPath));
            // Accepting the offer with the transfer id starts the send, and the packages joined in
            // order must equal the file's bytes.
            _transfers.HandleProcessFileInteractionReply(_client.ClientId, (Guid)offer[0], true);
            Assert.Equal(File.ReadAllBytes(image), FileTransferManagerTests.ReceivedPackages(_client, (Guid)offer[0]).SelectMany(x => x));

            File.Delete(image);
            // With the file deleted, the request returns false, and no callback arrives within 300
            // ms.
            Assert.False(manager.RequestImageDownload(_client.ClientId, custom, entry));
            Assert.False(_client.Callbacks.TryTake(out _, TimeSpan.FromMilliseconds(300)));
        }
    }
}
