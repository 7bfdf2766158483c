/*
 * Checks that e-mail print and hot folder presets owned by a user are kept active only while that
 * user is known or secure print is off. A single fake user accounting manager feeds both preset
 * managers, and its answers are read from test fields at call time. Flipping those fields changes
 * what the managers see. The e-mail test applies the change through a restart. The hot folder test
 * applies it by raising the fake's recorded SettingChanged handler.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The e-mail print and hot folder presets: user presets without system ones, locked when secure print is
    /// enforced and their user is unknown; the e-mail keywords read again on a restart.
    /// </summary>
    [Collection(ServerData.Collection)]
    public sealed class JobRetrievalPresetTests : IDisposable
    {
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        private readonly LantavoSettingManager _settingManager;
        private readonly InterfaceFake<ILantavoUserAccountingManager> _users = new InterfaceFake<ILantavoUserAccountingManager>();
        /// <summary>
        /// Read by the fake's EnforceSecuredPrint getter on every call, so setting it later changes
        /// the answer without rebuilding the fake.
        /// </summary>
        private bool _enforceSecuredPrint;

        public JobRetrievalPresetTests()
        {
            // Resets the shared server data before each test, so presets stored by an earlier test
            // are not read back in this one.
            ServerData.Reset();
            _sessionManager.Initialize();
            _settingManager = ServerData.NewSettingManager(_sessionManager, new LantavoProviders());
            Directory.CreateDirectory(_settingManager.ServerSetting.DatabaseDirectory);
            // The lambdas run at call time, and GetUsers always answers with a single user,
            // S-known, so any preset owned by another SID counts as an unknown user.
            _users.Answer("get_" + nameof(ILantavoUserAccountingManager.EnforceSecuredPrint), a => _enforceSecuredPrint)
                .Answer(nameof(ILantavoUserAccountingManager.GetUsers), a => new[] { new LantavoUser { Sid = "S-known" } });
        }

        public void Dispose()
        {
            _settingManager.Dispose();
            _sessionManager.Dispose();
        }

        /// <summary>
        /// Builds an active, visible user preset of either preset type, owned by the given SID.
        /// </summary>
        private static T UserPreset<T>(string name, string userSid)
            where T : LantavoListEntry<T>, ILantavoUserListEntry, new()
        {
            var preset = new T { DisplayName = name, TagType = LantavoTagType.User, IsActive = true, IsVisible = true };
            // The SID is written by reflection, through the concrete type's property named after
            // the interface member, so one generic helper serves both preset types.
            typeof(T).GetProperty(nameof(ILantavoUserListEntry.UserSid)).SetValue(preset, userSid);
            return preset;
        }

        [Fact]
        public void OnARestartWithSecurePrintThePresetsOfUnknownUsersAreLockedAndTheKeywordsAreReadAgain()
        {
            using (var first = new LantavoEmailPrintPresetManager(_sessionManager, _settingManager, _users.Object))
            {
                first.Initialize();
                // A fresh database holds no user presets, so the two presets below are the only
                // ones that can come back after the restart.
                Assert.Empty(first.Presets);
                var known = UserPreset<LantavoEmailPrintPreset>("Known", "S-known");
                known.Setting.EmailSendCustomKeywords = "Customer=ACME; Project";
                // ToList enumerates the returned sequence in full before the manager is disposed
                // and its presets are read back.
                first.AddUpdatePresets(new[] { known, UserPreset<LantavoEmailPrintPreset>("Gone", "S-gone") }).ToList();
            }

            // Secure print is turned on only now, so the first manager kept both presets active,
            // and any lock must come from the restart.
            _enforceSecuredPrint = true;
            using (var restarted = new LantavoEmailPrintPresetManager(_sessionManager, _settingManager, _users.Object))
            {
                restarted.Initialize();

                // Expected order is the order the presets were added. Gone is inactive because
                // S-gone is not among the users.
                Assert.Equal(new[] { "Known True", "Gone False" }, restarted.Presets.Select(x => $"{x.DisplayName} {x.IsActive}"));
                LantavoEmailPrintSetting setting = restarted.Presets[0].Setting;
                // "Customer=ACME; Project" splits at the semicolon with the space dropped, and a
                // keyword without "=" gets an empty value.
                Assert.Equal(new[] { "Customer=ACME", "Project=" }, setting.EmailSendCustomKeywordDictionary.Select(x => $"{x.Key}={x.Value}"));
                setting.EmailSendCustomKeywords = "Order=7";
                // Assigning a new keyword string replaces the dictionary rather than merging into
                // it, so only Order=7 is left.
                Assert.Equal("7", Assert.Single(setting.EmailSendCustomKeywordDictionary).Value);
            }
        }

        [Fact]
        public void TurningSecurePrintOnLocksTheHotFolderPresetsOfUnknownUsers()
        {
            using (var manager = new LantavoHotFolderPresetManager(_sessionManager, _settingManager, _users.Object))
            {
                manager.Initialize();
                manager.AddUpdatePresets(new[] { UserPreset<LantavoHotFolderPreset>("Known", "S-known"), UserPreset<LantavoHotFolderPreset>("Gone", "S-gone") }).ToList();
                Assert.All(manager.Presets, x => Assert.True(x.IsActive));
                // The manager subscribed to SettingChanged on the fake, which recorded the add_
                // call; the handler is taken from its first argument so the test can raise the
                // event itself.
                var settingChanged = (EventHandler<EventArgs>)_users.Calls.First(x => x.name == "add_" + nameof(ILantavoUserAccountingManager.SettingChanged)).args[0];

                _enforceSecuredPrint = true;
                // Raising the event with the flag now true makes the running manager re-check its
                // presets with no restart.
                settingChanged(_users.Object, EventArgs.Empty);

                Assert.Equal(new[] { "Known True", "Gone False" }, manager.Presets.Select(x => $"{x.DisplayName} {x.IsActive}"));
            }
        }
    }
}
