/*
 * Tests the manager that builds the graphics engine package clients download, with a fake transfer
 * manager that only records the interactions started. An upload packs the engine files into a zip
 * in the server data directory, named after the engine version, and starts a `GraphicsEngine`
 * interaction for that archive. `Initialize` removes archives of other versions, and an existing
 * archive of the current version is used as it is rather than rebuilt.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The graphics engine package that clients download.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class GraphicsEngineManagerTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly FileTransfers _transfers = new FileTransfers();
        private readonly LantavoGraphicsEngineManager _manager;

        public GraphicsEngineManagerTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The data directory path comes from the setting manager, so it can only be created
            // after that manager exists.
            Directory.CreateDirectory(_settingManager.ServerDataDirectory);
            // Given the recording fake, so starting an upload only adds an entry to
            // `_transfers.Interactions`.
            _manager = new LantavoGraphicsEngineManager(_transfers, _settingManager);
        }

        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// The version's dots become underscores in the archive name, so version 1.0.0 is stored as
        /// `GraphicsEngine1_0_0.zip`.
        /// </summary>
        private string Archive(string version) => Path.Combine(_settingManager.ServerDataDirectory, "GraphicsEngine" + version + ".zip");

        [Fact]
        public void TheUploadPacksTheEngineFilesOfItsVersionAndSendsThemToTheClient()
        {
            Guid client = Guid.NewGuid(), custom = Guid.NewGuid();

            _manager.InitiateGraphicsEngineUpload(client, custom);

            Assert.Equal("1.0.0", _manager.RetrieveGraphicsEngineVersion());
            // Exactly one interaction starts, and it carries the client id, custom id and category
            // given.
            var (clientId, customId, category, file) = Assert.Single(_transfers.Interactions);
            Assert.Equal((client, custom, LantavoInteractionCategory.GraphicsEngine), (clientId, customId, category));
            Assert.Equal(Archive("1_0_0"), file.FullPath);
            using (ZipArchive zip = ZipFile.OpenRead(file.FullPath))
            {
                // The entries are sorted ordinally so that their order in the zip does not matter;
                // exactly these four files are packed.
                Assert.Equal(new[] { "De.Lantavo.Common.dll", "De.Lantavo.GraphicsEngine.dll", "De.Lantavo.Ipc.exe", "LantavoGffEngine.dll" }, zip.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
                // The packed executable has the uncompressed length of the one in the test's base
                // directory.
                Assert.Equal(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "De.Lantavo.Ipc.exe")).Length, zip.GetEntry("De.Lantavo.Ipc.exe").Length);
            }
        }

        [Fact]
        public void InitializeDeletesTheArchivesOfOtherVersionsAndTheUploadReusesTheCurrentOne()
        {
            // One archive of another version, plus one of the current version whose text shows
            // whether it gets rebuilt.
            File.WriteAllText(Archive("0_9"), "old");
            File.WriteAllText(Archive("1_0_0"), "current");

            _manager.Initialize();
            _manager.InitiateGraphicsEngineUpload(Guid.NewGuid(), null);

            Assert.False(File.Exists(Archive("0_9")));
            // The current archive keeps its text, so the upload reused it instead of packing a new
            // one.
            Assert.Equal("current", File.ReadAllText(Archive("1_0_0")));
            Assert.Equal(Archive("1_0_0"), Assert.Single(_transfers.Interactions).file.FullPath);
        }

        /// <summary>Records the file interactions the manager starts.</summary>
        private sealed class FileTransfers : ILantavoFileTransferManager
        {
            public List<(Guid clientId, Guid? customId, LantavoInteractionCategory category, ILantavoFileInfoBasic file)> Interactions { get; } = new List<(Guid, Guid?, LantavoInteractionCategory, ILantavoFileInfoBasic)>();

            /// <summary>
            /// Records the call and returns a fresh interaction id; `handleInteractionId` is never
            /// called.
            /// </summary>
            public Guid InitiateFileInteraction(Guid clientId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
            {
                Interactions.Add((clientId, customId, interactionCategory, fileInfoBasic));
                return Guid.NewGuid();
            }

            /// <summary>
            /// The remaining members throw, so any use of them by the graphics engine manager fails
            /// the test.
            /// </summary>
            public IEnumerable<string> RequestFileUpload(Guid clientId, Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable) => throw new NotSupportedException();

            public void HandleProcessFileInteractionReply(Guid clientId, Guid interactionId, bool transferNeeded) => throw new NotSupportedException();

            public void CallProcessFileInteractionReply(Guid senderId, Guid interactionId, Guid? customId, bool transferNeeded) => throw new NotSupportedException();

            public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile) => throw new NotSupportedException();

            public void HandleBeginSaveFile(Guid interactionId) => throw new NotSupportedException();

            public void HandleEndSaveFile(Guid interactionId) => throw new NotSupportedException();

            public void HandleCancelSaveFile(Guid interactionId) => throw new NotSupportedException();

            public void HandleSaveFilePackage(Guid interactionId, byte[] package) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}
