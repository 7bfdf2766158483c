/*
 * Tests a server started by StartedServer through a ServiceClient on its address: a log-on returns
 * one version claim, the status and the scaling presets come back, and the answer to constructing
 * a job arrives through a callback. A second log-on with a client id that is already logged on is
 * refused.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>The server as its start runs it: the kernel, the managers it initializes and the service on net.tcp.</summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class ServerStartTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own server, disposed in
        /// Dispose.
        /// </summary>
        private readonly StartedServer _server = new StartedServer();

        [Fact]
        public void AClientLogsOnGetsTheStatusAndPresetsConstructsAJobAndLogsOff()
        {
            using (var client = new ServiceClient(_server.Host.Address))
            {
                var claim = client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient).Single();
                Assert.Equal(LantavoClaim.VersionClaimType, claim.ClaimType);
                // The claim's resource is the version of the server core assembly.
                Assert.Equal(typeof(LantavoServerCore).Assembly.GetName().Version.ToString(), claim.Resource);
                Assert.Empty(client.Channel.ServiceGetStatus());
                // The three presets come back in this order.
                Assert.Equal(new[] { "50 %", "100 %", "200 %" }, client.Channel.ServiceGetScalingPlacementPresetsAsync().Result.Select(x => x.DisplayName));

                var customId = Guid.NewGuid();
                client.Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.LocalPrint });
                // The answer arrives through the callback; its first argument is the result, and
                // its second echoes the custom id.
                var result = client.Next(nameof(ILantavoServiceCallback.ServiceCallbackHandleJobItemResult));
                // A new server has no host printer yet, so there is no default template to build the job from.
                Assert.Equal(LantavoJobItemResult.TemplateNotFound, result[0]);
                Assert.Equal(customId, result[1]);

                client.Channel.ServiceLogOff();
            }
        }

        [Fact]
        public void ASecondLogOnWithTheSameClientIdIsRefusedWhileTheFirstIsOn()
        {
            var clientId = Guid.NewGuid();
            using (var first = new ServiceClient(_server.Host.Address))
            using (var second = new ServiceClient(_server.Host.Address))
            {
                Assert.NotEqual("0.0.0.0", first.Channel.ServiceLogOn(clientId, LantavoClientTypes.GenericClient).Single().Resource);
                Assert.Equal("0.0.0.0", second.Channel.ServiceLogOn(clientId, LantavoClientTypes.GenericClient).Single().Resource);
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
