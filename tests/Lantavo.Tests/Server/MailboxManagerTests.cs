/*
 * Runs a real mailbox manager on top of a real file transfer manager, and the tests play the
 * client side through a fake session. Download requests become file interactions, which the client
 * completes through the transfer manager, and the mailbox manager then raises DownloadFinished.
 * Browse requests are answered, or refused with an error, through the client's callbacks. Mailbox
 * presets with the same display name get numbered, are stored in the database directory and come
 * back after a restart, and clients are told of the change.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The mailbox manager serving the mailbox of the client's file system (the one it always wires up):
    /// a client's file taken to the server through the file transfer, browsing and its answers, and the
    /// mailbox presets.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class MailboxManagerTests : IDisposable
    {
        /// <summary>
        /// Mailbox id of the client's local file system, used for every client-side path below.
        /// </summary>
        private const int LocalFileSystem = 5;
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly LantavoFileTransferManager _transfers;
        private readonly LantavoMailboxManager _manager;

        public MailboxManagerTests()
        {
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // The database directory must exist before the managers below initialize and store
            // presets.
            Directory.CreateDirectory(_settingManager.ServerSetting.DatabaseDirectory);
            _transfers = FileTransferManagerTests.NewManager(_sessionManager, _settingManager, new InterfaceFake<ILantavoJobManager>().Object, new InterfaceFake<ILantavoSheetManager>().Object);
            _manager = new LantavoMailboxManager(_sessionManager, _settingManager, _transfers, new LantavoCallbackManager(_sessionManager));
            _manager.Initialize();
        }

        public void Dispose()
        {
            // Disposed in reverse order of construction, so the mailbox manager goes before the
            // transfer manager it uses.
            _manager.Dispose();
            _transfers.Dispose();
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void AFileOfTheClientIsTakenToTheServerThroughTheFileTransfer()
        {
            var finished = new BlockingCollection<LantavoDownloadFinishedEventArgs>();
            _manager.DownloadFinished += (s, e) => finished.Add(e);
            string target = Path.Combine(ServerData.Directory, "FilePool", "plan.pdf");
            var request = new LantavoMailboxRequest(LantavoMailboxRequestType.DownloadFile, new LantavoFileInfoBasic(LocalFileSystem, @"C:\plans\plan.pdf"), new LantavoFileInfoBasic(target));
            Guid interaction = Guid.NewGuid(), custom = Guid.NewGuid();

            // A path on the client's own file system has no full path on the server.
            Assert.Null(_manager.GetServerFullPath(new LantavoFileInfoBasic(LocalFileSystem, @"C:\plans\plan.pdf")));
            // The download becomes a file interaction: the client is told to send the file under
            // the given interaction id.
            _manager.MailboxRequest(request, _client.ClientId, interaction, custom);

            // The reply carries the interaction id, the custom id and true for an accepted
            // transfer.
            Assert.Equal(new object[] { interaction, custom, true }, FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackProcessFileInteractionReply)));
            _transfers.HandleBeginSaveFile(interaction);
            _transfers.HandleSaveFilePackage(interaction, new byte[] { 1, 2, 3 });
            // These three calls stand in for the client's upload. Ending the save is what
            // completes the download request.
            _transfers.HandleEndSaveFile(interaction);

            // DownloadFinished may be raised on another thread, so the event is collected in a
            // blocking collection and awaited.
            Assert.True(finished.TryTake(out var e, TimeSpan.FromSeconds(5)));
            Assert.Equal((request, true), (e.Request, e.Successful));
            // The three bytes sent in the package are written to the request's target path.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target));
        }

        [Fact]
        public void TheClientGetsTheRootOfTheMailboxAndAnErrorForWhatTheServerCannotBrowse()
        {
            var root = new LantavoMailboxRequest { RequestType = LantavoMailboxRequestType.Root, SourceMailboxObject = new LantavoMailboxObject(LocalFileSystem, string.Empty, true) };
            // The server answers a children request for C:\plans with PathNotFound.
            var children = new LantavoMailboxRequest { RequestType = LantavoMailboxRequestType.Children, SourceMailboxObject = new LantavoMailboxObject(LocalFileSystem, @"C:\plans", true) };
            // Mailbox 99 is not one the manager serves.
            var unknown = new LantavoMailboxRequest { RequestType = LantavoMailboxRequestType.Root, SourceMailboxObject = new LantavoMailboxObject(99, string.Empty, true) };

            // The answer and the error are matched below by request id, which ties each to its own
            // request and not to the one for mailbox 99.
            _manager.MailboxRequest(unknown, _client.ClientId);
            _manager.MailboxRequest(root, _client.ClientId);
            object[] answer = FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseMailboxObjects));
            _manager.MailboxRequest(children, _client.ClientId);
            object[] error = FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackHandleMailboxResponseError));

            var response = (LantavoMailboxResponse)answer[1];
            // The root answer holds one object, the local file system mailbox itself, with mailbox
            // id 5.
            Assert.Equal((root.RequestId, LantavoMailboxRequestType.Root, LocalFileSystem), ((Guid)answer[0], response.RequestType, Assert.Single(response.MailboxObjects).MailboxId));
            Assert.Equal(children.RequestId, error[0]);
            Assert.Equal(LantavoMailboxErrorType.PathNotFound, ((LantavoMailboxError)error[1]).ErrorType);
        }

        [Fact]
        public void MailboxesOfOneNameAreNumberedAndKeptOverARestartAndClientsAreTold()
        {
            var share = new LantavoMailboxInfo(1, "Share", true, LantavoMailboxGroup.Local, @"\\host\share");

            // ToList enumerates each returned sequence in full, so the first add is done before
            // the second starts.
            _manager.AddUpdatePresets(new[] { share }).ToList();
            // A copy of the same preset with Id 0 is taken as a new preset; its name clashes, so
            // it becomes "Share 1".
            _manager.AddUpdatePresets(new[] { new LantavoMailboxInfo(share) { Id = 0 } }).ToList();

            // Static presets are left out so only the two added presets are compared.
            Assert.Equal(new[] { "Share", "Share 1" }, _manager.Presets.Where(x => x.TagType != LantavoTagType.Static).Select(x => x.DisplayName));
            LantavoChanges change;
            // Drains change notices until one carries the Mailboxes flag, waiting up to five
            // seconds for each.
            do
            {
                Assert.True(_client.InformedChanges.TryTake(out change, TimeSpan.FromSeconds(5)), "clients not told");
            }
            while (!change.HasFlag(LantavoChanges.Mailboxes));
            // Disposed before the restart so the new manager reads what the old one stored.
            _manager.Dispose();
            using (var restarted = new LantavoMailboxManager(_sessionManager, _settingManager, _transfers, new LantavoCallbackManager(_sessionManager)))
            {
                restarted.Initialize();
                Assert.Equal(new[] { "Share", "Share 1" }, restarted.Presets.Where(x => x.TagType != LantavoTagType.Static).Select(x => x.DisplayName));
            }
        }
    }
}
