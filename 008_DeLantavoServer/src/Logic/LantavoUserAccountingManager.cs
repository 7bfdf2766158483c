/*
 * Manages users, roles, features and accounting items stored through LantavoAccountingContext,
 * with accounting items grouped by accounting tags. It also keeps an accounting setting that is
 * serialized to an XML file in the database directory. The constructor wires up the rotating
 * session salt, the master-secret providers and the authentication services. Initialize must then
 * run once: it loads the setting file, normalizes field restrictions and language values, looks up
 * the guest sid and, on offline servers, seeds items from CSV files. Save methods split their
 * input into deleted and kept entries and write each list in batches of 256, each batch through
 * fresh contexts. They then broadcast a change notice through the session manager, and a shared
 * Lock object serializes most access to Data and the database.
 */
namespace De.Lantavo.Server.Logic
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using Ninject;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Components;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Persistence;

    /// <summary>
    /// Server-side accounting entry point that authenticates credentials, authorizes features, and
    /// persists users, roles and accounting items. It subscribes to license and session-salt events
    /// in the constructor and detaches from both in Dispose.
    /// </summary>
    public class LantavoUserAccountingManager : ILantavoUserAccountingManagerBase, ILantavoUserAccountingProvider, IDisposable
    {
        #region Constants

        /// <summary>
        /// File name of the serialized LantavoUserAccountingManagerData; the constructor joins it
        /// to the server's DatabaseDirectory.
        /// </summary>
        public const string ACCOUNTINGSETTING_FILE_NAME = "accounting.xml";

        /// <summary>
        /// Base name for per-tag CSV import files; the constructor turns it into a pattern with a
        /// "{0}" slot that SeedAccountingItemsFromFiles fills with a tag id.
        /// </summary>
        public const string ACCOUNTINGITEMS_FILE_BASE_NAME = "accounting_items.csv";

        /// <summary>
        /// Batch size for saving and deleting. For example, 600 items are written as two batches of
        /// 256 and one of 88, each batch in its own contexts with its own SaveChanges.
        /// </summary>
        private const int MAXIMUM_PROCESSED_ACCOUNTING_ITEMS = 256;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Feature names that AdjustFeaturesOfNewRole never adds to a new role automatically, even
        /// when the feature is fixed and active.
        /// </summary>
        private static readonly List<string> _featuresOnlyForService = new List<string>(1)
        {
            LantavoFeatureMappingProvider.FEATURE_SERVICE_MODE
        };

        /// <summary>
        /// Session salt shared by both master-secret providers; its SessionSaltChanged event is
        /// forwarded to all clients.
        /// </summary>
        private readonly LantavoPeriodicChangingSessionSalt _changingSessionSalt;
        private readonly LantavoMasterSecretClientProvider _masterSecretClientProvider;
        /// <summary>
        /// Full path of the setting file, read by ReadSetting and written by SaveSettingToFile.
        /// </summary>
        private readonly string _accountingSettingFilePath;
        /// <summary>
        /// Path pattern with a "{0}" placeholder for the tag id, used when looking for CSV import
        /// files.
        /// </summary>
        private readonly string _accountingItemsFilePathPattern;
        private readonly LantavoServerType _serverType;
        private readonly ILantavoSaltGenerator _saltGenerator;

        /// <summary>
        /// Captured from the setting manager only after the constructor has checked that it is not
        /// null.
        /// </summary>
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Guards only the lazy creation of _tags and is kept separate from Lock.
        /// </summary>
        private readonly object _tagsLock = new object();

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Validates the dependencies, picks a persistent or a non-rotating salt setup, and builds
        /// the crypto and authentication objects in an order where each step needs the ones before
        /// it.
        /// </summary>
        [Inject]
        public LantavoUserAccountingManager(
            ILantavoSettingManager settingManager,
            ILantavoSessionManager sessionManager,
            ILantavoLicenseManager licenseManager,
            ILantavoProviders providers,
            ILantavoSaltGenerator saltGenerator,
            bool useEncryption)
        {
            // Null checks come first so that a missing dependency throws before any state is built
            // or any event is subscribed.
            _saltGenerator = saltGenerator ?? throw new System.ArgumentNullException(nameof(saltGenerator));
            SettingManager = settingManager ?? throw new ArgumentNullException(nameof(settingManager));
            SessionManager = sessionManager ?? throw new ArgumentNullException(nameof(sessionManager));
            Providers = providers ?? throw new ArgumentNullException(nameof(providers));

            // Both checks run before any value is read from the setting manager, so the rest of
            // the constructor can rely on a data directory and a server setting being present.
            if (settingManager.ServerDataDirectory is null)
            {
                throw new ArgumentException("ServerDataDirectory is null", nameof(settingManager));
            }

            if (settingManager.ServerSetting is null)
            {
                throw new ArgumentException("ServerSetting is null", nameof(settingManager));
            }

            _serverType = settingManager.ServerType;
            // Offline mode is the only case in which the license manager may be null.
            var isOffline = LantavoNewToolsPortable.IsOffline(_serverType);
            _serverSetting = settingManager.ServerSetting;
            var serverDataDirectory = settingManager.ServerDataDirectory;

            // On an online server a null license manager throws. Offline, whatever was passed is
            // kept, including null.
            LicenseManager = isOffline ? licenseManager : licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            // With a license manager, authorization runs through a postprocessor built from that
            // manager and a feature mapping provider, and the manager's LicenseChanged event is
            // handled. Without one, the authorization service has no postprocessors.
            if (LicenseManager != null)
            {
                LicenseManager.LicenseChanged += LicenseManager_LicenseChanged;
                AuthorizationService = new LantavoAuthorizationService(new LantavoFilterActiveDongleFeaturesPostprocessor(LicenseManager, new LantavoFeatureMappingProvider()));
            }
            else
            {
                AuthorizationService = new LantavoAuthorizationService(Array.Empty<ILantavoAuthorizationPostprocessor>());
            }

            // With encryption the salt is given the server data directory. Without it, no
            // directory is given and TimerInterval is set to 0. CacheDomainUser follows the same
            // flag.
            if (useEncryption)
            {
                LantavoTracer.TraceInfo("Encryption is on");
                _changingSessionSalt = new LantavoPeriodicChangingSessionSalt(serverDataDirectory, null, _saltGenerator);
                CacheDomainUser = true;
            }
            else
            {
                LantavoTracer.TraceWarning("Encryption is off");
                _changingSessionSalt = new LantavoPeriodicChangingSessionSalt(null, null, _saltGenerator)
                {
                    TimerInterval = 0
                };
                CacheDomainUser = false;
            }

            // The salt is initialized before the handler is attached, so any SessionSaltChanged
            // raised during initialization is not forwarded to clients.
            _changingSessionSalt.InitPeriodicChangingSalt();
            _changingSessionSalt.SessionSaltChanged += ChangingSessionSalt_SessionSaltChanged;

            // The server provider is built first because the client provider needs its
            // PublicServerMasterKey. Both providers share the salt object and are registered on
            // Data.DomainSetting, one for decrypting and one for encrypting the master secret.
            MasterSecretServerProvider = new LantavoMasterSecretServerProvider(serverDataDirectory, _saltGenerator, _changingSessionSalt);
            Data.DomainSetting.MasterSecretDecryptionProvider = MasterSecretServerProvider;

            _masterSecretClientProvider = new LantavoMasterSecretClientProvider(_saltGenerator, _changingSessionSalt, MasterSecretServerProvider.PublicServerMasterKey);
            Data.DomainSetting.MasterSecretEncryptionProvider = _masterSecretClientProvider;

            // Both authentication services are handed this instance and the salt generator; the
            // save paths later use them to check and create credentials.
            UserAuthenticationService = new LantavoUserAuthenticationService(this, _saltGenerator);
            AccountingItemAuthenticationService = new LantavoAccountingItemAuthenticationService(this, _saltGenerator);

            // The setting path is the database directory joined with "accounting.xml". The items
            // pattern keeps a "{0}" slot for the tag id.
            _accountingSettingFilePath = Path.Combine(_serverSetting.DatabaseDirectory, ACCOUNTINGSETTING_FILE_NAME);
            _accountingItemsFilePathPattern = LantavoImportExportTools.Combine(_serverSetting.DatabaseDirectory, ACCOUNTINGITEMS_FILE_BASE_NAME, "{0}");
        }

        #endregion Constructors and Destructors

        #region Protected Properties

        protected ILantavoSettingManager SettingManager { get; }

        protected ILantavoLicenseManager LicenseManager { get; }

        protected ILantavoSessionManager SessionManager { get; }

        protected ILantavoAuthorizationService AuthorizationService { get; }

        protected ILantavoProviders Providers { get; }

        /// <summary>
        /// Set only by Initialize when it is called with derived false; a second call then throws.
        /// </summary>
        protected bool Initialized { get; set; }

        /// <summary>
        /// Becomes true once Dispose(bool) has run; after that OnSettingChanged no longer raises
        /// events.
        /// </summary>
        protected bool Disposed { get; private set; }

        /// <summary>
        /// Each read returns a new default LantavoConnectionState; derived classes can override it.
        /// </summary>
        public virtual LantavoConnectionState ConnectionState => new LantavoConnectionState();

        /// <summary>
        /// Shared monitor for Data and database work. Monitors are reentrant, so nested calls on
        /// the same thread do not deadlock, for example SaveSetting calling into
        /// UpdateIsActiveOfGuestUser and then SaveUsers.
        /// </summary>
        protected object Lock { get; } = new object();

        #endregion Protected Properties

        #region Public Properties

        /// <summary>
        /// The constructor sets it to true when encryption is on and false otherwise.
        /// </summary>
        public virtual bool CacheDomainUser { get; set; }

        /// <summary>
        /// Guest user's id as text, filled in Initialize. It stays null when no guest exists or the
        /// lookup fails.
        /// </summary>
        public string UserSidGuest { get; private set; }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        /// Raised by OnSettingChanged after SaveSetting changes the setting, renames a tag, or
        /// adjusts a restriction.
        /// </summary>
        public event EventHandler<EventArgs> SettingChanged;

        #endregion Public Events

        #region Public Indexers

        /// <summary>
        /// Created in the constructor and disposed in Dispose. GetAuthenticatedUser and
        /// AuthenticateUser pass it to credentials to decrypt passwords.
        /// </summary>
        public LantavoMasterSecretServerProvider MasterSecretServerProvider { get; }

        #endregion Public Indexers

        #region Public Methods and Operators

        /// <summary>
        /// Does nothing after disposal; otherwise raises SettingChanged through the Raise extension
        /// and discards its result.
        /// </summary>
        protected void OnSettingChanged()
        {
            if (Disposed)
            {
                return;
            }

            _ = SettingChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read under Lock so it does not overlap other work on the provider.
        /// </summary>
        public string PublicServerMasterKey
        {
            get
            {
                lock (Lock)
                {
                    return MasterSecretServerProvider?.PublicServerMasterKey;
                }
            }
        }

        public ILantavoAuthenticationService<LantavoUser> UserAuthenticationService { get; }

        public ILantavoAuthenticationService<LantavoAccountingItem> AccountingItemAuthenticationService { get; }

        /// <summary>
        /// These four flags read straight from Data without taking Lock.
        /// </summary>
        public bool EnforceSecuredPrint => Data.EnforceSecuredPrint;

        public bool ClearAccountingAfterSubmitPrint => Data.ClearAccountingAfterSubmitPrint;

        public bool ClearAccountingAfterSubmitCopy => Data.ClearAccountingAfterSubmitCopy;

        public bool ClearAccountingAfterSubmitScan => Data.ClearAccountingAfterSubmitScan;

        /// <summary>
        /// Merged setting state. ReadSetting fills it from the file, SaveSetting updates it, and
        /// the restriction checks adjust its FieldRestrictions.
        /// </summary>
        protected LantavoUserAccountingManagerData Data { get; } = new LantavoUserAccountingManagerData();

        /// <summary>
        /// Loads the tags once under _tagsLock. The same list instance is returned on every later
        /// call, and it is returned after the lock has been released. If the database could not be
        /// opened the first time, the list stays empty and is never reloaded.
        /// </summary>
        public IEnumerable<LantavoAccountingTag> Tags
        {
            get
            {
                lock (_tagsLock)
                {
                    if (_tags is null)
                    {
                        _tags = new List<LantavoAccountingTag>();
                        CreateTags();
                    }
                }

                return _tags;
            }
        }

        /// <summary>
        /// Public entry point; passes derived false so that this class marks itself as initialized.
        /// </summary>
        public virtual void Initialize()
        {
            this.Initialize(false);
        }

        /// <summary>
        /// Derived classes call this with true: the base steps run, but the subclass sets
        /// Initialized after its own work. The setting file is read first because the restriction
        /// checks and later steps read Data.
        /// </summary>
        protected virtual void Initialize(bool derived)
        {
            if (Initialized)
            {
                throw new InvalidOperationException(LantavoCommonResource.SingletonAlreadyInitialized.ExceptionFormat(GetType().FullName));
            }

            ReadSetting();

            // Checks tag ids 1 and 2. A tag with no stored restriction gets
            // SingleSelectionOnServer. A multi-selection restriction on a tag without active items
            // is downgraded and written to file.
            _ = CheckAndAdjustAccountingFieldRestriction(1);
            _ = CheckAndAdjustAccountingFieldRestriction(2);

            CheckAndCorrectLanguageAssignments();

            //get userSid for allowed user guest
            UserSidGuest = GetUserByName(LantavoUser.USERNAME_GUEST)?.Sid;

            // Only offline servers import CSV files into the database at start-up.
            if (LantavoNewToolsPortable.IsOffline(_serverType))
            {
                SeedAccountingItemsFromFiles();
            }

            // Registers this instance with the shared providers only after all loading has
            // finished.
            Providers.UserAccountingProvider = this;

            if (!derived)
            {
                Initialized = true;
            }
        }

        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoUser user)
        {
            return AuthorizationService.AuthorizeFeaturesFor(user);
        }

        public IEnumerable<LantavoClaim> AuthorizeFeaturesFor(LantavoRole role)
        {
            return AuthorizationService.AuthorizeFeaturesFor(role);
        }

        /// <summary>
        /// Password check for active local users only: inactive or non-local users fail whatever
        /// the password. A null user or password throws.
        /// </summary>
        public virtual bool ValidateUser(LantavoUser user, string password)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            if (password is null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // user is valid, if the password matches and the user is active
            // and the user is local
            return user.IsActive && user.IsLocal && LantavoCryptoHelper.CheckSecret(user.ServerAuthenticationSecret, user.ServerAuthenticationSalt, password);
        }

        /// <summary>
        /// Looks the user up by display name, then requires the user to be neither deleted nor
        /// inactive before the password is decrypted and checked. An unknown, inactive, deleted or
        /// failed user yields null, and each outcome is traced. A null Identifier skips the lookup
        /// and also yields null.
        /// </summary>
        public LantavoUser GetAuthenticatedUser(ILantavoCredential credential)
        {
            if (credential is null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            LantavoUser user = null;
            var cachedUser = credential.Identifier != null ? GetUserByName(credential.Identifier) : null;
            if (cachedUser != null)
            {
                if (!cachedUser.IsDeleted && cachedUser.IsActive)
                {
                    // The credential decrypts its password with the server master-secret provider
                    // before AuthenticateUser compares it.
                    credential.SetDecryptedPassword(this.MasterSecretServerProvider);
                    if (AuthenticateUser(cachedUser, credential))
                    {
                        user = cachedUser;
                        LantavoTracer.TraceInfo("Successful authentication of user '" + cachedUser.DisplayName + "'.");
                    }
                    else
                    {
                        LantavoTracer.TraceInfo($"User '{cachedUser.DisplayName}' couldn't be authenticated.");
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("User '" + cachedUser.DisplayName + "' inactive or deleted.");
                }
            }
            else
            {
                LantavoTracer.TraceInfo("User '" + credential.Identifier + "' not found.");
            }

            return user;
        }

        /// <summary>
        /// Compares DisplayName with == inside the query that GetFirstUser builds, so the service
        /// user is also found. A failed query yields null.
        /// </summary>
        public virtual LantavoUser GetUserByName(string userName)
        {
            if (userName is null)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            return GetFirstUser(x => x.DisplayName == userName);
        }

        /// <summary>
        /// Authenticates credentials within a session and returns the user with its claims, or
        /// null. When no user matches, the guest role's features are still evaluated and a token is
        /// still added to the session, but the method returns null. Any exception is traced and
        /// also returns null.
        /// </summary>
        public LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials, LantavoSessionInfo currentSession)
        {
            // A null session returns null before Lock is taken or the credentials are touched.
            if (currentSession is null)
            {
                return null;
            }

            try
            {
                lock (Lock)
                {
                    // Authentication and the session update run under Lock, so clearing and adding
                    // authentications cannot interleave with another call.
                    var user = UserAuthenticationService.Authenticate(credentials);

                    List<LantavoFeature> baseFeatures;
                    List<LantavoClaim> claims;

                    if (user != null)
                    {
                        // baseFeatures is copied only so the trace can report how many claims were
                        // granted out of how many features.
                        var userFeatures = user.GetFeatures();
                        baseFeatures = new List<LantavoFeature>(userFeatures.Count);
                        baseFeatures.AddRange(userFeatures);

                        claims = AuthorizationService.AuthorizeFeaturesFor(user).ToList();

                        currentSession.Authentications?.Where(x => x.User?.Id == user.Id).ToList();
                    }
                    else
                    {
                        // LoadGuestRole returns null when no guest role exists. Reading Features
                        // then throws, and the catch turns that into a null result.
                        var role = LoadGuestRole();

                        var roleFeatures = role.Features;
                        baseFeatures = new List<LantavoFeature>(roleFeatures.Count);
                        baseFeatures.AddRange(roleFeatures);

                        claims = AuthorizationService.AuthorizeFeaturesFor(role).ToList();
                    }

                    LantavoTracer.TraceInfo($"Authentication returned {claims.Count} out of {baseFeatures.Count} claims: {string.Join<object>(",", claims.Select(x => (object)x.Resource))}.");

                    // Non-external clients keep one authentication per session. External clients
                    // can hold several authentications at once.
                    if (currentSession.ClientType != LantavoClientTypes.ExternalClient)
                    {
                        // Keep sessions unique (except ExternalClient)
                        currentSession.ClearAuthentications();
                    }

                    // A token is added even when user is null, which is the guest case.
                    var token = currentSession.AddAuthentication(user);

                    // The session token is appended as an authentication claim, with an empty
                    // string as the third argument.
                    claims.Add(new LantavoClaim(LantavoClaim.AuthenticationClaimType, token.ToString(), string.Empty));

                    LantavoTracer.TraceInfo($"User '{user?.DisplayName}' authenticated with Token {token}. Claims received {string.Join(",", claims)}");

                    return user != null ? new LantavoAuthenticationContainer(user, claims) : null;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return null;
            }
        }

        /// <summary>
        /// The credential identifier must match the user name, ignoring case. A hardware-token
        /// credential must equal the stored card number of a user who is allowed to log in by card.
        /// Any other credential passes if the password matches the stored secret and salt, or if
        /// the token matches against the two session salts and the secret.
        /// </summary>
        public virtual bool AuthenticateUser(LantavoUser user, ILantavoCredential credential)
        {
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            if (credential is null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            if (!user.DisplayName.Equals(credential.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            credential.SetDecryptedPassword(this.MasterSecretServerProvider);

            // Example: PasswordIsHardwareToken true, AllowAuthenticateByCard true, CardNumber
            // "1234" and Password "1234" gives true. An empty CardNumber gives false whatever the
            // password is.
            return credential.PasswordIsHardwareToken
                ? user.AllowAuthenticateByCard && !string.IsNullOrEmpty(user.CardNumber) && user.CardNumber == credential.Password
                : LantavoCryptoHelper.CheckSecret(user.ServerAuthenticationSecret, user.ServerAuthenticationSalt, credential.Password)
                || LantavoCryptoHelper.CheckToken(credential.Token, credential.SessionSalt, credential.SessionSalt2, user.ServerAuthenticationSecret);
        }

        /// <summary>
        /// Loads every feature and role in a fresh context without taking Lock. If either query
        /// fails, both lists come back empty rather than one of them partly filled.
        /// </summary>
        public Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> AllRolesAndFeatures
        {
            get
            {
                List<LantavoRole> roles;
                List<LantavoFeature> features;

                using (var context = new LantavoAccountingContext())
                {
                    try
                    {
                        var f = new List<LantavoFeature>();
                        f.AddRange(context.DbFeatures);
                        features = f;

                        var r = new List<LantavoRole>();
                        r.AddRange(context.DbRolesQuery());
                        roles = r;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceDebug(ex.MessageAndType());

                        roles = new List<LantavoRole>();
                        features = new List<LantavoFeature>();
                    }
                }

                return new Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(roles, features);
            }
        }

        /// <summary>
        /// Same as AllRolesAndFeatures plus users, and done under Lock. A failure in any of the
        /// three queries empties all three lists.
        /// </summary>
        public virtual Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> AllUsersRolesAndFeatures
        {
            get
            {
                List<LantavoUser> users;
                List<LantavoRole> roles;
                List<LantavoFeature> features;

                lock (Lock)
                {
                    using (var context = new LantavoAccountingContext())
                    {
                        try
                        {
                            var f = new List<LantavoFeature>();
                            f.AddRange(context.DbFeatures);
                            features = f;

                            var r = new List<LantavoRole>();
                            r.AddRange(context.DbRolesQuery());
                            roles = r;

                            var u = new List<LantavoUser>();
                            u.AddRange(context.DbUsersQuery());
                            users = u;
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceDebug(ex.MessageAndType());

                            users = new List<LantavoUser>();
                            roles = new List<LantavoRole>();
                            features = new List<LantavoFeature>();
                        }
                    }
                }

                return new Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>>(users, roles, features);
            }
        }

        /// <summary>
        /// Queries users including the service user and applies the predicate inside the query. A
        /// null predicate returns every user, and any failure returns an empty list.
        /// </summary>
        public virtual IEnumerable<LantavoUser> GetUsers(Expression<Func<LantavoUser, bool>> predicate)
        {
            var users = new List<LantavoUser>();

            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    var all = context.DbUsersQuery(false, includeServiceUser: true);
                    if (predicate != null)
                    {
                        users = new List<LantavoUser>();
                        users.AddRange(all.Where(predicate));
                    }
                    else
                    {
                        users = new List<LantavoUser>();
                        users.AddRange(all);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());

                    users = new List<LantavoUser>();
                }
            }

            return users;
        }

        /// <summary>
        /// Returns the first match or null. Failures are traced at debug level and also return
        /// null, so a null result cannot tell "not found" apart from a database error.
        /// </summary>
        public virtual LantavoUser GetFirstUser(Expression<Func<LantavoUser, bool>> predicate)
        {
            LantavoUser user;

            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    var all = context.DbUsersQuery(false, includeServiceUser: true);
                    user = predicate == null ? all.FirstOrDefault() : all.FirstOrDefault(predicate);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());

                    user = null;
                }
            }

            return user;
        }

        /// <summary>
        /// Same pattern as GetUsers for roles: a null predicate returns every role, and a failure
        /// returns an empty list.
        /// </summary>
        public virtual IEnumerable<LantavoRole> GetRoles(Expression<Func<LantavoRole, bool>> predicate)
        {
            var foundRoles = new List<LantavoRole>();

            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    var all = context.DbRolesQuery(false);
                    if (predicate != null)
                    {
                        foundRoles = new List<LantavoRole>();
                        foundRoles.AddRange(all.Where(predicate));
                    }
                    else
                    {
                        foundRoles = new List<LantavoRole>();
                        foundRoles.AddRange(all);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());

                    foundRoles = new List<LantavoRole>();
                }
            }

            return foundRoles;
        }

        /// <summary>
        /// Same pattern for features, read from DbFeatures directly.
        /// </summary>
        public virtual IEnumerable<LantavoFeature> GetFeatures(Expression<Func<LantavoFeature, bool>> predicate)
        {
            var features = new List<LantavoFeature>();

            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    var all = context.DbFeatures;
                    if (predicate != null)
                    {
                        features = new List<LantavoFeature>();
                        features.AddRange(all.Where(predicate));
                    }
                    else
                    {
                        features = new List<LantavoFeature>();
                        features.AddRange(all);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());

                    features = new List<LantavoFeature>();
                }
            }

            return features;
        }

        /// <summary>
        /// Null when the salt object is absent; otherwise the salts currently held by the rotating
        /// salt.
        /// </summary>
        public IEnumerable<byte[]> SessionSalts => _changingSessionSalt?.SessionSalts;

        /// <summary>
        /// Builds one container per tag, applying the restriction stored in Data for that tag id,
        /// or keeping the container's default and logging a warning. It then adds items, ordered by
        /// display name, to the container of their tag; items whose tag has no container are
        /// skipped.
        /// </summary>
        public IEnumerable<LantavoAccountingFieldContainer> RetrieveAllAccountingFields()
        {
            var containers = new List<LantavoAccountingFieldContainer>();

            lock (Lock)
            {
                using (var context = new LantavoAccountingContext())
                {
                    foreach (var tag in context.DbAccountingTags)
                    {
                        var container = new LantavoAccountingFieldContainer(tag);
                        if (Data.FieldRestrictions.TryGetValue(tag.Id, out var restriction))
                        {
                            container.Restriction = restriction;
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"Cannot get restriction for tag {tag.DisplayName}. Using default restriction {container.Restriction}.");
                        }

                        containers.Add(container);
                    }

                    // Include loads each item's tag in the same query as the item.
                    foreach (var item in context.DbAccountingItems.Include(x => x.AccountingTag).OrderBy(x => x.DisplayName))
                    {
                        var container = containers.FirstOrDefault(x => x.TagId == item.AccountingTagId);
                        container?.AddItem(item);
                    }
                }

                return containers;
            }
        }

        /// <summary>
        /// Single-tag version of RetrieveAllAccountingFields that returns null for an unknown tag
        /// id. Both restriction checks call it to count active items.
        /// </summary>
        public LantavoAccountingFieldContainer RetrieveAccountingField(int tagId)
        {
            lock (Lock)
            {
                using (var context = new LantavoAccountingContext())
                {
                    var tag = context.DbAccountingTags.FirstOrDefault(x => x.Id == tagId);
                    if (tag != null)
                    {
                        var container = new LantavoAccountingFieldContainer(tag);

                        if (Data.FieldRestrictions.TryGetValue(tag.Id, out var restriction))
                        {
                            container.Restriction = restriction;
                        }
                        else
                        {
                            LantavoTracer.TraceWarning($"Cannot get restriction for tag {tag.DisplayName}. Using default restriction {container.Restriction}.");
                        }

                        foreach (var item in context.DbAccountingItems.Include(x => x.AccountingTag).Where(x => x.AccountingTagId == tagId).OrderBy(x => x.DisplayName))
                        {
                            container.AddItem(item);
                        }

                        return container;
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Uses SingleOrDefault, so two roles named as the guest role make it throw, and no such
        /// role returns null.
        /// </summary>
        public LantavoRole LoadGuestRole()
        {
            LantavoRole guestRole = null;

            using (var context = new LantavoAccountingContext())
            {
                guestRole = context.DbRolesQuery(true).SingleOrDefault(r => r.DisplayName == LantavoRole.ROLENAME_GUEST);
            }

            return guestRole;
        }

        /// <summary>
        /// Public overload that takes Lock and passes derived false, so the change notice goes out
        /// to clients.
        /// </summary>
        public virtual bool SaveUsers(IEnumerable<LantavoUser> items, Collection<(int Id, bool HasBeenSaved)> detailedResult, LantavoUser currentUser)
        {
            lock (Lock)
            {
                return SaveUsers(items, false, detailedResult, currentUser);
            }
        }

        /// <summary>
        /// Drops null entries and splits the users into deleted and kept lists. Deleted users are
        /// saved first, each list in batches, and detailedResult gets one entry per processed user.
        /// With derived true, the caller is left to send the change broadcast. This overload does
        /// not take Lock itself.
        /// </summary>
        public virtual bool SaveUsers(IEnumerable<LantavoUser> items, bool derived, Collection<(int Id, bool HasBeenSaved)> detailedResult, LantavoUser currentUser)
        {
            var isSaveAny = false;

            if (items != null && items.Any())
            {
                   // The filter is deferred, so it runs again for each ToList below.
                   var savedItems = items.Where(x => x is not null);

                var itemsToDelete = savedItems.Where(x => x.IsDeleted).ToList();
                var itemsToSave = savedItems.Where(x => !x.IsDeleted).ToList();

                var sameEnties = itemsToDelete.Except(itemsToSave);
                if (sameEnties.Any())
                {
                    LantavoTracer.TraceWarning($"itemsToDelete and itemsToSave have same entries ({sameEnties.Count()})");
                }


                // Deletions go first, so a name freed by a deleted user can be reused in the same
                // call.
                if (itemsToDelete.Count != 0)
                {
                    DoSaveUsers(itemsToDelete, currentUser, detailedResult);

                    isSaveAny = true;
                }

                if (itemsToSave.Count != 0)
                {
                    DoSaveUsers(itemsToSave, currentUser, detailedResult);

                    isSaveAny = true;
                }

                if (isSaveAny)
                {
                    if (!derived)
                    {
                        SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeRole);
                    }
                }
            }

            return isSaveAny;
        }

        /// <summary>
        /// Saves roles under Lock, deletions first. Each role id is added to detailedResult with
        /// true before DoSaveRoles runs, so those entries do not reflect per-role outcomes. Clients
        /// are notified after the lock is released.
        /// </summary>
        public bool SaveRoles(IEnumerable<LantavoRole> items, Collection<(int Id, bool HasBeenSaved)> detailedResult)
        {
            var isSaveAny = false;

            if (items != null && items.Any())
            {
                lock (Lock)
                {
                    var savedItems = items.Where(x => x is not null);

                    var itemsToDelete = savedItems.Where(x => x.IsDeleted).ToList();
                    var itemsToSave = savedItems.Where(x => !x.IsDeleted).ToList();

                    var sameEnties = itemsToDelete.Except(itemsToSave);
                    if (sameEnties.Any())
                    {
                        LantavoTracer.TraceWarning($"itemsToDelete and itemsToSave have same entries ({sameEnties.Count()})");
                    }

                    if (itemsToDelete.Count != 0)
                    {
                        foreach (var item in itemsToDelete)
                        {
                            detailedResult?.Add((item.Id, true));
                        }

                        DoSaveRoles(itemsToDelete);

                        isSaveAny = true;
                    }

                    if (itemsToSave.Count != 0)
                    {
                        foreach (var item in itemsToSave)
                        {
                            detailedResult?.Add((item.Id, true));
                        }

                        DoSaveRoles(itemsToSave);

                        isSaveAny = true;
                    }
                }

                // The broadcast happens outside Lock.
                if (isSaveAny)
                {
                    SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeRole);
                }
            }

            return isSaveAny;
        }

        /// <summary>
        /// Saves the accounting items of one tag, deletions first, with each id recorded as true up
        /// front. After any change the tag's restriction is checked again, because removing the
        /// last active item can force single selection.
        /// </summary>
        public bool SaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId, Collection<(int Id, bool HasBeenSaved)> detailedResult)
        {
            var isSaveAny = false;

            if (items != null && items.Any())
            {
                lock (Lock)
                {
                    var savedItems = items.Where(x => !(x is null));

                    var itemsToDelete = savedItems.Where(x => x.IsDeleted).ToList();
                    var itemsToSave = savedItems.Where(x => !x.IsDeleted).ToList();

                    var sameEnties = itemsToDelete.Except(itemsToSave);
                    if (sameEnties.Any())
                    {
                        LantavoTracer.TraceWarning($"itemsToDelete and itemsToSave have same entries ({sameEnties.Count()})");
                    }

                    if (itemsToDelete.Count != 0)
                    {
                        foreach (var item in itemsToDelete)
                        {
                            detailedResult?.Add((item.Id, true));
                        }

                        DoDeleteAccountingItems(itemsToDelete);

                        isSaveAny = true;
                    }

                    if (itemsToSave.Count != 0)
                    {
                        foreach (var item in itemsToSave)
                        {
                            detailedResult?.Add((item.Id, true));
                        }

                        DoSaveAccountingItems(itemsToSave, tagId);

                        isSaveAny = true;
                    }

                    if (isSaveAny)
                    {
                        // Rechecks the tag's restriction while still inside Lock, so the setting
                        // file reflects the new item set.
                        _ = CheckAndAdjustAccountingFieldRestriction(tagId);
                    }
                }

                if (isSaveAny)
                {
                    SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeRole);
                }
            }

            return isSaveAny;
        }

        /// <summary>
        /// Returns null when no item has the id or the query fails.
        /// </summary>
        public LantavoAccountingItem GetAccountingItemById(int id)
        {
            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    return context.DbAccountingItems.FirstOrDefault(current => current.Id == id);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());

                    return null;
                }
            }
        }

        /// <summary>
        /// Merges an incoming setting into Data under Lock; a null setting does nothing and reports
        /// true. Order: adjust multi-selection restrictions for fields without active items, merge,
        /// sync the guest user with EnforceSecuredPrint, rename tags, write the file, then notify.
        /// The return value covers setting and tag-name changes only; a restriction-only adjustment
        /// notifies but returns false.
        /// </summary>
        public bool SaveSetting(LantavoUserAccountingSetting setting)
        {
            if (setting is null)
            {
                return true;
            }

            lock (Lock)
            {
                // Runs before the merge, so the adjusted restrictions in setting are the ones that
                // get merged.
                var limitChanged = CheckAndAdjustAccountingFieldRestriction(setting, Data);

                var (settingHasChange, isDomainSettingChanged) = Data.MergeSetting2(setting);

                // Passes only enforceSecuredPrint, so when Data now enforces secured print the
                // guest user is deactivated.
                this.UpdateAndCorrectIsActiveOfGuestUserAndEnforceSecuredPrint(null, setting.EnforceSecuredPrint);

                var isRenameSetting = false;
                // Each key must be an existing tag id. Single throws otherwise, and that exception
                // leaves SaveSetting.
                if (setting.FieldNames.Count != 0)
                {
                    using (var context = new LantavoAccountingContext())
                    {
                        foreach (var keyValuePair in setting.FieldNames)
                        {
                            var tag = context.DbAccountingTags.Single(x => x.Id == keyValuePair.Key);

                            // Once a rename is detected the flag stays true for the remaining
                            // entries.
                            isRenameSetting = isRenameSetting || tag.DisplayName != keyValuePair.Value;

                            tag.DisplayName = keyValuePair.Value;
                        }

                        _ = context.SaveChanges();
                    }
                }

                // The file is rewritten only when the merge itself reports a change.
                if (settingHasChange)
                {
                    SaveSettingToFile();
                }

                if (isDomainSettingChanged)
                {
                    HandleDomainSettingChanged();
                }

                // An adjusted restriction alone is enough to notify listeners and clients.
                if (settingHasChange || isRenameSetting || limitChanged)
                {
                    this.OnSettingChanged();
                    SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeRole);
                }

                return settingHasChange || isRenameSetting;
            }
        }

        /// <summary>
        /// Returns a fresh setting object built from Data under Lock.
        /// </summary>
        public LantavoUserAccountingSetting Setting
        {
            get
            {
                lock (Lock)
                {
                    return Data.MakeSetting();
                }
            }
        }

        /// <summary>
        /// The sid is the user id as text: "42" finds the user with Id 42, and a non-numeric sid
        /// returns null without querying.
        /// </summary>
        public virtual LantavoUser GetUserBySid(string userSid)
        {
            LantavoUser user;

            if (int.TryParse(userSid, out var userId))
            {
                user = this.GetFirstUser(x => x.Id == userId);
            }
            else
            {
                user = null;
            }

            return user;
        }


        /// <summary>
        /// Goes through GetRoles, so a failed query also returns null.
        /// </summary>
        public LantavoRole GetRoleById(int id)
        {
            return GetRoles(x => x.Id == id).FirstOrDefault();
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <summary>
        /// Updates the Postscript flag from licensed feature 20 and tells all clients that the
        /// license and custom status changed. Exceptions are traced rather than rethrown, because
        /// this runs inside the license manager's event.
        /// </summary>
        private void LicenseManager_LicenseChanged(object sender, LantavoLicenseChangedEventArgs e)
        {
            try
            {
                SettingManager.ServerSetting.SystemSetting.WpdSetting.PostscriptEnabled =
                    LicenseManager.IsFeatureLicensed(20);

                var changes = LantavoChanges.CustomStatusChanged | LantavoChanges.ChangeLicense;

                LantavoTracer.TraceInfo($"License changed");

                SessionManager.AddChangeInfoToAllClients(changes);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The session salt was changed.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void ChangingSessionSalt_SessionSaltChanged(object sender, EventArgs e)
        {
            // Forwards the salt change to all clients so they pick up new salts; errors are only
            // traced.
            try
            {
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeSessionSalt);
                LantavoTracer.TraceInfo("Session salt has been changed.");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Hook that SaveSetting calls when the merge reports a changed domain setting; it is empty
        /// here.
        /// </summary>
        protected virtual void HandleDomainSettingChanged()
        {
        }

        /// <summary>
        /// Keeps an active guest user and EnforceSecuredPrint from both being on. Exactly one
        /// argument must carry a value. Activating the guest clears EnforceSecuredPrint, and a
        /// secured-print value deactivates the guest if Data enforces it. Passing both or neither
        /// only logs a warning.
        /// </summary>
        private void UpdateAndCorrectIsActiveOfGuestUserAndEnforceSecuredPrint(bool? isGuestUserActive, bool? enforceSecuredPrint)
        {
            lock (Lock)
            {
                if (isGuestUserActive.HasValue && !enforceSecuredPrint.HasValue)
                {
                    if (isGuestUserActive.Value)
                    {
                        Data.EnforceSecuredPrint = false;
                    }
                }
                else if (!isGuestUserActive.HasValue && enforceSecuredPrint.HasValue)
                {
                    // Reads Data rather than the argument, so the value SaveSetting has already
                    // merged is what decides.
                    if (Data.EnforceSecuredPrint)
                    {
                        _ = UpdateIsActiveOfGuestUser(false);
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("Operation can't be performed");
                }
            }
        }

        /// <summary>
        /// Sets the guest user's active state and saves it through SaveUsers. Returns true only if
        /// the state actually flipped and the save reported success. An already matching state or a
        /// missing guest returns false.
        /// </summary>
        private bool UpdateIsActiveOfGuestUser(bool isActive)
        {
            lock (Lock)
            {
                bool toReturn;
                var guestUser = GetUserByName(LantavoUser.USERNAME_GUEST);
                if (guestUser != null)
                {
                    // XOR is true when the current and requested states differ, so flipping the
                    // flag sets it to isActive.
                    if (guestUser.IsActive ^ isActive)
                    {
                        guestUser.IsActive = !guestUser.IsActive;

                        var detailedResult = new Collection<(int Id, bool HasBeenSaved)>();
                        // Saving re-enters DoSaveUserBase, which calls
                        // UpdateAndCorrectIsActiveOfGuestUserAndEnforceSecuredPrint with the
                        // guest's new state. For a deactivation that call changes nothing further.
                        // SaveUsers also broadcasts the change.
                        _ = SaveUsers(new[] { guestUser }, detailedResult, null);

                        // Assignment inside the condition: success means exactly one result entry,
                        // and that entry is marked saved.
                        if (toReturn = detailedResult.Count == 1 && detailedResult[0].HasBeenSaved)
                        {
                            LantavoTracer.TraceInfo("Result of guest user active-state change: succeeded");
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("Result of guest user active-state change: failed");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Guest user already has the requested active-state");
                        toReturn = false;
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("No guest user found");
                    toReturn = false;
                }

                return toReturn;
            }
        }

        /// <summary>
        /// For each restriction in the incoming setting that asks for multi selection on a tag
        /// without active items, writes the stored restriction back into the setting. A stored
        /// multi selection becomes SingleSelectionOnServer. A tag with no stored restriction keeps
        /// the requested value. Returns whether any entry was replaced.
        /// </summary>
        private bool CheckAndAdjustAccountingFieldRestriction(LantavoUserAccountingSetting setting, LantavoUserAccountingManagerData data)
        {
            var toReturn = false;

            // Iterates a copy of the dictionary, so the loop can write to setting.FieldRestriction
            // without invalidating the enumeration.
            foreach (var entry in setting.FieldRestriction.ToDictionary(
                entry => entry.Key,
                entry => entry.Value))
            {
                // Loads the field from the database for every entry, including entries whose
                // restriction is not multi selection.
                var field = this.RetrieveAccountingField(entry.Key);

                var restriction = entry.Value;

                switch (restriction)
                {
                    case LantavoAccountingFieldRestriction.MultiSelectionOnServer:
                    case LantavoAccountingFieldRestriction.MultiSelectionOnServiceMode:
                        {
                            if (!field.ActiveItems.Any() && data.FieldRestrictions.TryGetValue(entry.Key, out var oldRestriction))
                            {
                                LantavoTracer.TraceInfo($"Change FieldRestriction '{entry.Key}' from '{entry.Value}' to 'value'");

                                // Example: stored MultiSelectionOnServer, requested
                                // MultiSelectionOnServiceMode, no active items: the setting gets
                                // SingleSelectionOnServer. With a stored SingleSelectionOnServer,
                                // that stored value is kept.
                                if (oldRestriction is LantavoAccountingFieldRestriction.MultiSelectionOnServer or LantavoAccountingFieldRestriction.MultiSelectionOnServiceMode)
                                {
                                    LantavoTracer.TraceInfo($"Change FieldRestriction '{entry.Key}' from '{oldRestriction}' to '{LantavoAccountingFieldRestriction.SingleSelectionOnServer}'");

                                    oldRestriction = LantavoAccountingFieldRestriction.SingleSelectionOnServer;
                                }

                                setting.FieldRestriction[entry.Key] = oldRestriction;
                                toReturn = true;
                            }
                        }

                        break;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Tag-id version that works on Data directly. A missing restriction becomes
        /// SingleSelectionOnServer without being written to file. A multi-selection restriction on
        /// a tag without active items becomes SingleSelectionOnServer and is written to file.
        /// Returns true only in the second case.
        /// </summary>
        private bool CheckAndAdjustAccountingFieldRestriction(int tagId)
        {
            var toReturn = false;

            // RetrieveAccountingField takes Lock itself, which is harmless here because the
            // monitor is reentrant.
            var field = this.RetrieveAccountingField(tagId);

            if (Data.FieldRestrictions.TryGetValue(tagId, out var restriction))
            {
                switch (restriction)
                {
                    case LantavoAccountingFieldRestriction.MultiSelectionOnServer:
                    case LantavoAccountingFieldRestriction.MultiSelectionOnServiceMode:
                        {
                            if (!field.ActiveItems.Any())
                            {
                                LantavoTracer.TraceInfo($"Change FieldRestriction {tagId} from {restriction} to {LantavoAccountingFieldRestriction.SingleSelectionOnServer}");

                                Data.FieldRestrictions[tagId] = LantavoAccountingFieldRestriction.SingleSelectionOnServer;

                                this.SaveSettingToFile();

                                toReturn = true;
                            }

                            break;
                        }
                }
            }
            else
            {
                // This default stays in memory until the next SaveSettingToFile writes it.
                Data.FieldRestrictions[tagId] = LantavoAccountingFieldRestriction.SingleSelectionOnServer;
            }

            return toReturn;
        }

        /// <summary>
        /// Saves a list of user to database and processes changes; each user's id goes into the
        /// detailed result with whether it was saved.
        /// </summary>
        private void DoSaveUsers(IEnumerable<LantavoUser> items, LantavoUser currentUser, Collection<(int Id, bool HasBeenSaved)> detailedResult)
        {
            LantavoTracer.TraceInfo("DoSaveUsers ENTER.");

            if (items != null && items.Any())
            {
                var processedItems = items.ToArray();

                // Example: 256 users give count 1 and rest 0, so there is exactly one full slice
                // and no remainder call.
                var count = processedItems.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var rest = processedItems.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var nextStartIndex = 0;

                for (var i = 0; i < count; i++)
                {
                    var slice = new ArraySegment<LantavoUser>(
                        processedItems,
                        nextStartIndex,
                        MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
                    // Each slice gets its own contexts and SaveChanges, so a failure in one batch
                    // does not roll back batches already saved.
                    DoSaveUsersBase(slice, currentUser, detailedResult);
                    nextStartIndex += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                }

                if (rest > 0)
                {
                    var slice = new ArraySegment<LantavoUser>(
                        processedItems,
                        nextStartIndex,
                        rest);
                    DoSaveUsersBase(slice, currentUser, detailedResult);
                }
            }

            LantavoTracer.TraceInfo("DoSaveUsers LEAVE.");
        }

        /// <summary>
        /// Reads all users in one context for duplicate-name checks, then saves the batch in a
        /// second context with all roles loaded. Afterwards, if no active administrator other than
        /// the service user remains, the built-in administrator account is reactivated.
        /// </summary>
        private void DoSaveUsersBase(IEnumerable<LantavoUser> users, LantavoUser currentUser, Collection<(int Id, bool HasBeenSaved)> detailedResult)
        {
            if (users != null && users.Any())
            {
                List<LantavoUser> allDomainUsers;

                using (var context = new LantavoAccountingContext())
                {
                    var u = new List<LantavoUser>();
                    u.AddRange(context.DbUsersQuery(true));
                    allDomainUsers = u;
                }

                using (var context = new LantavoAccountingContext())
                {
                    var allRoles = context.DbRoles.ToList();

                    foreach (var user in users)
                    {
                        if (user != null)
                        {
                            // The id is read before DoSaveUserBase, which sets a new user's id.
                            var id = user.Id;
                            var hasBeenSaved = this.DoSaveUserBase(user, context, allRoles, allDomainUsers, currentUser);
                            detailedResult?.Add((id, hasBeenSaved));
                        }
                    }

                    // Persists updates to existing users; new users were already saved one by one
                    // in DoSaveUserBase.
                    _ = context.SaveChanges();

                    // Queried in the same context after SaveChanges, so the check sees this
                    // batch's changes.
                    var allUsers = context.DbUsersQuery(true);
                    // Active means neither deactivated nor deleted; the service user does not
                    // count even if it has the administrator role.
                    var hasActiveAdmin = allUsers.Any(
                        x => x.DisplayName != LantavoUser.USERNAME_SERVICE
                             && x.DeactivatedAt == null
                             && x.DeletedAt == null
                             && x.Roles.Any(y => y.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR));

                    if (!hasActiveAdmin)
                    {
                        // Only DeactivatedAt is cleared here; DeletedAt is left as stored.
                        var fallBackAdmin = context.DbUsers.FirstOrDefault(x => x.DisplayName == LantavoUser.USERNAME_ADMINISTRATOR);
                        if (fallBackAdmin != null)
                        {
                            fallBackAdmin.DeactivatedAt = null;

                            _ = context.SaveChanges();
                        }
                        else
                        {
                            LantavoTracer.TraceError($"No fallback administrator found! (name: '{LantavoUser.USERNAME_ADMINISTRATOR}')");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves one user into context. A name held by another non-deleted user is rejected.
        /// Existing users: credentials copied or re-created, fixed accounts keep names and can't be
        /// deleted, service and current user stay active, roles replaced for ordinary accounts. New
        /// users are saved immediately. Returns false only for a duplicate name or unknown id; an
        /// update exception is traced and still returns true.
        /// </summary>
        private bool DoSaveUserBase(
            LantavoUser user,
            LantavoAccountingContext context,
            List<LantavoRole> contextRoles,
            List<LantavoUser> allUsers,
            LantavoUser currentUser)
        {
            var upperUserName = user.DisplayName.ToUpperInvariant();

            // Example: saving "alice" while a non-deleted "ALICE" with another id exists returns
            // false. The same id passes, so a user can change only the letter case of its own
            // name.
            var doubleUsernameEntry = allUsers.FirstOrDefault(
                current => !current.IsDeleted && current.DisplayName.ToUpperInvariant() == upperUserName);

            if (doubleUsernameEntry != null && doubleUsernameEntry.Id != user.Id)
            {
                LantavoTracer.TraceWarning($"Another user with same name found, stopping operation ('{user.DisplayName}', ID={user.Id}).");
                return false;
            }

            if (user.Id > 0)
            {
                var toUpdate = context.DbUsersQuery(true).FirstOrDefault(current => current.Id == user.Id);

                if (toUpdate is null)
                {
                    LantavoTracer.TraceWarning($"User not found, stopping operation ('{user.DisplayName}', ID={user.Id}).");
                    return false;
                }

                try
                {
                    // The service and guest accounts always keep their stored credentials. Other
                    // accounts get new credentials only when a password was supplied.
                    var isUserSpecial =
                        toUpdate.DisplayName == LantavoUser.USERNAME_SERVICE ||
                        toUpdate.DisplayName == LantavoUser.USERNAME_GUEST;

                    CopyOrCreateCredentials(user, toUpdate, isUserSpecial, this.UserAuthenticationService);

                    var isFallbackOrSpecialUser =
                        toUpdate.DisplayName == LantavoUser.USERNAME_ADMINISTRATOR ||
                        toUpdate.DisplayName == LantavoUser.USERNAME_SERVICE ||
                        toUpdate.DisplayName == LantavoUser.USERNAME_GUEST;

                    // The fixed accounts cannot be renamed: the incoming name is reset to the
                    // stored one before anything is copied.
                    if (isFallbackOrSpecialUser)
                    {
                        user.DisplayName = toUpdate.DisplayName;
                    }


                    // Keeps the service account and the user performing the save from being
                    // deactivated. The current user is matched by sid.
                    if (user.DisplayName == LantavoUser.USERNAME_SERVICE || currentUser != null&& currentUser.Sid == user.Sid)
                    {
                        user.DeactivatedAt = null;
                    }

                    // Recomputed after the name reset; deletion is then cancelled for the three
                    // fixed accounts.
                    isFallbackOrSpecialUser =
                        user.DisplayName == LantavoUser.USERNAME_ADMINISTRATOR ||
                        user.DisplayName == LantavoUser.USERNAME_SERVICE ||
                        user.DisplayName == LantavoUser.USERNAME_GUEST;

                    if (isFallbackOrSpecialUser)
                    {
                        user.DeletedAt = null;
                    }

                    // Copies the incoming values onto the tracked entity; roles are rebuilt
                    // separately below for ordinary accounts.
                    toUpdate.CopyContentFrom(user, true);

                    // A save never changes the role sets of the three fixed accounts.
                    if (user.DisplayName != LantavoUser.USERNAME_ADMINISTRATOR &&
                        user.DisplayName != LantavoUser.USERNAME_SERVICE &&
                        user.DisplayName != LantavoUser.USERNAME_GUEST)
                    {
                        CopyRolesForSave(user, toUpdate, contextRoles);
                    }

                    // After the guest is saved, its active state is checked against
                    // EnforceSecuredPrint; an active guest clears that flag.
                    if (toUpdate.DisplayName == LantavoUser.USERNAME_GUEST)
                    {
                        this.UpdateAndCorrectIsActiveOfGuestUserAndEnforceSecuredPrint(toUpdate.IsActive, null);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());
                }
            }
            else
            {
                // New users get the local creation time.
                user.CreatedAt = DateTime.Now;

                // Creates credentials when the service reports none yet and a password is present;
                // the plain password is cleared in every case.
                CheckAndCreateCredentials(user, this.UserAuthenticationService);

                // Swaps the roles sent in for the role entities loaded by this context, so the
                // user references entities that context tracks.
                AdjustRolesOfNewUser(user, contextRoles);

                // The id is reset to 0 before the entity is saved straight away. The user is then
                // added to allUsers, so later users in the same batch are checked against its
                // name.
                _ = context.DbUsers.Add(user);
                user.Id = 0;

                _ = context.SaveChanges();

                allUsers.Add(user);
            }

            return true;
        }

        /// <summary>
        /// Saves a list of roles to database and processes changes.
        /// </summary>
        private static void DoSaveRoles(IEnumerable<LantavoRole> items)
        {
            LantavoTracer.TraceInfo("DoSaveRoles ENTER.");

            if (items != null && items.Any())
            {
                var processedItems = items.ToArray();

                // Same batching as DoSaveUsers: for example, 300 roles give one slice of 256 and
                // one of 44.
                var count = processedItems.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var rest = processedItems.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var nextStartIndex = 0;

                for (var i = 0; i < count; i++)
                {
                    DoSaveRolesBase(new ArraySegment<LantavoRole>(processedItems, nextStartIndex, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS));
                    nextStartIndex += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                }

                if (rest > 0)
                {
                    DoSaveRolesBase(new ArraySegment<LantavoRole>(processedItems, nextStartIndex, rest));
                }
            }

            LantavoTracer.TraceInfo("DoSaveRoles LEAVE.");
        }

        /// <summary>
        /// Mirrors DoSaveUsersBase. Roles are read in one context for name checks, then each role
        /// is updated or added in a second context with all features loaded, and that context is
        /// saved once at the end.
        /// </summary>
        private static void DoSaveRolesBase(IEnumerable<LantavoRole> roles)
        {
            if (roles != null && roles.Any())
            {
                List<LantavoRole> allProvidedRoles;

                using (var context = new LantavoAccountingContext())
                {
                    var r = new List<LantavoRole>();
                    r.AddRange(context.DbRolesQuery(true));
                    allProvidedRoles = r;
                }

                using (var context = new LantavoAccountingContext())
                {
                    var allFeatures = context.DbFeatures.ToList();

                    foreach (var role in roles)
                    {
                        if (role != null)
                        {
                            DoSaveRoleBase(role, context, allFeatures, allProvidedRoles);
                        }
                    }

                    _ = context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Rejects a name held by another non-deleted role, compared in upper invariant case.
        /// Existing roles keep their name if renaming isn't allowed, and their deletion is
        /// cancelled if deleting isn't allowed. The service technician role stays active and keeps
        /// its features. New roles get resolved features plus every fixed active feature, and are
        /// saved at once.
        /// </summary>
        private static void DoSaveRoleBase(
            LantavoRole role,
            LantavoAccountingContext context,
            List<LantavoFeature> contextFeatures,
            List<LantavoRole> allRoles)
        {
            var upperRoleName = role.DisplayName.ToUpperInvariant();

            var doubleEntry = allRoles.FirstOrDefault(
                current => !current.IsDeleted && current.DisplayName.ToUpperInvariant() == upperRoleName);

            if (doubleEntry != null && doubleEntry.Id != role.Id)
            {
                LantavoTracer.TraceWarning($"Another role with same name found, stopping operation ('{role.DisplayName}', ID={role.Id}).");
                return;
            }

            if (role.Id > 0)
            {
                var toUpdate = context.DbRolesQuery(true).FirstOrDefault(r => r.Id == role.Id);

                if (toUpdate is null)
                {
                    LantavoTracer.TraceWarning($"Role not found, stopping operation ('{role.DisplayName}', ID={role.Id}).");
                    return;
                }

                try
                {
                    if (!toUpdate.AllowRename)
                    {
                        role.DisplayName = toUpdate.DisplayName;
                    }

                    // For protected roles, IsDeleted is forced back to false, which undoes a
                    // delete request that arrived in this save.
                    if (!toUpdate.AllowDelete)
                    {
                        role.IsDeleted = false;
                    }

                    if (role.DisplayName == LantavoRole.ROLENAME_SERVICETECHNICIAN)
                    {
                        role.DeactivatedAt = null;
                    }

                    toUpdate.CopyContentFrom(role, true);

                    // The service technician role's features are never changed by a save.
                    if (role.DisplayName != LantavoRole.ROLENAME_SERVICETECHNICIAN)
                    {
                        CopyFeaturesForSave(role, toUpdate, contextFeatures);
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());
                }
            }
            else
            {
                AdjustFeaturesOfNewRole(role, contextFeatures);

                _ = context.DbRoles.Add(role);
                // The id is reset to 0 before SaveChanges, and the role joins allRoles so later
                // roles in the batch are checked against its name.
                role.Id = 0;

                _ = context.SaveChanges();

                allRoles.Add(role);
            }
        }

        /// <summary>
        /// Rebuilds target's roles from the role ids on source, using this context's role entities.
        /// Ids the context lacks are dropped and logged. Example: source ids 1, 3 and 9 with
        /// context roles 1, 2 and 3 gives target roles 1 and 3 and a warning for 9.
        /// </summary>
        private static void CopyRolesForSave(
            LantavoUser source,
            LantavoUser target,
            IEnumerable<LantavoRole> contextRoles)
        {
            var sourceRoleIds = source.Roles.Select(x => x.Id).ToList();

            // Remove all current roles
            target.Roles.Clear();

            foreach (var role in contextRoles)
            {
                if (sourceRoleIds.Contains(role.Id))
                {
                    target.Roles.Add(role);
                }
            }

            var notFoundIds = sourceRoleIds.Except(contextRoles.Select(x => x.Id)).ToList();
            if (notFoundIds.Count != 0)
            {
                LantavoTracer.TraceWarning("UserRoles not found (Ids: " + string.Join(",", notFoundIds) + ")!");
            }
        }

        /// <summary>
        /// Same resolution as CopyRolesForSave, applied in place to a new user's own role
        /// collection.
        /// </summary>
        private static void AdjustRolesOfNewUser(LantavoUser user, IEnumerable<LantavoRole> contextRoles)
        {
            var sourceRoleIds = user.Roles.Select(x => x.Id).ToList();

            // Remove all current roles
            user.Roles.Clear();

            foreach (var role in contextRoles)
            {
                if (sourceRoleIds.Contains(role.Id))
                {
                    user.Roles.Add(role);
                }
            }

            var notFoundIds = sourceRoleIds.Except(contextRoles.Select(x => x.Id)).ToList();
            if (notFoundIds.Count != 0)
            {
                LantavoTracer.TraceWarning("UserRoles not found (Ids: " + string.Join(",", notFoundIds) + ")!");
            }
        }

        /// <summary>
        /// Reassignable features follow the source role, while non-reassignable ones stay exactly
        /// as the target already had them. Example: target has fixed feature 4, source lists 5
        /// (fixed, not on the target) and 7 (reassignable). The result is 4 and 7; 5 is not added.
        /// </summary>
        private static void CopyFeaturesForSave(LantavoRole source, LantavoRole target, IEnumerable<LantavoFeature> contextFeatures)
        {
            var sourceFeatureIds = source.Features.Select(x => x.Id).ToList();

            // The mapping is initialized with all features that cannot be changed (if initialized)
            // Remove all mapped features that aren't fixed
            var fixedFeatureIds =
                target.Features.Where(x => !x.IsReassignable)
                    .Select(x => x.Id)
                    .ToList();

            target.Features.Clear();

            foreach (var feature in contextFeatures)
            {
                var addFeature = feature.IsReassignable
                    ? sourceFeatureIds.Contains(feature.Id)
                    : fixedFeatureIds.Contains(feature.Id);

                if (addFeature)
                {
                    target.Features.Add(feature);
                }
            }

            var notFoundIds = sourceFeatureIds.Except(contextFeatures.Select(x => x.Id)).ToList();
            if (notFoundIds.Count != 0)
            {
                LantavoTracer.TraceWarning("RoleFeatures not found (Ids: " + string.Join(", ", notFoundIds) + ")!");
            }
        }

        /// <summary>
        /// A new role gets the features it requested plus every fixed, active feature except the
        /// service-only ones.
        /// </summary>
        private static void AdjustFeaturesOfNewRole(LantavoRole role, IEnumerable<LantavoFeature> contextFeatures)
        {
            var sourceFeatureIds = role.Features.Select(x => x.Id).ToList();

            // Remove all current features
            role.Features.Clear();

            foreach (var feature in contextFeatures)
            {
                if (sourceFeatureIds.Contains(feature.Id)
                    || !feature.IsReassignable && feature.IsActive && !_featuresOnlyForService.Contains(feature.DisplayName))
                {
                    role.Features.Add(feature);
                }
            }

            var notFoundIds = sourceFeatureIds.Except(contextFeatures.Select(x => x.Id)).ToList();
            if (notFoundIds.Count != 0)
            {
                LantavoTracer.TraceWarning("RoleFeatures not found (Ids: " + string.Join(", ", notFoundIds) + ")!");
            }
        }

        /// <summary>
        /// Creates credentials only when the service does not accept the current ones and a
        /// password was given. Password is cleared in every case, so the plain text is not
        /// persisted.
        /// </summary>
        private static void CheckAndCreateCredentials<TEntity>(TEntity entity, ILantavoAuthenticationService<TEntity> authenticationService)
            where TEntity : LantavoPasswordAccountingBase
        {
            var createCredentials = !authenticationService.CheckCredentials(entity);
            if (createCredentials)
            {
                if (entity.Password != null)
                {
                    authenticationService.CreateCredentials(entity);
                }
            }

            entity.Password = null;
        }

        /// <summary>
        /// Unless forceCopy is set, a supplied password produces new credentials. With no password,
        /// or when copying is forced, all four secret and salt values are copied from other, the
        /// stored entity. Password is then cleared.
        /// </summary>
        private static void CopyOrCreateCredentials<TEntity>(
            TEntity entity,
            TEntity other,
            bool forceCopy,
            ILantavoAuthenticationService<TEntity> authenticationService)
            where TEntity : LantavoPasswordAccountingBase
        {
            if (!forceCopy && entity.Password != null)
            {
                authenticationService.CreateCredentials(entity);
            }
            else
            {
                entity.ServerAuthenticationSecret = other.ServerAuthenticationSecret;
                entity.ServerAuthenticationSalt = other.ServerAuthenticationSalt;
                entity.ClientAuthenticationSecret = other.ClientAuthenticationSecret;
                entity.ClientAuthenticationSalt = other.ClientAuthenticationSalt;
            }

            entity.Password = null;
        }

        /// <summary>
        /// Saves a list of accounting items from a field to database and processes changes.
        /// </summary>
        private void DoSaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId)
        {
            LantavoTracer.TraceInfo("DoSaveAccountingItems ENTER.");

            if (items != null && items.Any())
            {
                var processedItems = items.ToArray();

                // Same batching as the other save paths; every slice is saved under the same tag
                // id.
                var count = processedItems.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                int rest = processedItems.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                int nextStartIndex = 0;

                for (var i = 0; i < count; i++)
                {
                    var slice = new ArraySegment<LantavoAccountingItem>(
                        processedItems,
                        nextStartIndex,
                        MAXIMUM_PROCESSED_ACCOUNTING_ITEMS);
                    this.DoSaveAccountingItemsBase(slice, tagId);
                    nextStartIndex += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                }

                if (rest > 0)
                {
                    var slice = new ArraySegment<LantavoAccountingItem>(
                        processedItems,
                        nextStartIndex,
                        rest);
                    this.DoSaveAccountingItemsBase(slice, tagId);
                }
            }

            LantavoTracer.TraceInfo("DoSaveAccountingItems LEAVE.");
        }

        /// <summary>
        /// Reads the tag's items in one context for name checks, then loads the tag in a second
        /// context. A missing tag skips the whole batch with a warning. Duplicate names are checked
        /// per tag, so the same name can exist under another tag.
        /// </summary>
        private void DoSaveAccountingItemsBase(IEnumerable<LantavoAccountingItem> items, int tagId)
        {
            if (items != null && items.Any())
            {
                List<LantavoAccountingItem> fieldItems;

                using (var context = new LantavoAccountingContext())
                {
                    var f = new List<LantavoAccountingItem>();
                    f.AddRange(context.DbAccountingItems.Where(x => x.AccountingTagId == tagId));
                    fieldItems = f;
                }

                using (var context = new LantavoAccountingContext())
                {
                    var tag = context.DbAccountingTags.SingleOrDefault(x => x.Id == tagId);

                    if (tag is not null)
                    {
                        foreach (var item in items)
                        {
                            if (item is not null)
                            {
                                this.DoSaveAccountingItemBase(item, context, fieldItems, tag);
                            }
                        }

                        _ = context.SaveChanges();
                    }
                    else
                    {
                        LantavoTracer.TraceWarning($"Value of {nameof(tagId)} ({tagId}) not found");
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as DoSaveUserBase for accounting items: a duplicate name within the tag is
        /// rejected. An existing item gets credentials and content copied and is moved to the given
        /// tag if it differs. A new item gets the tag and credentials and is saved at once.
        /// Exceptions are traced and swallowed.
        /// </summary>
        private void DoSaveAccountingItemBase(
            LantavoAccountingItem item,
            LantavoAccountingContext context,
            List<LantavoAccountingItem> allItems,
            LantavoAccountingTag accountingTag)
        {
            var upperItemName = item.DisplayName.ToUpperInvariant();

            var doubleUsernameEntry = allItems.FirstOrDefault(
                current => !current.IsDeleted && current.DisplayName.ToUpperInvariant() == upperItemName);

            if (doubleUsernameEntry != null && doubleUsernameEntry.Id != item.Id)
            {
                LantavoTracer.TraceWarning($"Another item with same name found, stopping operation ('{item.DisplayName}', ID={item.Id}).");
                return;
            }

            if (item.Id > 0)
            {
                var toUpdate =
                    context.DbAccountingItems.FirstOrDefault(
                        current => current.Id == item.Id);

                if (toUpdate is null)
                {
                    LantavoTracer.TraceWarning($"Accounting item not found, stopping operation ('{item.DisplayName}', ID={item.Id}).");
                    return;
                }

                // An existing item whose tag is null or has no positive id is skipped with a
                // warning.
                if (toUpdate.AccountingTag is null || toUpdate.AccountingTag.Id <= 0)
                {
                    LantavoTracer.TraceWarning($"AccountingTag ({toUpdate.AccountingTag?.Id.ToString(CultureInfo.InvariantCulture) ?? "<null>"}) not set correctly, stopping operation ('{item.DisplayName}').");
                    return;
                }

                try
                {
                    // forceCopy is false, so an item sent with a password gets new credentials;
                    // otherwise the stored ones are copied.
                    CopyOrCreateCredentials<LantavoAccountingItem>(item, toUpdate, false, this.AccountingItemAuthenticationService);

                    toUpdate.CopyContentFrom(item, true);

                    // Moves the item to the tag being saved when its stored tag differs.
                    if (toUpdate.AccountingTag.Id != accountingTag.Id)
                    {
                        LantavoTracer.TraceDebug($"Tag changed from '{toUpdate.AccountingTag.DisplayName}' to '{accountingTag.DisplayName}'");
                        toUpdate.AccountingTag = accountingTag;
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());
                }
            }
            else
            {
                try
                {
                    item.AccountingTag = accountingTag;

                    CheckAndCreateCredentials<LantavoAccountingItem>(
                        item, this.AccountingItemAuthenticationService);

                    _ = context.DbAccountingItems.Add(item);
                    // The id is reset to 0 before SaveChanges, and the item joins allItems for the
                    // rest of the batch.
                    item.Id = 0;

                    _ = context.SaveChanges();

                    allItems.Add(item);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());
                }
            }
        }

        /// <summary>
        /// Delete a list of accounting items from database.
        /// </summary>
        private static void DoDeleteAccountingItems(IEnumerable<LantavoAccountingItem> items)
        {
            LantavoTracer.TraceInfo("DoDeleteAccountingItems ENTER.");

            if (items != null && items.Any())
            {
                var processedItems = items.ToArray();

                var count = processedItems.Length / MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var rest = processedItems.Length % MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                var nextStartIndex = 0;

                for (var i = 0; i < count; i++)
                {
                    DoDeleteAccountingItemsBase(
                        new ArraySegment<LantavoAccountingItem>(processedItems, nextStartIndex, MAXIMUM_PROCESSED_ACCOUNTING_ITEMS));
                    nextStartIndex += MAXIMUM_PROCESSED_ACCOUNTING_ITEMS;
                }

                if (rest > 0)
                {
                    DoDeleteAccountingItemsBase(new ArraySegment<LantavoAccountingItem>(processedItems, nextStartIndex, rest));
                }
            }

            LantavoTracer.TraceInfo("DoDeleteAccountingItems LEAVE.");
        }

        /// <summary>
        /// Removes each item found by id in a single context and saves once; unknown ids only log a
        /// warning.
        /// </summary>
        private static void DoDeleteAccountingItemsBase(IEnumerable<LantavoAccountingItem> items)
        {
            if (items != null && items.Any())
            {
                using (var context = new LantavoAccountingContext())
                {
                    foreach (var item in items)
                    {
                        if (item is not null)
                        {
                            try
                            {
                                var accountingItem =
                                    context.DbAccountingItems.FirstOrDefault(
                                        current => current.Id == item.Id);

                                if (accountingItem is not null)
                                {
                                    _ = context.DbAccountingItems.Remove(accountingItem);
                                }
                                else
                                {
                                    LantavoTracer.TraceWarning($"Accounting item not found ('{item.DisplayName})'. (ID={item.Id})");
                                }
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceDebug(ex.MessageAndType());
                            }
                        }
                    }

                    _ = context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Delete all accounting items from database for given tag.
        /// </summary>
        private void DoDeleteAllAccountingItems(int tagId)
        {
            var deletedAny = false;

            using (var context = new LantavoAccountingContext())
            {
                // ensure that individual EntryChangedEvents are generated (no ExecuteSqlCommand...)
                var itemsToDelete = context.DbAccountingItems.Where(x => x.AccountingTagId == tagId).ToList();

                if (itemsToDelete.Any())
                {
                    foreach (var item in itemsToDelete)
                    {
                        try
                        {
                            _ = context.DbAccountingItems.Remove(item);
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceDebug(ex.MessageAndType());
                        }
                    }

                    _ = context.SaveChanges();

                    deletedAny = true;
                }
            }

            if (deletedAny)
            {
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.ChangeRole);
            }
        }

        /// <summary>
        /// Expects the service, administrator and guest accounts, each holding its matching role.
        /// First throws if any is missing, and the exception is caught and traced. All three
        /// languages are cleared only when the service user's language is non-empty.
        /// </summary>
        private static void CheckAndCorrectLanguageAssignments()
        {
            using (var context = new LantavoAccountingContext())
            {
                try
                {
                    var users = context.DbUsersQuery(true);

                    var serviceUser = users.First(u => u.DisplayName == LantavoUser.USERNAME_SERVICE && u.Roles.Any(r => r.DisplayName == LantavoRole.ROLENAME_SERVICETECHNICIAN));
                    var adminUser = users.First(u => u.DisplayName == LantavoUser.USERNAME_ADMINISTRATOR && u.Roles.Any(r => r.DisplayName == LantavoRole.ROLENAME_ADMINISTRATOR));
                    var guestUser = users.First(u => u.DisplayName == LantavoUser.USERNAME_GUEST && u.Roles.Any(r => r.DisplayName == LantavoRole.ROLENAME_GUEST));

                    // Due to LantavoLanguageConverted is not ready yet we need to reset the language because the value is transformed to another value in DB layer
                    if (!string.IsNullOrEmpty(serviceUser.Language))
                    {
                        serviceUser.Language = string.Empty;
                        adminUser.Language = string.Empty;
                        guestUser.Language = string.Empty;
                        _ = context.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceDebug(ex.MessageAndType());
                }
            }
        }

        /// <summary>
        /// Merges the setting file into Data when it exists; a missing file leaves the defaults.
        /// When EncryptPassword returns true, the file is rewritten in encrypted form. An
        /// ArgumentException rewrites the file from the current Data. Cryptographic and save errors
        /// are only traced.
        /// </summary>
        private void ReadSetting()
        {
            if (File.Exists(_accountingSettingFilePath))
            {
                try
                {
                    LantavoTracer.TraceInfo($"Using setting file '{_accountingSettingFilePath}'.");

                    var temp = LantavoNewTools.FromFile<LantavoUserAccountingManagerData>(_accountingSettingFilePath);

                    Data.Merge(temp);

                    if (Data.DomainSetting.EncryptPassword())
                    {
                        LantavoNewTools.ToFile(_accountingSettingFilePath, Data);
                    }
                }
                catch (FileNotFoundException ex)
                {
                    LantavoTracer.TraceException(ex);
                }
                catch (ArgumentException ex)
                {
                    LantavoTracer.TraceException(ex);
                    try
                    {
                        LantavoNewTools.ToFile(_accountingSettingFilePath, Data);
                    }
                    catch (Exception ex2)
                    {
                        LantavoTracer.TraceException(ex2);
                    }

                    return;
                }
                catch (CryptographicException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
                catch (LantavoSaveFileException ex)
                {
                    LantavoTracer.TraceException(ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Writes Data to the setting file. Argument, serialization and save errors are traced and
        /// not rethrown, so callers get no failure signal.
        /// </summary>
        private void SaveSettingToFile()
        {
            try
            {
                LantavoTracer.TraceInfo($"Using setting file '{_accountingSettingFilePath}'.");

                LantavoNewTools.ToFile(_accountingSettingFilePath, Data);
            }
            catch (ArgumentException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
            }
            catch (LantavoSaveFileException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region Tags

        /// <summary>
        /// Null until Tags is first read.
        /// </summary>
        private List<LantavoAccountingTag> _tags;

        /// <summary>
        /// Runs under _tagsLock from Tags and fills the list from the database. On failure the list
        /// keeps whatever was added before the error.
        /// </summary>
        private void CreateTags()
        {
            _tags.Clear();

            try
            {
                using (var context = new LantavoAccountingContext())
                {
                    foreach (var tag in context.DbAccountingTags)
                    {
                        _tags.Add(tag);
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceInfo($"Cannot initialize tags, database could not be opened. Exception: {ex.MessageAndType()}");
            }
        }

        #endregion Tags

        #region Import - Export Accounting

        /// <summary>
        /// For each tag, looks for its CSV file. After a successful import, all existing items of
        /// the tag are deleted, the imported ones saved, and the file deleted so it is not imported
        /// again. An unsuccessful import leaves both the database and the file untouched. Errors
        /// are traced per tag, and the loop continues.
        /// </summary>
        private void SeedAccountingItemsFromFiles()
        {
            foreach (var tag in Tags)
            {
                try
                {
                    // The pattern's "{0}" slot receives the tag id in invariant culture, giving
                    // one file path per tag.
                    var fullQualifiedPath = $"{string.Format(CultureInfo.InvariantCulture, _accountingItemsFilePathPattern, tag.Id)}";

                    if (File.Exists(fullQualifiedPath))
                    {
                        var (success, items, isCanceled, hasFailed) = LantavoImportExportTools.TryImportFromCsv<LantavoAccountingItem>(fullQualifiedPath, null, LantavoImportExportTools.ConvertAccountingItemFromLine);

                        if (success)
                        {
                            this.DoDeleteAllAccountingItems(tag.Id);

                            // SaveAccountingItems takes Lock, rechecks the tag's restriction and
                            // notifies clients; no detailed result is collected.
                            _ = SaveAccountingItems(items, tag.Id, null);

                            File.Delete(fullQualifiedPath);
                        }

                        if (hasFailed)
                        {
                            LantavoTracer.TraceWarning($"Some items could not be imported completely for '{tag.DisplayName}'.");
                        }

                        if (isCanceled)
                        {
                            LantavoTracer.TraceWarning($"The operation was canceled for '{tag.DisplayName}'.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        #endregion Import - Export Accounting

        #region Disposable Interface

        /// <summary>
        /// Disposes the providers and the salt and unhooks both event handlers only the first time;
        /// later calls do nothing. Disposed becomes true even when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    MasterSecretServerProvider?.Dispose();
                    _masterSecretClientProvider?.Dispose();

                    if (_changingSessionSalt != null)
                    {
                        _changingSessionSalt.SessionSaltChanged -= ChangingSessionSalt_SessionSaltChanged;
                        _changingSessionSalt.Dispose();
                    }

                    if (LicenseManager != null)
                    {
                        LicenseManager.LicenseChanged -= LicenseManager_LicenseChanged;
                    }
                }

                Disposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Releases the object and stops any finalizer from running again.
            GC.SuppressFinalize(this);
        }

        #endregion Disposable Interface

        #endregion Methods
    }
}
