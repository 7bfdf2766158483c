/*
 * Exercises the server's file transfer manager in both directions against a fake monitor-user
 * session that records the callbacks addressed to it. The constructor uses a package size of 4
 * bytes and fake job and sheet managers backed by `_pool` and `_sheets`, so each test chooses
 * which fingerprints resolve and to which path. Outgoing files start with `RequestFileUpload` or
 * `InitiateFileInteraction`, wait for the client's reply through
 * `HandleProcessFileInteractionReply`, and are read back in order with `Next` and
 * `ReceivedPackages`. Incoming files go through initiate, begin, packages, then end or cancel, and
 * each reports its outcome to the callback given at initiation.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// Files sent to a client and received from it through the file transfer manager, in packages of the
    /// configured size, as callbacks on the client's session.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class FileTransferManagerTests : IDisposable
    {
        /// <summary>
        /// Bounds each wait for a callback, so a callback that never comes fails the test after 10
        /// seconds instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Ten bytes with a package size of 4 are sent as packages of 4, 4 and 2 bytes.
        /// </summary>
        private static readonly byte[] Content = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        /// <summary>
        /// Fingerprint-to-path map for the fake job manager; a fingerprint missing here is not
        /// resolved at all.
        /// </summary>
        private readonly Dictionary<string, string> _pool = new Dictionary<string, string>();
        /// <summary>
        /// Fingerprint-to-path map for the fake sheet manager, which answers null for a fingerprint
        /// missing here.
        /// </summary>
        private readonly Dictionary<string, string> _sheets = new Dictionary<string, string>();
        private readonly LantavoFileTransferManager _manager;

        public FileTransferManagerTests()
        {
            // Wipes the shared server data directory and recreates it; the collection attribute
            // keeps the tests that share it from running in parallel.
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            // The client is logged on before the manager exists, so callbacks addressed to its
            // `ClientId` land in its `Callbacks` queue.
            _sessionManager.LogOn(_client);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // Set small so that a 10-byte file has to be split into several packages.
            _settingManager.ServerSetting.UploadPackageSize = 4;
            // Filters the requested fingerprints down to those in `_pool`, for example `{"pool",
            // "unknown"}` gives only `"pool"` with its path.
            var jobs = new InterfaceFake<ILantavoJobManager>()
                .Answer(nameof(ILantavoJobManager.GetFilePoolFilePathsByFingerprints), a => ((IEnumerable<string>)a[0]).Where(_pool.ContainsKey).ToDictionary(x => x, x => _pool[x]));
            var sheets = new InterfaceFake<ILantavoSheetManager>()
                .Answer(nameof(ILantavoSheetManager.GetFilePoolFilePathByFingerprint), a => _sheets.TryGetValue((string)a[0], out var path) ? path : null);
            _manager = NewManager(_sessionManager, _settingManager, jobs.Object, sheets.Object);
        }

        /// <summary>
        /// Disposes in the reverse order of creation, so the manager goes before the setting and
        /// session managers it was built on.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// Shared with other tests; the session manager is reached only through a callback manager,
        /// which is how the manager's callbacks get to client sessions.
        /// </summary>
        internal static LantavoFileTransferManager NewManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoJobManager jobs, ILantavoSheetManager sheets)
        {
            return new LantavoFileTransferManager(new LantavoCallbackManager(sessionManager), jobs, settingManager, new LantavoFileSystemFactory(), sheets);
        }

        /// <summary>Takes the client's next callback, which must be the one named.</summary>
        internal static object[] Next(FakeSession client, string name)
        {
            // Blocks for up to `Timeout`; the message names the callback that was expected.
            Assert.True(client.Callbacks.TryTake(out var call, Timeout), "no callback " + name);
            Assert.Equal(name, call.name);
            // Arguments are positional, in the order of the callback's parameters.
            return call.args;
        }

        /// <summary>Takes the begin, package and end callbacks of a sent file and gives the packages.</summary>
        internal static List<byte[]> ReceivedPackages(FakeSession client, Guid interactionId)
        {
            // The begin callback must come first and carry the interaction id as its first
            // argument.
            Assert.Equal(interactionId, Next(client, nameof(ILantavoServiceCallback.ServiceCallbackBeginSaveFile))[0]);
            var packages = new List<byte[]>();
            // Takes package callbacks until one of another kind arrives, normally the end
            // callback, which is consumed and dropped; a timeout also ends the loop. The package
            // bytes are the third argument.
            while (client.Callbacks.TryTake(out var call, Timeout) && call.name == nameof(ILantavoServiceCallback.ServiceCallbackSaveFilePackage))
            {
                packages.Add((byte[])call.args[2]);
            }
            return packages;
        }

        private string WriteFile(string name)
        {
            string path = Path.Combine(ServerData.Directory, name);
            File.WriteAllBytes(path, Content);
            return path;
        }

        [Fact]
        public void APoolFileIsOfferedToTheClientAndSentInPackagesWhenItAnswersThatItNeedsIt()
        {
            _pool["pool"] = WriteFile("pool.pdf");
            var custom = Guid.NewGuid();

            // Returns the fingerprints that could not be resolved: `"pool"` resolves through
            // `_pool`, `"unknown"` does not. With the last flag false, the available file is still
            // offered.
            Assert.Equal(new[] { "unknown" }, _manager.RequestFileUpload(_client.ClientId, custom, LantavoInteractionCategory.SendFileBackToClient, new[] { "pool", "unknown" }, true, false));

            // The offer carries the interaction id, custom id, category and file info at indexes 0
            // to 3.
            object[] offer = Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction));
            var interactionId = (Guid)offer[0];
            var file = (LantavoFileInfoBasic)offer[3];
            Assert.Equal((custom, LantavoInteractionCategory.SendFileBackToClient), ((Guid?)offer[1], (LantavoInteractionCategory)offer[2]));
            Assert.Equal(("pool", _pool["pool"]), (file.Fingerprint, file.FullPath));

            // A reply of true means the client needs the file, which starts the begin, package and
            // end callbacks.
            _manager.HandleProcessFileInteractionReply(_client.ClientId, interactionId, true);

            var packages = ReceivedPackages(_client, interactionId);
            // 10 bytes at 4 per package: 4, 4, then the remaining 2. Joined together, the packages
            // give back the content.
            Assert.Equal(new[] { 4, 4, 2 }, packages.Select(x => x.Length));
            Assert.Equal(Content, packages.SelectMany(x => x));
        }

        [Fact]
        public void ASheetFileStandsInForAPoolFileAndOneMissingFileStopsAllWhenAskedTo()
        {
            _sheets["sheet"] = WriteFile("sheet.pdf");
            // `"gone"` resolves to a path, but no file is written there.
            _pool["gone"] = Path.Combine(ServerData.Directory, "gone.pdf");

            // With file checks on, the missing file is reported as unavailable. Transferring only
            // if nothing is unavailable then offers nothing, not even the sheet file; this is
            // confirmed by 300 ms without a callback.
            Assert.Equal(new[] { "gone" }, _manager.RequestFileUpload(_client.ClientId, null, LantavoInteractionCategory.Preview, new[] { "sheet", "gone" }, true, true));
            Assert.False(_client.Callbacks.TryTake(out _, TimeSpan.FromMilliseconds(300)));

            // Without file checks, existence is not tested, so nothing is unavailable and both
            // files are offered.
            Assert.Empty(_manager.RequestFileUpload(_client.ClientId, null, LantavoInteractionCategory.Preview, new[] { "sheet", "gone" }, false, true));
            var files = new[] { Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction)), Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction)) };
            // The pool file's offer comes before the sheet file's, even though the sheet
            // fingerprint was requested first.
            Assert.Equal(new[] { _pool["gone"], _sheets["sheet"] }, files.Select(x => ((LantavoFileInfoBasic)x[3]).FullPath));
        }

        [Fact]
        public void AnOfferTheClientDeclinesEndsAndAFileThatCannotBeReadIsCancelled()
        {
            string path = WriteFile("file.pdf");
            // The offer callback is taken at once so that the queue holds only what the replies
            // cause.
            Guid declined = _manager.InitiateFileInteraction(_client.ClientId, null, LantavoInteractionCategory.Transfer, new LantavoFileInfo(path), null, null);
            Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction));
            // A decline ends the interaction. The later true reply for the same id sends nothing,
            // or the next callback taken at 133 would be a begin for `declined`.
            _manager.HandleProcessFileInteractionReply(_client.ClientId, declined, false);
            _manager.HandleProcessFileInteractionReply(_client.ClientId, declined, true);

            // The offer still goes out for the deleted path; reading fails only once the client
            // asks for the file, and that yields a cancel callback carrying the interaction id.
            File.Delete(path);
            Guid unreadable = _manager.InitiateFileInteraction(_client.ClientId, null, LantavoInteractionCategory.Transfer, new LantavoFileInfo(path), null, null);
            Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackInitiateFileInteraction));
            _manager.HandleProcessFileInteractionReply(_client.ClientId, unreadable, true);

            Assert.Equal(unreadable, Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackCancelSaveFile))[0]);
        }

        [Fact]
        public void AFileFromTheClientIsKeptOnlyWhenItArrivesWhole()
        {
            // Collects the outcome each incoming transfer reports, in order.
            var results = new List<bool>();
            // The `in` subdirectory is not created by the test, so the first save has to create
            // it.
            string target = Path.Combine(ServerData.Directory, "in", "file.pdf");
            Guid whole = Guid.NewGuid(), shortened = Guid.NewGuid(), cancelled = Guid.NewGuid();

            // The declared size of 10 bytes is what the arriving packages must add up to.
            _manager.HandleInitiateSaveFile(whole, null, target, Content.Length, results.Add);
            // Sends the reply to the client: the interaction id, no custom id, and true.
            _manager.CallProcessFileInteractionReply(_client.ClientId, whole, null, true);
            Assert.Equal(new object[] { whole, null, true }, Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply)));
            _manager.HandleBeginSaveFile(whole);
            // Packages of 4 and 6 bytes add up to the declared 10.
            _manager.HandleSaveFilePackage(whole, Content.Take(4).ToArray());
            _manager.HandleSaveFilePackage(whole, Content.Skip(4).ToArray());
            _manager.HandleEndSaveFile(whole);
            Assert.Equal(Content, File.ReadAllBytes(target));

            // Reuses the same target path; after a transfer that stops at 4 of 10 bytes, not even
            // the file kept by the first transfer remains.
            _manager.HandleInitiateSaveFile(shortened, null, target, Content.Length, results.Add);
            _manager.HandleBeginSaveFile(shortened);
            _manager.HandleSaveFilePackage(shortened, Content.Take(4).ToArray());
            _manager.HandleEndSaveFile(shortened);
            Assert.False(File.Exists(target));

            // All 10 bytes arrive, but the cancel still discards the file.
            _manager.HandleInitiateSaveFile(cancelled, null, target, Content.Length, results.Add);
            _manager.HandleBeginSaveFile(cancelled);
            _manager.HandleSaveFilePackage(cancelled, Content);
            _manager.HandleCancelSaveFile(cancelled);
            Assert.False(File.Exists(target));
            // Only the whole transfer reported success.
            Assert.Equal(new[] { true, false, false }, results);
        }
    }
}
