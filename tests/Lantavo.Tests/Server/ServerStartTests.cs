namespace Lantavo.Tests.Server
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Server;
    using Xunit;

    /// <summary>The server as its start runs it: the kernel, the managers it initializes and the service on net.tcp.</summary>
    [Collection(ServerData.Collection)]
    public sealed class ServerStartTests : IDisposable
    {
        private readonly LantavoServerHost _host;

        public ServerStartTests()
        {
            ServerData.Reset();
            DeleteDatabases();
            _host = new LantavoServerHost(LantavoServerType.OnlineWithPrint, true);
            _host.Start("localhost", FreePort(), false);
        }

        [Fact]
        public void AClientLogsOnGetsTheStatusAndPresetsConstructsAJobAndLogsOff()
        {
            using (var client = new ServiceClient(_host.Address))
            {
                var claim = client.Channel.ServiceLogOn(Guid.NewGuid(), LantavoClientTypes.GenericClient).Single();
                Assert.Equal(LantavoClaim.VersionClaimType, claim.ClaimType);
                Assert.Equal(typeof(LantavoServerCore).Assembly.GetName().Version.ToString(), claim.Resource);
                Assert.Empty(client.Channel.ServiceGetStatus());
                Assert.Equal(new[] { "50 %", "100 %", "200 %" }, client.Channel.ServiceGetScalingPlacementPresetsAsync().Result.Select(x => x.DisplayName));

                var customId = Guid.NewGuid();
                client.Channel.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.LocalPrint });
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
            using (var first = new ServiceClient(_host.Address))
            using (var second = new ServiceClient(_host.Address))
            {
                Assert.NotEqual("0.0.0.0", first.Channel.ServiceLogOn(clientId, LantavoClientTypes.GenericClient).Single().Resource);
                Assert.Equal("0.0.0.0", second.Channel.ServiceLogOn(clientId, LantavoClientTypes.GenericClient).Single().Resource);
            }
        }

        public void Dispose()
        {
            _host.Dispose();
            LantavoJobStorage.RemoveJobItemsFromCache(null);
            DeleteDatabases();
            ServerData.Reset();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The databases of the App.config's names, dropped so that the server starts as a new one.</summary>
        private static void DeleteDatabases()
        {
            var setting = LantavoSettingManager.GetStaticValuesFromAppSettings(false);
            LantavoJobDefinitionContext.SetConnectionString(setting.JobDatabaseName, setting.DatabaseDirectory);
            LantavoAccountingContext.SetConnectionString(setting.AccountingDatabaseName, setting.DatabaseDirectory);
            using (var context = new LantavoJobDefinitionContext())
            {
                context.Database.Delete();
            }

            using (var context = new LantavoAccountingContext())
            {
                context.Database.Delete();
            }
        }
    }
}
