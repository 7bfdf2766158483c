namespace Lantavo.Tests.Server
{
    using System;
    using System.Threading;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Server;
    using Ninject;
    using Xunit;

    /// <summary>
    /// The server as its start creates it (kernel, managers, the service on net.tcp at a free port on this machine), on
    /// databases of its own and an empty data folder. The tests that start it run alone (the persistence
    /// tests' collection): the job storage is static and the data folder is shared.
    /// </summary>
    internal sealed class StartedServer : IDisposable
    {
        public StartedServer(LantavoServerType serverType = LantavoServerType.OnlineWithPrint)
        {
            ServerData.Reset();
            Host = new LantavoServerHost(serverType, true);
            Setting = Get<ILantavoSettingManager>().ServerSetting;
            Setting.JobDatabaseName = "lantavo_jobs_" + Guid.NewGuid().ToString("N");
            Setting.AccountingDatabaseName = "lantavo_accounting_" + Guid.NewGuid().ToString("N");
            Host.Start("localhost", SmtpServer.FreePort(), false);
            Assert.True(SpinWait.SpinUntil(() => serverType.IsOffline() || Get<ILantavoJobManager>().IsPendingQueueInitialized, TimeSpan.FromSeconds(30)));
        }

        public LantavoServerHost Host { get; }

        /// <summary>The server's setting, with databases of their own.</summary>
        public LantavoServerSetting Setting { get; }

        public T Get<T>()
        {
            return Host.Kernel.Get<T>();
        }

        public void Dispose()
        {
            Host.Dispose();
            LantavoJobStorage.RemoveJobItemsFromCache(null);
            LantavoDatabaseManagement.Initialize(LantavoServerType.OnlineWithPrint);
            DeleteDatabases();
            ServerData.Reset();
        }

        private void DeleteDatabases()
        {
            LantavoJobDefinitionContext.SetConnectionString(Setting.JobDatabaseName, Setting.DatabaseDirectory);
            LantavoAccountingContext.SetConnectionString(Setting.AccountingDatabaseName, Setting.DatabaseDirectory);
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
