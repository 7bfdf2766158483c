/*
 * Tests for LantavoSettingManager on a data directory that is reset for each test. The first test
 * checks the values loaded from the app configuration and that changed settings survive disposing
 * one manager and creating another on the same directory. The second test checks that an
 * unreadable setting file is deleted and the configured values are kept. A shared session manager
 * is initialized in the constructor and disposed in Dispose.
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

    [Collection(ServerData.Collection)]
    public sealed class SettingManagerTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor, so the data directory is reset before any
        /// manager is made.
        /// </summary>
        private readonly string _dataDirectory = ServerData.Reset();
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();

        public SettingManagerTests()
        {
            _sessionManager.Initialize();
        }

        public void Dispose()
        {
            _sessionManager.Dispose();
            // The directory is checked first because a test may end without it ever being created.
            if (Directory.Exists(_dataDirectory))
            {
                Directory.Delete(_dataDirectory, true);
            }
        }

        [Fact]
        public void TheAppConfigValuesLoadAndChangedSettingsSurviveARestart()
        {
            var providers = new LantavoProviders();
            // The first manager is disposed before the second is made, so the second sees only
            // what the first persisted.
            using (var settingManager = NewSettingManager(providers))
            {
                LantavoServerSetting setting = settingManager.ServerSetting;

                Assert.Equal(_dataDirectory, settingManager.ServerDataDirectory);
                Assert.Equal(Path.Combine(_dataDirectory, "Database"), setting.DatabaseDirectory);
                Assert.Equal(string.Empty, setting.JobTicketImportDirectory);
                Assert.Equal("LantavoJobs", setting.JobDatabaseName);
                Assert.Equal(Environment.ProcessorCount, setting.NumberOfGffThreads);
                Assert.Equal(2, setting.SystemSetting.HistoryQueueSetting.QueueSize);
                Assert.Contains("exe", setting.SystemSetting.FileFormatSetting.ExcludedFileExtensions);
                Assert.Equal(TimeSpan.FromMinutes(30), setting.SystemSetting.PowerSaveSetting.PowerSaveIdleEvents[LantavoPrinterPowerState.ColdSleep].IdleTime);
                // The workflow setting object is the one handed to the providers, not a copy.
                Assert.Same(setting.SystemSetting.WorkflowSetting, providers.WorkflowSettingProvider.WorkflowSetting);

                setting.ServerSettingDynamic.IsJobManagerPaused = true;
                // The change is made on a deep clone and passed through UpdateSystemSetting, so it
                // is not written into the live setting object.
                LantavoSystemSetting changed = setting.SystemSetting.DeepClone();
                changed.HistoryQueueSetting.QueueSize = 5;
                settingManager.UpdateSystemSetting(changed);
            }

            using (var settingManager = NewSettingManager(new LantavoProviders()))
            {
                Assert.True(settingManager.ServerSetting.ServerSettingDynamic.IsJobManagerPaused);
                Assert.Equal(5, settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.QueueSize);
                // Only QueueSize changes to 5. StoredQueueSize keeps its configured 2.
                Assert.Equal(2, settingManager.ServerSetting.SystemSetting.HistoryQueueSetting.StoredQueueSize);
            }
        }

        [Fact]
        public void AnUnreadableSettingFileIsDeletedAndTheAppConfigValuesStay()
        {
            Directory.CreateDirectory(_dataDirectory);
            string settingFile = Path.Combine(_dataDirectory, "PrintManagementServerSetting.dat");
            // The file holds text that cannot be read as a setting, so the manager must delete it
            // and fall back to the configured values.
            File.WriteAllText(settingFile, "not a setting");

            using (var settingManager = NewSettingManager(new LantavoProviders()))
            {
                Assert.False(settingManager.ServerSetting.ServerSettingDynamic.IsJobManagerPaused);
                Assert.False(File.Exists(settingFile));
            }
        }

        private LantavoSettingManager NewSettingManager(ILantavoProviders providers)
        {
            return ServerData.NewSettingManager(_sessionManager, providers);
        }
    }
}
