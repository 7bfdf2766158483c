/*
 * Tests the file detail manager against real server managers and a real graphics engine command
 * manager limited to one worker, with the job manager faked. Each test starts from a reset data
 * directory that holds one generated image and a single logged-on FakeSession, and it reads the
 * callbacks the server sends to that session from its Callbacks queue in arrival order. The fake
 * job manager answers ConstructNewJobFile with a job file that carries the detail it is given, and
 * it records every call so tests can check which job manager methods were used. The last test
 * drives the offline variant, in which the client detects the file itself and reports the results
 * piece by piece.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.FileSystem;
    using De.Lantavo.Common.Model;
    using De.Lantavo.GraphicsEngine;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Lantavo.Tests.GraphicsEngine;
    using Xunit;

    /// <summary>
    /// The file detail manager detecting a file's size in a real graphics engine worker and telling the client.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class FileDetailManagerTests : IDisposable
    {
        /// <summary>
        /// Generous, because detection runs in a real engine worker.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoCallbackManager _callbackManager;
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoGraphicsCoreCommandManager _commandManager;
        private readonly InterfaceFake<ILantavoJobManager> _jobManager = new InterfaceFake<ILantavoJobManager>();
        /// <summary>
        /// Logged on in the constructor before the callback manager is built.
        /// </summary>
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        private readonly LantavoFileDetailManager _manager;
        private readonly string _image;

        public FileDetailManagerTests()
        {
            // Reset returns the data directory path; the directory is created before the test
            // image is generated in it.
            Directory.CreateDirectory(ServerData.Reset());
            _image = EngineCoreTests.CreateImage(ServerData.Directory);
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            _callbackManager = new LantavoCallbackManager(_sessionManager);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            // One engine thread, so a command that blocks holds the only worker and later commands
            // queue behind it; the cancel test depends on this.
            _settingManager.ServerSetting.NumberOfGffThreads = 1;
            _commandManager = new LantavoGraphicsCoreCommandManager(_settingManager);
            // The fake job file wraps the detail passed as the first argument, which lets tests
            // read the finished detail back out of the job file sent to the client.
            _jobManager.Answer(nameof(ILantavoJobManager.ConstructNewJobFile), a => new LantavoJobFile { FileDetail = (LantavoFileDetail)a[0] })
                .Answer(nameof(ILantavoJobManager.ConstructNewJobPage), a => new LantavoJobPage());
            _manager = new LantavoFileDetailManager(_commandManager, _jobManager.Object, _callbackManager, _settingManager);
        }

        /// <summary>
        /// Disposes in reverse order of construction, starting with the detail manager that uses
        /// all the others.
        /// </summary>
        public void Dispose()
        {
            _manager.Dispose();
            _commandManager.Dispose();
            _settingManager.Dispose();
            _callbackManager.Dispose();
            _sessionManager.Dispose();
        }

        private LantavoFileInteractionCard Card(LantavoInteractionCategory category)
        {
            // Every card belongs to this test's client and its image file; the Guid arguments are
            // new on each call.
            return new LantavoFileInteractionCard(_client.ClientId, Guid.NewGuid(), Guid.NewGuid(), category, new LantavoFileInfo(_image), true, Guid.NewGuid());
        }

        private (string name, object[] args) NextCallback()
        {
            // Fails the test instead of hanging when nothing arrives within Timeout.
            Assert.True(_client.Callbacks.TryTake(out var callback, Timeout), "no callback");
            return callback;
        }

        private string[] JobManagerCalls()
        {
            // Leaves out event subscriptions (add_ accessors), which the fake records as well, so
            // the checks see only job manager method calls.
            return _jobManager.Calls.Select(x => x.name).Where(x => !x.StartsWith("add_")).ToArray();
        }

        [Fact]
        public void ADetectedFileIsSentToTheClientPageByPageAndStored()
        {
            var card = Card(LantavoInteractionCategory.Job);

            // Expected sequence: initialized, one page for the single-page image, then finished
            // with the interaction id and custom id first and the job file third.
            _manager.StartAsynchronousFileSizeDetection(card, _image);

            var init = NextCallback();
            var page = NextCallback();
            var finished = NextCallback();
            Assert.Equal(new[] { "ServiceCallbackHandleFileDetailInitialized", "ServiceCallbackHandlePageDetailFinished", "ServiceCallbackHandleFileDetailFinished" },
                new[] { init.name, page.name, finished.name });
            Assert.Equal(new object[] { card.InteractionId, card.CustomId }, finished.args.Take(2));
            // The fifth argument of the page callback is the page index, here 0 for the only page.
            Assert.Equal(0, page.args[4]);
            var detail = ((LantavoJobFile)finished.args[2]).FileDetail;
            Assert.Equal(LantavoFileType.Image, detail.FileType);
            Assert.Equal(card.FileInfoBasic.Fingerprint, detail.FileFingerprint);
            Assert.Equal(_image, detail.FilePoolFileName);
            // 200 is the width of the image that EngineCoreTests.CreateImage writes.
            Assert.Equal(200, Assert.IsType<LantavoRasterPageDetail>(Assert.Single(detail.PageDetails)).SizePixel.Width);
            Assert.Contains(nameof(ILantavoJobManager.StoreFileDetail), JobManagerCalls());
            // The stored detail is the same object that was sent to the client, not a copy.
            Assert.Same(detail, _jobManager.Calls.Single(x => x.name == nameof(ILantavoJobManager.StoreFileDetail)).args[0]);

            // Once finished, the detail comes from the job manager.
            _manager.GetFileDetailByFingerprint(card.FileInfoBasic.Fingerprint);
            // The lookup shows up as the last job manager call, after StoreFileDetail.
            Assert.Equal(nameof(ILantavoJobManager.RetrieveFileDetailByFingerprint), JobManagerCalls().Last());
        }

        [Fact]
        public void AFailedDownloadGivesTheClientAnErrorDetailAndAnUnknownStoredFileThrows()
        {
            var card = Card(LantavoInteractionCategory.Job);

            // false reports the download as failed, and the client gets an Error detail without
            // any detection.
            _manager.DownloadComplete(card, _image, false);

            var init = NextCallback();
            var finished = NextCallback();
            Assert.Equal(new[] { "ServiceCallbackHandleFileDetailInitialized", "ServiceCallbackHandleFileDetailFinished" }, new[] { init.name, finished.name });
            Assert.Equal(LantavoFileType.Error, ((LantavoJobFile)finished.args[2]).FileDetail.FileType);
            // A failed file is never stored with the job manager.
            Assert.DoesNotContain(nameof(ILantavoJobManager.StoreFileDetail), JobManagerCalls());

            // Starting detection for a Stored card whose detail was never stored throws
            // KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => _manager.StartAsynchronousFileSizeDetection(Card(LantavoInteractionCategory.Stored), _image));
        }

        [Fact]
        public void ACanceledQueuedDetectionIsTakenOutOfTheQueueAndNothingReachesTheClient()
        {
            // A detection of its own holds the only worker until the manager's one is queued.
            var running = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            // Once its handler runs, the blocking command sets running and then waits on release,
            // so it holds the single worker until the test lets it go.
            var blocking = new LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority.Normal, _image, true, true, "blocking", (s, e) => { running.Set(); release.Wait(Timeout); }, null, null);
            // Set when the blocking command finishes; from then on the worker could pick up
            // anything still queued.
            _commandManager.ExecutingCommandFinished += (s, e) => ended.Set();
            _commandManager.AddCommandFromParameter(blocking);
            Assert.True(running.Wait(Timeout));
            var card = Card(LantavoInteractionCategory.Job);
            _manager.StartAsynchronousFileSizeDetection(card, _image);

            // Canceled while still queued behind the blocking command, before release frees the
            // worker.
            _manager.CancelFileSizeDetections(new[] { card.FileInfoBasic.Fingerprint });
            release.Set();

            Assert.True(ended.Wait(Timeout));
            // Two seconds without a callback counts as proof that the canceled detection never
            // ran.
            Assert.False(_client.Callbacks.TryTake(out _, TimeSpan.FromSeconds(2)));
            Assert.Null(_manager.GetFileDetailByFingerprint(card.FileInfoBasic.Fingerprint));
            // The only job manager call is the lookup from the line above: no job file was
            // constructed and nothing was stored.
            Assert.Equal(new[] { nameof(ILantavoJobManager.RetrieveFileDetailByFingerprint) }, JobManagerCalls());
        }

        [Fact]
        public void AClientsDetectionReachesTheClientPageByPageEvenWhenItsEndOvertakesAPage()
        {
            // Built on the same fakes; it asks the client to detect the file and then takes the
            // client's reports.
            var offline = new LantavoFileDetailManagerOffline(_jobManager.Object, _callbackManager, _settingManager);
            var card = Card(LantavoInteractionCategory.AddFileWithoutSizeDetection);
            Guid id = card.InteractionId;

            offline.RequestClientFileSizeDetection(card, _image);
            Assert.Equal("ServiceCallbackRequestFileDetailDetection", NextCallback().name);
            offline.ClientFileDetailInit(id, card.CustomId, new LantavoFileDetail { FileType = LantavoFileType.Image, TotalNumberOfPages = 2 });
            offline.ClientPageDetailDone(id, card.CustomId, new LantavoRasterPageDetail { PageIndex = 0 }, 0);
            // The file-done report comes before the report for page 1, yet both pages must still
            // reach the client before the finished callback.
            offline.ClientFileDetailDone(id, card.CustomId, new LantavoFileDetail { FileType = LantavoFileType.Image, TotalNumberOfPages = 2 });
            offline.ClientPageDetailDone(id, card.CustomId, new LantavoRasterPageDetail { PageIndex = 1 }, 1);
            // Completes the transfer successfully after all the client reports have arrived.
            offline.DownloadComplete(card, _image, true);

            var calls = new[] { NextCallback(), NextCallback(), NextCallback(), NextCallback() };
            Assert.Equal(new[] { "ServiceCallbackHandleFileDetailInitialized", "ServiceCallbackHandlePageDetailFinished", "ServiceCallbackHandlePageDetailFinished", "ServiceCallbackHandleFileDetailFinished" },
                calls.Select(x => x.name));
            // Page indexes 0 and 1 arrive in page order, even though page 1 was reported after the
            // file was done.
            Assert.Equal(new object[] { 0, 1 }, new[] { calls[1].args[4], calls[2].args[4] });
            var detail = ((LantavoJobFile)calls[3].args[2]).FileDetail;
            // The stored detail holds both pages in index order and is tagged with the card's
            // fingerprint.
            Assert.Equal(new[] { 0, 1 }, detail.PageDetails.Select(x => x.PageIndex));
            Assert.Equal(card.FileInfoBasic.Fingerprint, detail.FileFingerprint);
        }
    }
}
