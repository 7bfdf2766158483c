/*
 * Tests drive the software update manager through a package's life. A package received for
 * verification goes to a verifying client, and the verification result goes back to the sender. A
 * confirmed install then notifies the clients of a shutdown and triggers the update, while a
 * declined one deletes the package. Each test gets a reset data folder and new session, callback,
 * setting and update managers, with a monitor-user sender already logged on. Callbacks are checked
 * one at a time, in the order each FakeSession queued them.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so the ServerData state reset in the
    /// constructor is not changed by another test of the collection while this one runs.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class SoftwareUpdateTests : IDisposable
    {
        /// <summary>
        /// Upper bound on how long AssertCallback waits for the next queued callback, so a callback
        /// that never comes fails the test after ten seconds instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoCallbackManager _callbackManager;
        private readonly LantavoSettingManager _settingManager;
        private readonly LantavoSoftwareUpdateManager _updateManager;
        /// <summary>
        /// Client that submits packages in these tests and that receives the package status and the
        /// shutdown notices.
        /// </summary>
        private readonly FakeSession _sender = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);

        /// <summary>
        /// The update manager is constructed but not initialized here, so
        /// BeforeItIsInitializedTheManagerOnlyShutsDown can test the uninitialized state while the
        /// other tests call Initialize themselves.
        /// </summary>
        public SoftwareUpdateTests()
        {
            ServerData.Reset();
            _sessionManager.Initialize();
            _callbackManager = new LantavoCallbackManager(_sessionManager);
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            _updateManager = new LantavoSoftwareUpdateManager(_callbackManager, _sessionManager, _settingManager);
            _sessionManager.LogOn(_sender);
        }

        /// <summary>
        /// Disposes in reverse order of construction, so the update manager, which was given the
        /// other three, is released before any of them.
        /// </summary>
        public void Dispose()
        {
            _updateManager.Dispose();
            _settingManager.Dispose();
            _callbackManager.Dispose();
            _sessionManager.Dispose();
        }

        [Fact]
        public void TheUpdateClientVerifiesAPackageTheSenderHearsTheResultAndAConfirmedPackageIsInstalled()
        {
            // The update client logs on before Initialize, and the verify request then goes to it
            // and not to the sender.
            var updater = new FakeSession(Guid.NewGuid(), LantavoClientTypes.UpdateClient);
            _sessionManager.LogOn(updater);
            _updateManager.Initialize();
            var id = Guid.NewGuid();

            // Only the file name is kept: "elsewhere/update_7.zip" becomes
            // ServerData.Directory/Update/update_7.zip, as the assertion below checks.
            string package = _updateManager.CombinePathWithFileName(Path.Combine("elsewhere", "update_7.zip"));
            _updateManager.ReceivedUpdateForVerification(id, _sender.ClientId, package);

            Assert.Equal(Path.Combine(ServerData.Directory, "Update", "update_7.zip"), package);
            AssertCallback(updater, nameof(ILantavoServiceCallback.ServiceCallbackVerifyUpdate), id, package);

            var status = new LantavoUpdatePackageStatus { VersionNumber = "7.0", Verified = true };
            // The status is routed by the package id to the client that submitted that package.
            _updateManager.UpdateVerified(id, status);
            AssertCallback(_sender, nameof(ILantavoServiceCallback.ServiceCallbackNotifyUpdatePackageStatus), id, status);

            // A confirmed install makes both sessions receive the shutdown notice with
            // ConfirmationDialogUpdateApplication, and the update client then receives the trigger
            // with the package id, in that order.
            _updateManager.ConfirmUpdateInstall(id, true);
            AssertCallback(_sender, nameof(ILantavoServiceCallback.ServiceCallbackInformAboutServerShutdown), LantavoShutdownReason.ConfirmationDialogUpdateApplication);
            AssertCallback(updater, nameof(ILantavoServiceCallback.ServiceCallbackInformAboutServerShutdown), LantavoShutdownReason.ConfirmationDialogUpdateApplication);
            AssertCallback(updater, nameof(ILantavoServiceCallback.ServiceCallbackTriggerUpdate), id);
        }

        [Fact]
        public void WithoutAnUpdateClientTheSenderVerifiesThePackageAndADeclinedPackageIsDeleted()
        {
            // With no update-client session, the verify request returns to the sender itself.
            _updateManager.Initialize();
            var id = Guid.NewGuid();
            string package = _updateManager.CombinePathWithFileName("update_8.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            // A real file is written so that its deletion on decline can be observed.
            File.WriteAllText(package, "package");

            _updateManager.ReceivedUpdateForVerification(id, _sender.ClientId, package);
            AssertCallback(_sender, nameof(ILantavoServiceCallback.ServiceCallbackVerifyUpdate), id, package);

            // Declining removes the package file and sends the sender no callback, as the two
            // checks below show.
            _updateManager.ConfirmUpdateInstall(id, false);

            Assert.False(File.Exists(package));
            Assert.Equal(0, _sender.Callbacks.Count);
            // Null arguments are still refused with ArgumentNullException after the package is
            // gone.
            Assert.Throws<ArgumentNullException>(() => _updateManager.UpdateVerified(id, null));
            Assert.Throws<ArgumentNullException>(() => _updateManager.ReceivedUpdateForVerification(id, _sender.ClientId, null));
        }

        [Fact]
        public void BeforeItIsInitializedTheManagerOnlyShutsDown()
        {
            var updater = new FakeSession(Guid.NewGuid(), LantavoClientTypes.UpdateClient);
            _sessionManager.LogOn(updater);

            Assert.Throws<InvalidOperationException>(() => _updateManager.UpdateVerified(Guid.NewGuid(), new LantavoUpdatePackageStatus()));
            Assert.Throws<InvalidOperationException>(() => _updateManager.ConfirmUpdateInstall(Guid.NewGuid(), false));
            Assert.Throws<InvalidOperationException>(() => _updateManager.ReceivedUpdateForVerification(Guid.NewGuid(), _sender.ClientId, "update.zip"));
            Assert.Throws<InvalidOperationException>(() => _updateManager.CombinePathWithFileName("update.zip"));

            // Every logged-on session receives the ShutdownApplication notice, and the update
            // client additionally receives a shutdown trigger after it.
            _updateManager.TriggerShutdown();

            AssertCallback(_sender, nameof(ILantavoServiceCallback.ServiceCallbackInformAboutServerShutdown), LantavoShutdownReason.ShutdownApplication);
            AssertCallback(updater, nameof(ILantavoServiceCallback.ServiceCallbackInformAboutServerShutdown), LantavoShutdownReason.ShutdownApplication);
            AssertCallback(updater, nameof(ILantavoServiceCallback.ServiceCallbackTriggerShutdown));
            // Initialize still succeeds after a shutdown, and a second Initialize is refused.
            _updateManager.Initialize();
            Assert.Throws<InvalidOperationException>(() => _updateManager.Initialize());
        }

        /// <summary>
        /// Takes the next callback from the client's queue, so callbacks must be asserted in the
        /// order they were sent. The name and each argument are compared element by element.
        /// </summary>
        private static void AssertCallback(FakeSession client, string name, params object[] args)
        {
            Assert.True(client.Callbacks.TryTake(out var callback, Wait), name + " was not called");
            Assert.Equal(name, callback.name);
            Assert.Equal(args, callback.args);
        }
    }
}
