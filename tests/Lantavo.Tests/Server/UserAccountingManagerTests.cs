/*
 * Tests the user accounting manager against a new accounting database and a temporary data
 * directory, both made for each test instance. The constructor logs a fake monitor session into a
 * real session manager and points the static accounting context at the new database. It then gives
 * the seeded roles their features, adds one accounting tag and builds the manager through
 * NewManager. Tests share _manager and may dispose and replace it to simulate a restart, an
 * offline server or the derived manager. Passwords reach authentication only encrypted, through
 * Credential, with the current manager's public master key.
 */
namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;
    using De.Lantavo.Server;
    using De.Lantavo.Server.Logic;
    using Xunit;

    /// <summary>
    /// The user accounting on a new accounting database (holding the built-in users and roles; the tests give the roles features):
    /// users, roles and accounting items saved and read, the log on of a local user, the setting and the licence.
    /// It runs through the base class; the server's manager (the derived one, with the domain users) is created on a
    /// machine in no domain. The accounting context's connection is static, so it runs with the persistence tests.
    /// </summary>
    [Collection(nameof(Lantavo.Tests.Persistence.PersistenceTests))]
    public sealed class UserAccountingManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test creates, uses and
        /// deletes its own database under this name.
        /// </summary>
        private readonly string _database = "lantavo_accounting_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Serves both as the setting's DatabaseDirectory and as the fake's ServerDataDirectory, so
        /// the CSV file of the offline test is read from here; Dispose deletes it recursively.
        /// </summary>
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "lantavo-uam-" + Guid.NewGuid().ToString("N"));
        private readonly LantavoSessionManager _sessionManager = new LantavoSessionManager();
        /// <summary>
        /// Logged on in the constructor, so the manager's change notifications reach its
        /// InformedChanges, which tests read with Take and drain with TryTake.
        /// </summary>
        private readonly FakeSession _client = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
        /// <summary>
        /// Handed only to managers of an online server type; the licence test calls UpdateLicense
        /// on it directly.
        /// </summary>
        private readonly LantavoLicenseManager _licenseManager = new LantavoLicenseManager();
        /// <summary>
        /// The fake setting manager returns this same instance, so changes the manager makes, such
        /// as to PostscriptEnabled, can be read by the test.
        /// </summary>
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Given only to the service technician role; the new-role test expects it to be left out
        /// of a new role's features.
        /// </summary>
        private readonly LantavoFeature _serviceMode = new LantavoFeature { Key = "SERVICE", DisplayName = LantavoFeatureMappingProvider.FEATURE_SERVICE_MODE, IsActive = true };
        private readonly LantavoFeature _print = new LantavoFeature { Key = "PRINT", DisplayName = "Print", IsActive = true };
        /// <summary>
        /// Marked reassignable, unlike the other two; the new-role test asks for it by Id alone.
        /// </summary>
        private readonly LantavoFeature _jobs = new LantavoFeature { Key = "JOBS", DisplayName = "Jobs", IsActive = true, IsReassignable = true };
        /// <summary>
        /// Not readonly because tests dispose and replace it; Dispose disposes whichever manager is
        /// current.
        /// </summary>
        private LantavoUserAccountingManager _manager;
        /// <summary>
        /// The database assigns the tag's Id, so it is read only after SaveChanges.
        /// </summary>
        private int _tagId;

        public UserAccountingManagerTests()
        {
            // Created before the setting points at it.
            Directory.CreateDirectory(_directory);
            _serverSetting = new LantavoServerSetting { DatabaseDirectory = _directory };
            // The session manager is initialized before the client logs on.
            _sessionManager.Initialize();
            _sessionManager.LogOn(_client);
            // The connection string is static, so it is set before the database is initialized and
            // before any context opens.
            LantavoAccountingContext.SetConnectionString(_database, null);
            LantavoDatabaseManagement.InitializeAccountingDatabase(_database, null);
            using (var context = new LantavoAccountingContext())
            {
                // ToDictionary throws on duplicate keys, so this relies on the built-in roles
                // having distinct display names.
                var roles = context.DbRolesQuery().ToDictionary(x => x.DisplayName);
                // Features are added to tracked role entities, so the single SaveChanges below
                // stores them together with the tag.
                roles[LantavoRole.ROLENAME_ADMINISTRATOR].Features.Add(_print);
                roles[LantavoRole.ROLENAME_ADMINISTRATOR].Features.Add(_jobs);
                roles[LantavoRole.ROLENAME_GUEST].Features.Add(_print);
                roles[LantavoRole.ROLENAME_SERVICETECHNICIAN].Features.Add(_serviceMode);
                var tag = new LantavoAccountingTag { DisplayName = "Project" };
                context.DbAccountingTags.Add(tag);
                context.SaveChanges();
                _tagId = tag.Id;
            }

            // Built last so that it reads the roles and tag seeded above.
            _manager = NewManager();
        }

        public void Dispose()
        {
            // The manager is disposed before the session manager it was given, and the database is
            // deleted through a fresh context on the static connection string.
            _manager.Dispose();
            _sessionManager.Dispose();
            using (var context = new LantavoAccountingContext())
            {
                context.Database.Delete();
            }

            Directory.Delete(_directory, true);
        }

        [Fact]
        public void ALocalUserSavedWithAPasswordLogsOnWithItAndGetsATokenInTheSession()
        {
            var admin = _manager.GetRoles(x => x.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR).Single();
            // The password is given in plain text; the two null arguments are the collections that
            // would collect per-user results.
            Assert.True(_manager.SaveUsers(new[] { new LantavoUser { DisplayName = "anna", IsActive = true, IsLocal = true, Password = "pw", Roles = { admin } } }, null, null));

            var anna = _manager.GetUserByName("anna");
            // The password read back is null.
            Assert.Null(anna.Password);
            Assert.Equal(anna.Id, _manager.GetUserBySid(anna.Sid).Id);
            Assert.True(_manager.ValidateUser(anna, "pw"));
            // The three built-in users plus anna, sorted by name.
            Assert.Equal(new[] { "Administrator", "anna", "Guest", "Service" }, _manager.GetUsers(null).Select(x => x.DisplayName).OrderBy(x => x).ToArray());

            var session = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
            // The password travels encrypted: Credential encrypts it with the manager's public
            // master key.
            var result = _manager.AuthenticateUser(Credential("anna", "pw"), session);
            Assert.Equal(anna.Id, result.User.Id);
            Assert.Equal(anna.Id, Assert.Single(session.Authentications).User.Id);

            // A wrong password gives no user; the session holds only the guest's authentication then.
            Assert.Null(_manager.AuthenticateUser(Credential("anna", "wrong"), session));
            Assert.Null(Assert.Single(session.Authentications).User);
            Assert.Null(_manager.GetAuthenticatedUser(Credential("nobody", "pw")));
        }

        [Fact]
        public void TheAdministratorOfANewDatabaseGetsItsFirstPasswordAndAWrongOneGetsTheGuestToken()
        {
            // Sorted by name, so index 0 is Administrator, 1 is Guest and 2 is Service.
            var users = _manager.GetUsers(null).OrderBy(x => x.DisplayName).ToList();
            Assert.Equal(new[] { "Administrator:Administrator", "Guest:Guest", "Service:ServiceTechnician" }, users.Select(x => x.DisplayName + ":" + x.Roles.Single().DisplayName));
            // On a new database each built-in user's Sid is its Id written as a string.
            Assert.All(users, x => Assert.True(x.IsActive && x.IsLocal && x.ServerAuthenticationSecret == null && x.Sid == x.Id.ToString()));
            Assert.Equal(users[1].Sid, _manager.UserSidGuest);

            // Saved with its first password and deactivated: as the only administrator, it is the fallback and active again.
            var administrator = users[0];
            administrator.Password = "first";
            administrator.IsActive = false;
            Assert.True(_manager.SaveUsers(new[] { administrator }, null, null));
            Assert.True(_manager.GetUserByName("Administrator").IsActive);
            var session = new FakeSession(Guid.NewGuid(), LantavoClientTypes.MonitorUser);
            Assert.Equal(administrator.Id, _manager.AuthenticateUser(Credential("Administrator", "first"), session).User.Id);

            Assert.Null(_manager.AuthenticateUser(Credential("Administrator", "wrong"), session));
            Assert.Null(Assert.Single(session.Authentications).User);
        }

        [Fact]
        public void UsersAreUpdatedAndDeletedButTheBuiltInAccountsAndTheLastAdministratorStay()
        {
            var admin = _manager.GetRoles(x => x.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR).Single();
            _manager.SaveUsers(new[] { new LantavoUser { DisplayName = "bert", IsActive = true, IsLocal = true, Roles = { admin } } }, null, null);
            var bert = _manager.GetUserByName("bert");

            // A second user of the same name (regardless of case) is refused.
            var refused = new Collection<(int Id, bool HasBeenSaved)>();
            _manager.SaveUsers(new[] { new LantavoUser { DisplayName = "BERT", IsLocal = true } }, refused, null);
            Assert.Single(_manager.GetUsers(x => x.DisplayName.ToUpper() == "BERT"));
            // The refused user was never stored, so its Id is still 0.
            Assert.Equal((0, false), Assert.Single(refused));

            // The built-in administrator keeps its name and is not deleted; deactivating it while bert is an administrator holds.
            var administrator = _manager.GetUserByName(LantavoUser.USERNAME_ADMINISTRATOR);
            administrator.DisplayName = "root";
            administrator.IsDeleted = true;
            administrator.IsActive = false;
            var detailed = new Collection<(int Id, bool HasBeenSaved)>();
            // The save reports success and the user as saved, though the rename and the deletion
            // are not kept.
            Assert.True(_manager.SaveUsers(new[] { administrator }, detailed, null));
            Assert.Equal((administrator.Id, true), Assert.Single(detailed));
            Assert.False(_manager.GetUserByName(LantavoUser.USERNAME_ADMINISTRATOR).IsActive);
            // Equal means the first queued notification is exactly ChangeRole and no other flag.
            Assert.Equal(LantavoChanges.ChangeRole, _client.InformedChanges.Take());

            // Deleting bert leaves no active administrator: the built-in one is active again.
            bert.IsDeleted = true;
            _manager.SaveUsers(new[] { bert }, null, null);
            Assert.Null(_manager.GetUserByName("bert"));
            Assert.True(_manager.GetUserByName(LantavoUser.USERNAME_ADMINISTRATOR).IsActive);
        }

        [Fact]
        public void ANewRoleGetsTheFixedFeaturesExceptTheServiceModeAndProtectedRolesKeepTheirNames()
        {
            // The feature is referenced only by the Id the database gave _jobs in the constructor.
            _manager.SaveRoles(new[] { new LantavoRole { DisplayName = "Operator", AllowRename = true, AllowDelete = true, Features = { new LantavoFeature { Id = _jobs.Id } } } }, null);
            var role = _manager.GetRoles(x => x.DisplayName == "Operator").Single();
            // Print is added though not asked for, while the service-mode feature, also not
            // reassignable, is not.
            Assert.Equal(new[] { "Jobs", "Print" }, role.Features.Select(x => x.DisplayName).OrderBy(x => x).ToArray());

            // Renamed to an existing name: refused; a role that may not be renamed keeps its name.
            role.DisplayName = LantavoRole.ROLENAME_GUEST.ToLowerInvariant();
            _manager.SaveRoles(new[] { role }, null);
            Assert.Single(_manager.GetRoles(x => x.DisplayName == "Operator"));
            var guest = _manager.LoadGuestRole();
            guest.DisplayName = "Visitor";
            _manager.SaveRoles(new[] { guest }, null);
            Assert.NotNull(_manager.LoadGuestRole());

            // The name is restored so that this save deletes the role and is not refused as a
            // duplicate name again.
            role.DisplayName = "Operator";
            role.IsDeleted = true;
            _manager.SaveRoles(new[] { role }, null);
            Assert.Empty(_manager.GetRoles(x => x.DisplayName == "Operator"));
        }

        [Fact]
        public void AccountingItemsAreFieldsOfTheirTagAndOneWithAPasswordIsCheckedByIt()
        {
            // Bridge and bridge differ only in case; only one of them is kept.
            _manager.SaveAccountingItems(new[] { new LantavoAccountingItem { DisplayName = "Tunnel", Password = "t" }, new LantavoAccountingItem { DisplayName = "Bridge" }, new LantavoAccountingItem { DisplayName = "bridge" } }, _tagId, null);
            // Only one tag exists, so there is exactly one field.
            var field = Assert.Single(_manager.RetrieveAllAccountingFields());
            Assert.Equal(new[] { "Bridge", "Tunnel" }, field.Items.Select(x => x.DisplayName));
            // Items come sorted by name, so index 1 is Tunnel.
            var tunnel = field.Items[1];

            var service = _manager.AccountingItemAuthenticationService;
            // The identifier is the item's Id as text; the item's password is checked.
            Assert.Equal(tunnel.Id, service.Authenticate(new LantavoCredential { Identifier = tunnel.Id.ToString(), Password = "t" }).Id);
            Assert.Null(service.Authenticate(new LantavoCredential { Identifier = tunnel.Id.ToString(), Password = "x" }));
            // An item without a password authenticates with no password given.
            Assert.Equal(field.Items[0].Id, service.Authenticate(new LantavoCredential { Identifier = field.Items[0].Id.ToString() }).Id);

            tunnel.IsDeleted = true;
            _manager.SaveAccountingItems(new[] { tunnel }, _tagId, null);
            Assert.Equal("Bridge", Assert.Single(_manager.RetrieveAccountingField(_tagId).Items).DisplayName);
        }

        [Fact]
        public void TheSettingRenamesFieldsRefusesMultiSelectionWithoutItemsAndIsReadBackAtTheNextStart()
        {
            var setting = _manager.Setting;
            // Field names and restrictions are keyed by the tag's Id.
            setting.FieldNames[_tagId] = "Cost centre";
            setting.FieldRestriction[_tagId] = LantavoAccountingFieldRestriction.MultiSelectionOnServer;
            setting.ClearAccountingAfterSubmitScan = true;
            Assert.True(_manager.SaveSetting(setting));
            // The tag has no items, so the multiple selection is stored as single selection.
            Assert.Equal(LantavoAccountingFieldRestriction.SingleSelectionOnServer, _manager.Setting.FieldRestriction[_tagId]);
            Assert.Equal("Cost centre", _manager.RetrieveAccountingField(_tagId).DisplayName);

            // A new manager over the same database shows the setting was persisted, not only held
            // in memory.
            _manager.Dispose();
            _manager = NewManager();
            Assert.True(_manager.ClearAccountingAfterSubmitScan);
        }

        [Fact]
        public void EnforcedSecurePrintDeactivatesTheGuestAndActivatingTheGuestEndsIt()
        {
            var setting = _manager.Setting;
            setting.EnforceSecuredPrint = true;
            // Enforcing secured print deactivates the built-in guest as part of saving the
            // setting.
            _manager.SaveSetting(setting);
            Assert.True(_manager.EnforceSecuredPrint);
            Assert.False(_manager.GetUserByName(LantavoUser.USERNAME_GUEST).IsActive);

            var guest = _manager.GetUserByName(LantavoUser.USERNAME_GUEST);
            guest.IsActive = true;
            _manager.SaveUsers(new[] { guest }, null, null);
            // Activating the guest again switches the enforcement off.
            Assert.False(_manager.EnforceSecuredPrint);
        }

        [Fact]
        public void ALicenceChangeSetsPostScriptFromTheLicenceAndTellsTheClients()
        {
            // Set true first so that its change to false can only come from the licence update.
            _serverSetting.SystemSetting.WpdSetting.PostscriptEnabled = true;
            // Earlier notifications are drained so that Take below reads the one caused by the
            // licence.
            while (_client.InformedChanges.TryTake(out _))
            {
            }

            _licenseManager.UpdateLicense("ANY-KEY");

            Assert.False(_serverSetting.SystemSetting.WpdSetting.PostscriptEnabled);
            // HasFlag because the notification may carry more flags than the licence change.
            Assert.True(_client.InformedChanges.Take().HasFlag(LantavoChanges.ChangeLicense));
        }

        [Fact]
        public void AnOfflineServerWithoutLicenceManagerSeedsAFieldsItemsOnceFromItsCsvFile()
        {
            // The file name is built from the tag's Id and lies in the server's data directory.
            var file = Path.Combine(_directory, "accounting_items" + _tagId + ".csv");
            // Lines hold a name and an optional password; the entry with no name yields no item.
            File.WriteAllLines(file, new[] { "Tunnel,t", "Bridge", "," });
            // This item is gone after the restart, so the CSV items replace the field's items.
            _manager.SaveAccountingItems(new[] { new LantavoAccountingItem { DisplayName = "Old" } }, _tagId, null);
            _manager.Dispose();

            // An offline server type makes NewManager pass no licence manager.
            _manager = NewManager(LantavoServerType.OfflineWithPrint);

            var items = _manager.RetrieveAccountingField(_tagId).Items;
            Assert.Equal(new[] { "Bridge", "Tunnel" }, items.Select(x => x.DisplayName));
            // Tunnel had a password in the file, so it gets an authentication secret.
            Assert.NotNull(items[1].ServerAuthenticationSecret);
            // The file is removed after it is read, so the next start seeds nothing.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void TheServersManagerOnAMachineInNoDomainReachesNoDomainAndKeepsTheLocalUsers()
        {
            _manager.Dispose();
            // Assigned to _manager as well, so Dispose disposes the derived manager too.
            var manager = (LantavoUserAccountingManager2)(_manager = NewManager(domain: true));
            Assert.Equal(LantavoConnectionState.Disconnected, manager.ConnectionState);
            Assert.Empty(manager.DomainGroups);
            Assert.True(manager.GetUserByName(LantavoUser.USERNAME_ADMINISTRATOR).IsLocal);
            Assert.Null(manager.GetUserByName("nobody"));

            // A domain server named with a user to bind as: no domain controller answers.
            var setting = manager.Setting;
            // A loopback address with bind credentials, where the test expects no domain
            // controller to answer.
            setting.DomainSetting.ServerName = "127.0.0.1";
            setting.DomainSetting.UserName = "admin";
            setting.DomainSetting.Password = "secret";
            // The setting is saved even though the connection then fails.
            Assert.True(manager.SaveSetting(setting));
            Assert.Equal(LantavoConnectionState.ConnectionError, manager.ConnectionState);
            Assert.Empty(manager.DomainGroups);
            Assert.Null(manager.GetUserByName("nobody"));
        }

        /// <summary>
        /// Each call makes a new fake setting manager answering three property getters by accessor
        /// name, but shares the directory, server setting and session manager, so a new manager
        /// sees what an earlier one stored; Initialize runs before the manager is returned.
        /// </summary>
        private LantavoUserAccountingManager NewManager(LantavoServerType serverType = LantavoServerType.OnlineWithPrint, bool domain = false)
        {
            var settingManager = new InterfaceFake<ILantavoSettingManager>()
                .Answer("get_ServerDataDirectory", _ => _directory)
                .Answer("get_ServerSetting", _ => _serverSetting)
                .Answer("get_ServerType", _ => serverType);
            // An offline server type gets no licence manager.
            var licenseManager = serverType.IsOffline() ? null : _licenseManager;
            var manager = domain
                ? new LantavoUserAccountingManager2(settingManager.Object, _sessionManager, licenseManager, new LantavoProviders(), new LantavoSaltGenerator(), true)
                : new LantavoUserAccountingManager(settingManager.Object, _sessionManager, licenseManager, new LantavoProviders(), new LantavoSaltGenerator(), true);
            manager.Initialize();
            return manager;
        }

        private LantavoCredential Credential(string name, string password)
        {
            // Uses the current manager's public master key, so a credential built after _manager
            // is replaced matches the new manager.
            var (publicKey, encrypted, salt, nonce) = new LantavoMasterSecretClientProvider(new LantavoSaltGenerator(), null, _manager.PublicServerMasterKey).Encrypt(password);
            return new LantavoCredential { Identifier = name, PasswordEncrypted = encrypted, PasswordPublicKey = publicKey, PasswordSalt = salt, PasswordNonce = nonce };
        }
    }
}
