/*
 * A server test checks that ending one client's session, either by a log-off or by an aborted
 * channel, still leaves the server serving a third client. Each test gets a fresh StartedServer,
 * which Dispose stops.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>The end of a client's session, through the server's start: the server goes on answering its other clients.</summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class SessionEndTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts its own server.
        /// </summary>
        private readonly StartedServer _server = new StartedServer();

        [Fact]
        public void AClientThatLogsOffAndOneWhoseChannelIsAbortedLeaveTheServerAnsweringAnother()
        {
            using (var other = new ServiceClient(_server.Host.Address))
            using (var leaving = new ServiceClient(_server.Host.Address))
            using (var aborted = new ServiceClient(_server.Host.Address))
            {
                other.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
                var leavingId = Guid.NewGuid();
                leaving.Channel.ServiceLogOn(leavingId, LantavoClientTypes.GenericClient);
                aborted.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient);
                // The server-side channel is taken before log-off, because the session manager
                // drops the session info when a client logs off.
                var leavingChannel = _server.Get<ILantavoSessionManager>().GetSessionInfoByClientId(leavingId).Channel;

                // The client that logs off keeps its channel open: the server closes it.
                leaving.Channel.ServiceLogOff();
                // The client never closes its own channel. The test polls for up to 10 s until the
                // server's end of the channel reaches Closed.
                Assert.True(SpinWait.SpinUntil(() => leavingChannel.State == CommunicationState.Closed, TimeSpan.FromSeconds(10)));
                ((ICommunicationObject)aborted.Channel).Abort();
                // The server has no state to poll for the abort, so a fixed pause gives it time to
                // notice the broken channel.
                Thread.Sleep(500);

                // The test passes if the call returns an empty status instead of failing, which
                // shows the server still answers the remaining client.
                Assert.Empty(other.Channel.ServiceGetStatus());
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
