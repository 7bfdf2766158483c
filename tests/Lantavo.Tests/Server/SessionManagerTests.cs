/*
 * Tests for LantavoSessionManager, in part together with LantavoCallbackManager, that use fake
 * sessions instead of real channels. They cover log-on, change notifications delivered by the
 * manager's timer, log-off with its event and channel closing, and refusal of a duplicate client
 * id while the first channel is open. They also check that work is refused before Initialize.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.ServiceModel;
    using De.Lantavo.Common;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    public class SessionManagerTests
    {
        /// <summary>
        /// Changes arrive from a timer, not during the call that adds them, so each check waits up
        /// to this long.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void ClientsLogOnGetTheirChangesFromTheTimerAndLogOff()
        {
            using (var sessionManager = new LantavoSessionManager())
            using (var callbackManager = new LantavoCallbackManager(sessionManager))
            {
                // Initialize must come before LogOn, as the last test shows.
                sessionManager.Initialize();
                var loggedOff = new BlockingCollection<Guid>();
                sessionManager.ClientLogOff += (sender, e) => loggedOff.Add(e.ClientId);
                var touch = new FakeSession(Guid.NewGuid(), LantavoClientTypes.TouchClient);
                var printService = new FakeSession(Guid.NewGuid(), LantavoClientTypes.PrintService);

                sessionManager.LogOn(touch);
                sessionManager.LogOn(printService);

                // The callback manager filters by client type, so only the touch client is listed
                // under Touch.
                Assert.Equal(new[] { touch.ClientId }, callbackManager.GetClientIds(LantavoClientTypes.Touch));
                Assert.Same(printService, sessionManager.GetSessionInfoBySessionId(printService.SessionId));

                // Changes are flags that build up per client until the timer sends them. The touch
                // client gets ScanCounter | Printers in a single call, while the print service
                // gets only ScanCounter.
                sessionManager.AddChangeInfoToAllClients(LantavoChanges.ScanCounter);
                sessionManager.AddChangeInfoToClient(touch.ClientId, LantavoChanges.Printers);
                Assert.True(touch.InformedChanges.TryTake(out var touchChanges, Wait));
                Assert.Equal(LantavoChanges.ScanCounter | LantavoChanges.Printers, touchChanges);
                Assert.True(printService.InformedChanges.TryTake(out var printServiceChanges, Wait));
                Assert.Equal(LantavoChanges.ScanCounter, printServiceChanges);

                sessionManager.LogOff(touch.ClientId);

                Assert.True(loggedOff.TryTake(out var clientId, Wait));
                Assert.Equal(touch.ClientId, clientId);
                // Log-off closes the session's channel, raises ClientLogOff and removes the
                // session. After that the callback manager can no longer ping the client, but it
                // can still ping the others.
                Assert.Equal(CommunicationState.Closed, touch.Channel.State);
                Assert.Null(sessionManager.GetSessionInfoByClientId(touch.ClientId));
                Assert.False(callbackManager.TryPing(touch.ClientId));
                Assert.True(callbackManager.TryPing(printService.ClientId));
            }
        }

        [Fact]
        public void AUserClientGetsItsChangesWhileTheUserClientWhoseTurnItIsHasNone()
        {
            using (var sessionManager = new LantavoSessionManager())
            {
                sessionManager.Initialize();
                var first = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
                var second = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
                sessionManager.LogOn(first);
                sessionManager.LogOn(second);

                // The change is queued for the second client only. The first, though logged on
                // earlier, has none and must not hold up the delivery.
                sessionManager.AddChangeInfoToClient(second.ClientId, LantavoChanges.Printers);

                Assert.True(second.InformedChanges.TryTake(out var changes, Wait));
                Assert.Equal(LantavoChanges.Printers, changes);
            }
        }

        [Fact]
        public void ASecondLogOnWithTheSameClientIdIsRefusedWhileTheFirstChannelIsOpen()
        {
            using (var sessionManager = new LantavoSessionManager())
            {
                sessionManager.Initialize();
                var clientId = Guid.NewGuid();
                var first = new FakeSession(clientId, LantavoClientTypes.MonitorUser);
                sessionManager.LogOn(first);

                // While the first session's channel is open, the duplicate log-on throws and the
                // first session stays registered.
                Assert.Throws<LantavoConcurrentLogOnException>(() => sessionManager.LogOn(new FakeSession(clientId, LantavoClientTypes.MonitorUser)));
                Assert.Same(first, sessionManager.GetSessionInfoByClientId(clientId));

                // After the first channel is marked Faulted, the same client id may log on again.
                // The new session replaces the old one and the old channel is closed.
                first.FakeChannel.StateValue = CommunicationState.Faulted;
                var second = new FakeSession(clientId, LantavoClientTypes.MonitorUser);
                sessionManager.LogOn(second);

                Assert.Same(second, sessionManager.GetSessionInfoByClientId(clientId));
                Assert.Equal(CommunicationState.Closed, first.Channel.State);
            }
        }

        [Fact]
        public void TheSessionManagerRefusesWorkBeforeItIsInitialized()
        {
            using (var sessionManager = new LantavoSessionManager())
            {
                var error = Assert.Throws<InvalidOperationException>(() => sessionManager.LogOn(new FakeSession(Guid.NewGuid(), LantavoClientTypes.Watcher)));
                // The error message names the manager's full type name.
                Assert.Contains(typeof(LantavoSessionManager).FullName, error.Message);
            }
        }
    }
}
