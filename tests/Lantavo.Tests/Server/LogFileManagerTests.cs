/*
 * Checks how the log file manager packs log files into a zip and hands it to the mailbox manager
 * as an upload request, and when the requesting client gets its upload callback. The mailbox and
 * accounting managers are fakes that record calls. The test reads those recorded calls to get the
 * manager's UploadFinished handler and the requests it sent. Only mailbox 7 is prepared for
 * uploads, and every prepared upload is staged in one fixed zip file. A missing archive or a
 * mailbox that cannot be prepared ends in a failed callback, and no request reaches the mailbox.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Mailbox;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The server's log files packed into an archive and uploaded into a mailbox for a client.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class LogFileManagerTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        /// <summary>
        /// Logged on in the constructor so callbacks addressed to its client id can be taken from
        /// its queue.
        /// </summary>
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly InterfaceFake<ILantavoMailboxManager> _mailboxes = new InterfaceFake<ILantavoMailboxManager>();
        private readonly InterfaceFake<ILantavoAccountingLogManager> _accounting = new InterfaceFake<ILantavoAccountingLogManager>();
        /// <summary>
        /// Fixed staging zip shared by every prepared upload, so a test can open the packed archive
        /// after the call.
        /// </summary>
        private readonly string _staging;
        private readonly LantavoLogFileManager _manager;

        public LogFileManagerTests()
        {
            Directory.CreateDirectory(ServerData.Reset());
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            _staging = Path.Combine(ServerData.Directory, "staging.zip");
            // The only mailbox preset, Scans, with Id 7; its other arguments only have to build a
            // valid info object.
            var scans = new LantavoMailboxInfo(1, "Scans", true, LantavoMailboxGroup.Scan, string.Empty) { Id = 7 };
            _mailboxes.Answer("get_Presets", a => new ReadOnlyCollection<LantavoMailboxInfo>(new[] { scans }))
                .Answer(nameof(ILantavoMailboxManager.FileUploadPreparations), a => (int)a[3] == 7 ? new LantavoMailboxUploadHelper(_staging, 7, Path.Combine((string)a[0], (string)a[1] + "." + (string)a[2])) : null);
            // Built after the fakes have their answers, since the manager subscribes to the
            // mailbox manager's events as it is constructed.
            _manager = new LantavoLogFileManager(_settingManager, _accounting.Object, _mailboxes.Object, new LantavoCallbackManager(_sessionManager));
        }

        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// Takes recorded mailbox calls in order and drops the others until one with the given name
        /// turns up. Each take waits up to five seconds. Taken calls are gone, so a later search
        /// starts after this one.
        /// </summary>
        private object[] NextMailboxCall(string name)
        {
            (string name, object[] args) call;
            do
            {
                Assert.True(_mailboxes.Calls.TryTake(out call, TimeSpan.FromSeconds(5)), "no call " + name);
            }
            while (call.name != name);
            return call.args;
        }

        [Fact]
        public void TheSystemLogsArePackedAndUploadedAndTheClientIsToldWhenTheUploadEnds()
        {
            // A log under GraphicsEngineDebug in the server data directory; the archive is
            // expected to hold it at that relative path.
            string logs = Path.Combine(_settingManager.ServerDataDirectory, "GraphicsEngineDebug");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "gff.log"), "engine log");
            LantavoLogFileManager.TryCreateProgramDataFiles(_settingManager.ServerDataDirectory);
            // The UploadFinished handler the manager attached while it was built, used below to
            // signal that the upload ended.
            var uploadFinished = (EventHandler<LantavoUploadFinishedEventArgs>)NextMailboxCall("add_UploadFinished")[0];
            var requestId = Guid.NewGuid();

            // Packing is done by the time this returns, as the staging zip is opened straight
            // after.
            _manager.UploadSystemLogFilesToMailbox(requestId, _client.ClientId, 7, "someone@example.com");

            using (ZipArchive zip = ZipFile.OpenRead(_staging))
            {
                // A single entry whose name is relative to the server data directory and uses
                // forward slashes.
                Assert.Equal("GraphicsEngineDebug/gff.log", Assert.Single(zip.Entries).FullName);
            }
            var request = (LantavoMailboxRequest)NextMailboxCall(nameof(ILantavoMailboxManager.MailboxRequest))[0];
            // The request uploads the staging zip into mailbox 7 and carries the e-mail address
            // given to the call.
            Assert.Equal((LantavoMailboxRequestType.Upload, _staging, 7, "someone@example.com"), (request.RequestType, request.SourceMailboxObject.FullPath, request.TargetMailboxObject.MailboxId, request.CurrentRecipientEmailAddress));
            Assert.StartsWith("SystemLog", Path.GetFileName(request.TargetMailboxObject.FullPath), StringComparison.Ordinal);
            // No callback yet: the client is told only when the mailbox reports that the upload
            // ended, checked here over 200 ms.
            Assert.False(_client.Callbacks.TryTake(out _, 200));

            uploadFinished(this, new LantavoUploadFinishedEventArgs(request, true));
            // A second finish for the same request, now failed, must not produce a second
            // callback.
            uploadFinished(this, new LantavoUploadFinishedEventArgs(request, false));

            // One callback, with the caller's request id and the success of the first finish.
            Assert.Equal(new object[] { requestId, true }, FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackHandleServerFileUpload)));
            Assert.False(_client.Callbacks.TryTake(out _, 200));
        }

        [Fact]
        public void AMissingAccountingArchiveOrAMailboxThatCannotTakeTheUploadFailsAtOnce()
        {
            // The first archive path is never created, so the first upload fails before any
            // mailbox call.
            _accounting.Answer(nameof(ILantavoAccountingLogManager.RetrieveRawLogFileArchive), a => Path.Combine(ServerData.Directory, "none.zip"))
                .Answer(nameof(ILantavoAccountingLogManager.AccountingArchiveName), a => "Accounting.zip");
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();

            // Fails at once: the archive named by the accounting manager does not exist.
            _manager.UploadAccountingLogFilesToMailbox(first, _client.ClientId, 7, "/");
            string archive = Path.Combine(ServerData.Directory, "accounting.zip");
            // Writes a real zip with one entry. Disposing the archive on leaving the block flushes
            // it to disk.
            using (ZipFile.Open(archive, ZipArchiveMode.Create).CreateEntry("x").Archive)
            {
            }
            _accounting.Answer(nameof(ILantavoAccountingLogManager.RetrieveRawLogFileArchive), a => archive);
            // The archive exists now, but mailbox 8 gets no upload helper from the fake, so this
            // upload fails too.
            _manager.UploadAccountingLogFilesToMailbox(second, _client.ClientId, 8, "/");

            Assert.Equal(new object[] { first, false }, FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackHandleServerFileUpload)));
            Assert.Equal(new object[] { second, false }, FileTransferManagerTests.Next(_client, nameof(ILantavoServiceCallback.ServiceCallbackHandleServerFileUpload)));
            // The archive of the failed upload is deleted rather than left behind.
            Assert.False(File.Exists(archive));
            // Neither failure sent a request to the mailbox.
            Assert.DoesNotContain(_mailboxes.Calls, x => x.name == nameof(ILantavoMailboxManager.MailboxRequest));
        }
    }
}
