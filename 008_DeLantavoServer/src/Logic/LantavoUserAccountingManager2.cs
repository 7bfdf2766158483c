/*
 * Keeps the user store of the base accounting manager and adds directory-domain users: they are
 * cached in memory, looked up live when needed, and authenticated against the domain. Two one-shot
 * timers drive the background work, and each handler restarts its own timer when it is done. The
 * connection-check timer probes the domain every 15 seconds. The update timer rebuilds the cached
 * domain-user list through CreateUserFromDomain. Reads merge that cache into the base query
 * results under _domainUsersLock. Initialize must run before the timers start, and Dispose unhooks
 * the timers and the setting-change handler before the base is disposed.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;
using System.DirectoryServices.AccountManagement;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// A domain user is any LantavoUser whose IsLocal is false. Lookups, validation, authentication
    /// and saving all branch on that flag: local users go to the base class and domain users go to
    /// _userDomainProvider.
    /// </summary>
    public sealed class LantavoUserAccountingManager2 : LantavoUserAccountingManager, De.Lantavo.Common.Model.ILantavoUserAccountingProvider, ILantavoUserAccountingManager
    {
        /// <summary>
        /// The default refresh period for the domain-user cache, in milliseconds (one hour). It is
        /// used when the configured polling interval is not usable.
        /// </summary>
        private const int UPDATE_DOMAIN_USERS_TIMER_INTERVAL = 3600000;

        /// <summary>
        /// The period of the connection probe in milliseconds (15 seconds).
        /// </summary>
        private const int CHECK_DOMAIN_CONNECTION_TIMER_INTERVAL = 15000;

        private readonly LantavoUserDomainProvider _userDomainProvider;

        /// <summary>
        /// Holds the result of the last probe: null means no probe result is known, true means the
        /// domain answered and false means it did not. ConnectionState reads it and
        /// CheckDomainConnection writes it.
        /// </summary>
        private bool? _domainConnectionIsUp;

        public LantavoDomainSetting DomainSetting => Data.DomainSetting;

        public override LantavoConnectionState ConnectionState
        {
            get
            {
                // The provider's own state wins unless it reports Connected. In that case a known
                // probe result can downgrade it: a false probe turns Connected into Error, and a
                // null probe leaves Connected as it is.
                LantavoConnectionState lantavoConnectionState = _userDomainProvider.ConnectionState;
                return (lantavoConnectionState == LantavoConnectionState.Connected) ? (_domainConnectionIsUp.HasValue ? (_domainConnectionIsUp.Value ? LantavoConnectionState.Connected : LantavoConnectionState.Error) : lantavoConnectionState) : lantavoConnectionState;
            }
        }

        /// <summary>
        /// The cache of domain users built by UpdateDomainUsersInternal. It is read and replaced
        /// only while _domainUsersLock is held.
        /// </summary>
        private readonly List<LantavoUser> _domainUsers = new List<LantavoUser>();

        private readonly object _domainUsersLock = new object();

        private readonly System.Timers.Timer _updateDomainUsersTimer = new System.Timers.Timer();

        private readonly System.Timers.Timer _checkDomainConnectionTimer = new System.Timers.Timer();

        /// <summary>
        /// Serializes domain-user refreshes between the update timer, setting-change handlers and
        /// Dispose, so that a refresh never runs while the timer is being disposed.
        /// </summary>
        private readonly object _updateDomainUserTimerLock = new object();

        /// <summary>
        /// Serializes the connection probe with Dispose of the probe timer.
        /// </summary>
        private readonly object _checkDomainConnectionTimerLock = new object();

        /// <summary>
        /// When false, no domain-user cache is built and the update timer is never restarted.
        /// Domain users can then still be found through the direct directory lookups.
        /// </summary>
        public override bool CacheDomainUser { get; set; } = true;


        [Ninject.InjectAttribute]
        public LantavoUserAccountingManager2(ILantavoSettingManager settingManager, ILantavoSessionManager sessionManager, ILantavoLicenseManager licenseManager, ILantavoProviders providers, ILantavoSaltGenerator saltGenerator, bool useEncryption)
            : base(settingManager, sessionManager, licenseManager, providers, saltGenerator, useEncryption)
        {
            // The provider is built from the same DomainSetting object that the change handler
            // later watches, so edits to that object reach both.
            _userDomainProvider = new LantavoUserDomainProvider(Data.DomainSetting);
            _userDomainProvider.ConnectionStateChanged += UserDomainProvider_ConnectionStateChanged;

            // AutoReset is off on both timers. Each handler stops and restarts its timer itself,
            // so a slow directory call cannot overlap the next tick.
            _updateDomainUsersTimer.AutoReset = false;
            // Only a configured interval above 1000 ms is used here; anything else falls back to
            // one hour. Example: ServerPollingInterval 500 gives 3600000, and 60000 gives 60000.
            _updateDomainUsersTimer.Interval = Data.DomainSetting.ServerPollingInterval > 1000 ? Data.DomainSetting.ServerPollingInterval : UPDATE_DOMAIN_USERS_TIMER_INTERVAL;
            _updateDomainUsersTimer.Elapsed += UpdateDomainUsersTimer_Elapsed;

            _checkDomainConnectionTimer.AutoReset = false;
            _checkDomainConnectionTimer.Interval = CHECK_DOMAIN_CONNECTION_TIMER_INTERVAL;
            _checkDomainConnectionTimer.Elapsed += CheckDomainConnectionTimer_Elapsed;
        }

        /// <summary>
        /// The public entry point runs the full initialization and marks this instance as
        /// initialized.
        /// </summary>
        public override void Initialize()
        {
            Initialize(false);
        }

        /// <summary>
        /// The derived flag lets a subclass run this chain without Initialized being set too early.
        /// The base is always called with true, so only the outermost Initialize sets the flag.
        /// </summary>
        protected override void Initialize(bool derived)
        {
            base.Initialize(derived: true);
            try
            {
                // If the provider or the first refresh throws, the failure is only traced. The
                // manager still comes up using only local users.
                _userDomainProvider.Initialize();
                UpdateDomainUsers(updateDomainProvider: true);
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
            finally
            {
                // The probe timer starts and the setting handler is attached even when provider
                // initialization failed. This lets the domain connection recover later without a
                // restart.
                _checkDomainConnectionTimer.Start();
                Data.DomainSetting.PropertyChanged += Data_DomainSetting_PropertyChanged;
            }

            if (!derived)
            {
                Initialized = true;
            }
        }

        /// <summary>
        /// Any change in the provider's connection state is pushed to all clients as a
        /// DomainSetting change, so they can re-read ConnectionState.
        /// </summary>
        private void UserDomainProvider_ConnectionStateChanged(object sender, EventArgs e)
        {
            try
            {
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.DomainSetting);
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
        }

        /// <summary>
        /// Reacts to edits of the domain setting. A new polling interval reschedules the update
        /// timer. A new server name or container invalidates the attribute and group mappings,
        /// which belong to the old directory.
        /// </summary>
        private void Data_DomainSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Disposed)
            {
                return;
            }
            try
            {
                string propertyName = e.PropertyName;
                // For any other property name neither branch applies, and the event is ignored
                // here.
                if (!(propertyName == "ServerPollingInterval"))
                {
                    if (propertyName == "ServerName" || propertyName == "Container")
                    {
                        lock (Lock)
                        {
                            // The mapping dictionaries are cleared under the base Lock. This keeps
                            // readers from seeing a half-cleared state.
                            DomainSetting.ClearAttributeToPropertyDictionary();
                            DomainSetting.ClearGroupToRoleDictionary();
                            LantavoTracer.TraceInfo("Dictionaries cleared.");
                        }
                    }
                }
                else
                {
                    // The update-timer lock is taken before stopping and restarting the timer.
                    // This keeps the reschedule from interleaving with a running refresh or with
                    // Dispose.
                    lock (_updateDomainUserTimerLock)
                    {
                        _updateDomainUsersTimer.Stop();
                        LantavoTracer.TraceInfo("Timer to update domain user stopped.");
                        // Unlike the constructor, this accepts any positive value. Example: 500
                        // gives 500 ms here, while zero or a negative value gives one hour.
                        _updateDomainUsersTimer.Interval = ((Data.DomainSetting.ServerPollingInterval <= 0) ? UPDATE_DOMAIN_USERS_TIMER_INTERVAL : Data.DomainSetting.ServerPollingInterval);
                        lock (Lock)
                        {
                            if (DomainSetting.IsValid() && CacheDomainUser)
                            {
                                // The timer only restarts when the setting is valid and caching is
                                // on. Otherwise periodic refreshes stay off until a later change
                                // restarts them.
                                _updateDomainUsersTimer.Start();
                                LantavoTracer.TraceInfo("Timer to update domain user started.");
                            }
                        }
                    }
                }
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
        }

        /// <summary>
        /// Periodic refresh: reloads the provider's lists, rebuilds the cache, then tells all
        /// clients that users changed. The User change is sent even when the merge itself found no
        /// difference.
        /// </summary>
        private void UpdateDomainUsersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Disposed)
            {
                return;
            }
            try
            {
                lock (_updateDomainUserTimerLock)
                {
                    // UpdateDomainUsers restarts this timer in its finally block, so a failing
                    // refresh still gets retried on the next interval.
                    UpdateDomainUsers(updateDomainProvider: true);
                }
                SessionManager.AddChangeInfoToAllClients(LantavoChanges.User);
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
        }

        /// <summary>
        /// Runs the connection probe under its own lock. An exception is traced, and
        /// CheckDomainConnection's finally block keeps the timer running.
        /// </summary>
        private void CheckDomainConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Disposed)
            {
                return;
            }
            try
            {
                lock (_checkDomainConnectionTimerLock)
                {
                    CheckDomainConnection();
                }
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
        }

        /// <summary>
        /// Domain users are checked against the directory using their DisplayName as the account
        /// name. Local users go to the base check. Both arguments must be non-null.
        /// </summary>
        public override bool ValidateUser(LantavoUser user, string password)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }
            if (!user.IsLocal)
            {
                // A domain user's DisplayName holds the directory SamAccountName, as set by
                // CreateUserFromDomain.
                return _userDomainProvider.ValidateCredentials(user.DisplayName, password);
            }
            return base.ValidateUser(user, password);
        }

        /// <summary>
        /// Adds a certificate from raw bytes to the local machine's trusted root store. It returns
        /// false when rawData is null or when a cryptographic or security exception occurs. Other
        /// exceptions reach the caller.
        /// </summary>
        public static bool InstallCertificate(byte[] rawData)
        {
            bool result = false;
            if (rawData != null)
            {
                try
                {
                    using X509Store x509Store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                    // OpenExistingOnly makes Open fail rather than create the store if it does not
                    // exist.
                    x509Store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
                    X509Certificate2 x509Certificate = new X509Certificate2(rawData);
                    if (x509Certificate != null)
                    {
                        x509Store.Add(x509Certificate);
                        result = true;
                    }
                }
                catch (System.Security.Cryptography.CryptographicException e)
                {
                    LantavoTracer.TraceException(e);
                }
                catch (System.Security.SecurityException e2)
                {
                    LantavoTracer.TraceException(e2);
                }
            }
            return result;
        }

        /// <summary>
        /// Tests whether a domain setting can reach its server, without needing a manager instance.
        /// As a side effect it stores the decryption provider on the setting before handing the
        /// setting to the provider's static check.
        /// </summary>
        public static bool CheckDomainConnection(LantavoDomainSetting domainSetting, ILantavoMasterSecretDecryptionProvider masterSecretDecryptionProvider)
        {
            if (domainSetting == null)
            {
                throw new ArgumentNullException("domainSetting");
            }
            domainSetting.MasterSecretDecryptionProvider = masterSecretDecryptionProvider ?? throw new ArgumentNullException("masterSecretDecryptionProvider");
            return LantavoUserDomainProvider.CheckDomainConnection(domainSetting);
        }

        /// <summary>
        /// A local user from the base store is returned as is. A non-local or missing one is
        /// resolved live from the directory, so its roles reflect current group membership. The
        /// result is null if the provider is inactive or the account does not qualify.
        /// </summary>
        public override LantavoUser GetUserByName(string userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            LantavoUser lantavoUser = base.GetUserByName(userName);
            if (lantavoUser == null || !lantavoUser.IsLocal)
            {
                lantavoUser = GetUserDirectlyFromDirectoryServiceByName(userName);
            }
            return lantavoUser;
        }

        /// <summary>
        /// Same rule as GetUserByName, keyed by SID string. The live lookup searches the objectsid
        /// attribute.
        /// </summary>
        public override LantavoUser GetUserBySid(string userSid)
        {
            if (userSid == null)
            {
                throw new ArgumentNullException("userSid");
            }
            LantavoUser lantavoUser = base.GetUserBySid(userSid);
            if (lantavoUser == null || !lantavoUser.IsLocal)
            {
                lantavoUser = GetUserDirectlyFromDirectoryServiceBySid(userSid);
            }
            return lantavoUser;
        }

        /// <summary>
        /// For a domain user, the credential's user name must equal the user's DisplayName,
        /// ignoring case. Then there are two paths. The card path is used only when both the user
        /// and the credential allow it. Otherwise the credential passes if it is
        /// Windows-authenticated, or if the domain accepts its user name and password. In all other
        /// cases the result is false.
        /// </summary>
        public override bool AuthenticateUser(LantavoUser user, ILantavoCredential credential)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            if (credential == null)
            {
                throw new ArgumentNullException("credential");
            }
            bool result = false;
            if (!user.IsLocal)
            {
                if (user.DisplayName.Equals(credential.UserName, StringComparison.OrdinalIgnoreCase))
                {
                    if (user.AllowAuthenticateByCard && credential.PasswordIsHardwareToken)
                    {
                        // The principal is fetched fresh, so a card number changed in the
                        // directory takes effect at once instead of waiting for the next cache
                        // refresh.
                        UserPrincipal userPrincipal = _userDomainProvider.GetUserPrincipalDirectlyFromDirectoryService(credential.UserName);
                        if (userPrincipal != null)
                        {
                            string cardNumber = GetCardNumber(userPrincipal);
                            if (cardNumber != null)
                            {
                                // An exact, case-sensitive string compare of the presented token
                                // against the directory attribute value. A missing attribute
                                // leaves the result false.
                                result = (credential.Password == cardNumber);
                            }
                        }
                    }
                    else
                    {
                        result = credential.IsWindowsAuthenticated();
                        if (!result)
                        {
                            result = _userDomainProvider.CheckCredential(credential.UserName, credential.Password);
                        }
                    }
                }
            }
            else
            {
                result = base.AuthenticateUser(user, credential);
            }
            return result;
        }

        /// <summary>
        /// Turns a directory principal into a LantavoUser, or returns null when it must not become
        /// one. Each rejection is traced with its reason. The principal must be non-null with a
        /// SID. rolesFeatures may be null, in which case the full role list is read.
        /// </summary>
        public LantavoUser CreateUserFromDomain(UserPrincipal userPrincipal, Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> rolesFeatures)
        {
            if (userPrincipal == null)
            {
                throw new ArgumentNullException("userPrincipal");
            }
            if (userPrincipal.Sid == null)
            {
                throw new ArgumentException("SID is null", "userPrincipal");
            }
            LantavoUser lantavoUser = null;
            bool flag = false;
            System.DirectoryServices.DirectoryEntry directoryEntry = userPrincipal.GetUnderlyingObject() as System.DirectoryServices.DirectoryEntry;
            // If userAccountControl is missing, flag stays false and the account is treated as
            // disabled.
            if (directoryEntry.Properties.Contains("userAccountControl"))
            {
                // Bit 0x2 of userAccountControl is the account-disabled flag. Example: 512 & 2 = 0
                // gives an enabled account, while 514 & 2 = 2 gives a disabled one.
                flag = !Convert.ToBoolean((int)directoryEntry.Properties["userAccountControl"].Value & 2);
            }
            // An account with no expiration date counts as never expiring. The expiry is compared
            // with local time.
            if ((!userPrincipal.AccountExpirationDate.HasValue || userPrincipal.AccountExpirationDate.Value > DateTime.Now) & flag)
            {
                if (userPrincipal.Sid.IsAccountSid())
                {
                    // The relative id taken against the provider's base SID becomes the user's
                    // numeric Id. That is why it must lie strictly between 0 and int.MaxValue: 0
                    // and int.MaxValue themselves are rejected.
                    int relativeIdFromSid = LantavoNewTools.GetRelativeIdFromSid(userPrincipal.Sid, _userDomainProvider.BaseSid);
                    if (relativeIdFromSid > 0 && relativeIdFromSid < int.MaxValue)
                    {
                        IReadOnlyCollection<GroupPrincipal> userGroups = _userDomainProvider.GetUserGroups(userPrincipal);
                        if (userGroups != null && userGroups.Count != 0)
                        {
                            if (rolesFeatures == null)
                            {
                                rolesFeatures = AllRolesAndFeatures;
                            }
                            List<LantavoRole> list = new List<LantavoRole>();
                            foreach (GroupPrincipal item in userGroups)
                            {
                                // A group whose name maps to no role name is skipped. Only mapped
                                // groups can grant roles.
                                string roleNameFromGroupPrincipalName = _userDomainProvider.GetRoleNameFromGroupPrincipalName(item);
                                if (roleNameFromGroupPrincipalName == null)
                                {
                                    continue;
                                }
                                // Roles are matched by DisplayName, ignoring case. A mapped name
                                // with no matching role is ignored.
                                LantavoRole lantavoRole = rolesFeatures.Item1.FirstOrDefault((LantavoRole x) => roleNameFromGroupPrincipalName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase));
                                if (lantavoRole != null)
                                {
                                    LantavoTracer.TraceInfo("Role found for user '" + userPrincipal.SamAccountName + "' from group: '" + item.SamAccountName + "'->'" + roleNameFromGroupPrincipalName + "'");
                                    // Two groups mapping to the same role add it only once.
                                    if (!list.Exists((LantavoRole x) => x == lantavoRole))
                                    {
                                        list.Add(lantavoRole);
                                    }
                                }
                            }

                            // A user with no role at all is not created. This keeps role-less
                            // domain accounts out of every result.
                            if (list.Count != 0)
                            {
                                // The directory's full name is split into first and last name.
                                // DisplayName holds the SamAccountName, which the name-based
                                // lookups and authentication rely on.
                                Tuple<string, string> tuple = LantavoNewToolsPortable.NameToFirstAndLastName(userPrincipal.Name);
                                lantavoUser = new LantavoUser
                                {
                                    Id = relativeIdFromSid,
                                    Sid = userPrincipal.Sid.Value,
                                    IsActive = true,
                                    FirstName = tuple.Item1,
                                    LastName = tuple.Item2,
                                    DisplayName = userPrincipal.SamAccountName,
                                    Email = userPrincipal.EmailAddress,
                                    DistinguishedName = userPrincipal.DistinguishedName
                                };
                                foreach (LantavoRole item2 in list)
                                {
                                    lantavoUser.Roles.Add(item2);
                                }
                                try
                                {
                                    // Failing to read the extra attributes does not reject the
                                    // user. Only the card-number fields are left unset.
                                    AddAttributesToUser(userPrincipal, lantavoUser);
                                }
                                catch (Exception e)
                                {
                                    LantavoTracer.TraceExceptionMessageAndType(e);
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceInfo("No roles found for user '" + userPrincipal.SamAccountName + "'");
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("No group-principals found for user '" + userPrincipal.SamAccountName + "'");
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceWarning(string.Format("SID: SubId {0} is not in range ]0..{1}[", relativeIdFromSid, int.MaxValue));
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("SID represents not a valid Windows account SID");
                }
            }
            else
            {
                LantavoTracer.TraceInfo("User '" + userPrincipal.SamAccountName + "' has an expired or disabled account");
            }
            return lantavoUser;
        }

        /// <summary>
        /// Returns the base tuple with domain users added to its user sequence in place. This only
        /// happens when the base returns that sequence as an IList. A domain user whose DisplayName
        /// already appears is skipped.
        /// </summary>
        public override Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> AllUsersRolesAndFeatures
        {
            get
            {
                Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> allUsersRolesAndFeatures = base.AllUsersRolesAndFeatures;
                AddUniqueDomainUsers(allUsersRolesAndFeatures.Item1 as IList<LantavoUser>, null);
                return allUsersRolesAndFeatures;
            }
        }

        /// <summary>
        /// The predicate filters the base query and is applied again to the cached domain users
        /// before they are appended. The base result is extended in place in the same way.
        /// </summary>
        public override IEnumerable<LantavoUser> GetUsers(System.Linq.Expressions.Expression<Func<LantavoUser, bool>> predicate)
        {
            IEnumerable<LantavoUser> users = base.GetUsers(predicate);
            AddUniqueDomainUsers(users as IList<LantavoUser>, predicate);
            return users;
        }

        /// <summary>
        /// Domain users are searched only when no base user matches. Then the first cached domain
        /// user matching the predicate, in cache order, is returned.
        /// </summary>
        public override LantavoUser GetFirstUser(System.Linq.Expressions.Expression<Func<LantavoUser, bool>> predicate)
        {
            LantavoUser lantavoUser = base.GetFirstUser(predicate);
            if (lantavoUser == null)
            {
                List<LantavoUser> list = new List<LantavoUser>();
                AddUniqueDomainUsers(list, predicate);
                lantavoUser = list.FirstOrDefault();
            }
            return lantavoUser;
        }

        /// <summary>
        /// The public save path, entered as the outermost caller.
        /// </summary>
        public override bool SaveUsers(IEnumerable<LantavoUser> items, System.Collections.ObjectModel.Collection<ValueTuple<int, bool>> detailedResult, LantavoUser currentUser)
        {
            return SaveUsers(items, derived: false, detailedResult, currentUser);
        }

        /// <summary>
        /// Splits the items by IsLocal. Local users are saved by the base class under Lock. For
        /// domain users, SaveDomainUsers only reports whether any were passed in. The User change
        /// is sent to clients even when items is null or empty.
        /// </summary>
        public override bool SaveUsers(IEnumerable<LantavoUser> items, bool derived, System.Collections.ObjectModel.Collection<ValueTuple<int, bool>> detailedResult, LantavoUser currentUser)
        {
            bool flag = false;
            lock (Lock)
            {
                if (items != null && items.Any())
                {
                    // derived: true is passed so the base does not run its own post-save steps;
                    // this override sends the notification itself after leaving the lock.
                    flag |= base.SaveUsers(items.Where((LantavoUser x) => x.IsLocal), derived: true, detailedResult, currentUser);
                    flag |= SaveDomainUsers(items.Where((LantavoUser x) => !x.IsLocal));
                }
            }
            SessionManager.AddChangeInfoToAllClients(LantavoChanges.User);
            return flag;
        }

        /// <summary>
        /// Returns a snapshot of non-blank group account names. It takes Lock first and then the
        /// provider's SyncLock, so callers receive a list that does not change under them.
        /// </summary>
        public IEnumerable<string> DomainGroups
        {
            get
            {
                List<string> list = new List<string>();
                lock (Lock)
                {
                    lock (_userDomainProvider.SyncLock)
                    {
                        foreach (GroupPrincipal group in _userDomainProvider.Groups)
                        {
                            string samAccountName = group.SamAccountName;
                            if (!string.IsNullOrWhiteSpace(samAccountName))
                            {
                                list.Add(samAccountName);
                            }
                        }
                        return list;
                    }
                }
            }
        }

        /// <summary>
        /// Called when the domain setting as a whole changes. It rebuilds the cache from the
        /// provider's current lists without reloading them, then restarts the update timer if
        /// allowed.
        /// </summary>
        protected override void HandleDomainSettingChanged()
        {
            if (Disposed)
            {
                return;
            }
            try
            {
                lock (_updateDomainUserTimerLock)
                {
                    UpdateDomainUsers(updateDomainProvider: false);
                }
            }
            catch (Exception value)
            {
                LantavoTracer.TraceException(value);
            }
        }

        /// <summary>
        /// Returns the directory attribute names configured for extra user properties, or null when
        /// none are set. It warns when several attributes map to the same property. Example: 3 keys
        /// whose values are CardNumber, CardNumber and Email give 3 keys but 2 distinct values, so
        /// a warning is traced.
        /// </summary>
        private string[] GetRequestedAttributeNames()
        {
            string[] array = null;
            LantavoDomainSetting.LantavoStringToStringDictionary attributeToPropertyDictionary = DomainSetting.AttributeToPropertyDictionary;
            if (attributeToPropertyDictionary != null && attributeToPropertyDictionary.Any())
            {
                IReadOnlyList<string> keys = attributeToPropertyDictionary.GetKeys();
                int num = 0;
                array = new string[keys.Count];
                foreach (string item in keys)
                {
                    array[num] = item;
                    num++;
                }
                int num2 = attributeToPropertyDictionary.Select((KeyValuePair<string, string> kv) => kv.Value).Distinct().Count();
                if (array.Length != num2)
                {
                    LantavoTracer.TraceWarning(string.Format("Unexpected content of {0}. {1} keys found and {2} different values found", "AttributeToPropertyDictionary", array.Length, num2));
                }
            }
            return array;
        }

        /// <summary>
        /// Finds the directory attribute mapped to the CardNumber property, ignoring the case of
        /// the property name. It returns the first match, or null when none exists.
        /// </summary>
        private string GetRequestedAttributeNameOfCardNumber()
        {
            string result = null;
            LantavoDomainSetting.LantavoStringToStringDictionary attributeToPropertyDictionary = DomainSetting.AttributeToPropertyDictionary;
            if (attributeToPropertyDictionary != null && attributeToPropertyDictionary.Any())
            {
                KeyValuePair<string, string>[] array = (from x in attributeToPropertyDictionary
                                                        where x.Value.Equals("CardNumber", StringComparison.OrdinalIgnoreCase)
                                                        select x).ToArray();
                if (array.Length > 1)
                {
                    LantavoTracer.TraceWarning("Multiple attributes found for CardNumber, use first entry");
                }
                if (array.Length != 0)
                {
                    result = array[0].Key;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the configured attributes for one principal and copies the CardNumber-mapped value
        /// onto the user. The user's card permission is taken from the domain setting.
        /// </summary>
        private void AddAttributesToUser(UserPrincipal userPrincipal, LantavoUser user)
        {
            string[] requestedAttributeNames = GetRequestedAttributeNames();
            if (requestedAttributeNames != null && requestedAttributeNames.Length != 0)
            {
                // The returned dictionary is keyed by upper-case attribute name, which is why the
                // lookup below upper-cases each key.
                IReadOnlyDictionary<string, string> attributesString = LantavoUserDomainProvider.GetAttributesString(userPrincipal, requestedAttributeNames);
                if (attributesString.Any())
                {
                    LantavoDomainSetting.LantavoStringToStringDictionary attributeToPropertyDictionary = DomainSetting.AttributeToPropertyDictionary;
                    string[] array = requestedAttributeNames;
                    foreach (string key in array)
                    {
                        // Here the mapped property must equal "CardNumber" exactly. A key with any
                        // other value is read but not applied.
                        if (attributesString.TryGetValue(key.ToUpperInvariant(), out var value) && attributeToPropertyDictionary[key] == "CardNumber")
                        {
                            user.CardNumber = value;
                            user.AllowAuthenticateByCard = DomainSetting.AllowAuthenticateByCard;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the card-number attribute of one principal. It returns null when the
        /// attribute is absent.
        /// </summary>
        private string GetCardNumber(UserPrincipal userPrincipal)
        {
            string result = null;
            string requestedAttributeNameOfCardNumber = GetRequestedAttributeNameOfCardNumber();
            IReadOnlyDictionary<string, string> attributesString = LantavoUserDomainProvider.GetAttributesString(userPrincipal, new string[1] { requestedAttributeNameOfCardNumber });
            if (attributesString.Any() && attributesString.TryGetValue(requestedAttributeNameOfCardNumber.ToUpperInvariant(), out var value))
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// Probes the domain and records whether the result changed. The timer is stopped while the
        /// probe runs and restarted in finally, so probes never overlap and never stop for good.
        /// </summary>
        private void CheckDomainConnection()
        {
            _checkDomainConnectionTimer.Stop();
            try
            {
                LantavoConnectionState connectionState = _userDomainProvider.ConnectionState;

                // && binds tighter than ||, so the probe runs if the state is Connected, or if it
                // is Error and the current thread does not already hold the provider's SyncLock.
                // Any other state clears the known probe result.
                if (connectionState == LantavoConnectionState.Connected || connectionState == LantavoConnectionState.Error && !Monitor.IsEntered(_userDomainProvider.SyncLock))
                {
                    bool flag = _userDomainProvider.OpenAndCheckConnection();
                    if (_domainConnectionIsUp != flag)
                    {
                        LantavoTracer.TraceInfo("Domain connection is {0}.", flag ? "up" : "down");
                        // The first result after an unknown state is only recorded. Clients are
                        // told, and users refreshed, only on a real transition from up to down or
                        // from down to up.
                        bool flag2 = _domainConnectionIsUp.HasValue;
                        _domainConnectionIsUp = flag;
                        if (flag2)
                        {
                            SessionManager.AddChangeInfoToAllClients(LantavoChanges.DomainSetting);
                            if (flag)
                            {
                                // When the connection comes back, the cache is rebuilt at once.
                                // This call does not touch the update timer's schedule.
                                UpdateDomainUsersInternal(updateDomainProvider: true);
                            }
                        }
                    }
                }
                else
                {
                    // Resetting to null makes ConnectionState fall back to the provider's own
                    // state.
                    _domainConnectionIsUp = null;
                }
            }
            finally
            {
                _checkDomainConnectionTimer.Start();
            }
        }

        /// <summary>
        /// A wrapper around the rebuild that handles the update timer. The timer is stopped first
        /// so no tick fires mid-rebuild. In finally it is restarted when the setting is valid and
        /// caching is on, even if the rebuild threw. Callers hold _updateDomainUserTimerLock.
        /// </summary>
        private void UpdateDomainUsers(bool updateDomainProvider)
        {
            LantavoTracer.TraceInfo("Domain-user-list updating.");
            _updateDomainUsersTimer.Stop();
            LantavoTracer.TraceInfo("Timer to update domain user stopped.");
            try
            {
                UpdateDomainUsersInternal(updateDomainProvider);
                LantavoTracer.TraceInfo("Domain-user-list succeeded.");
            }
            finally
            {
                if (DomainSetting.IsValid() && CacheDomainUser)
                {
                    _updateDomainUsersTimer.Start();
                    LantavoTracer.TraceInfo("Timer to update domain user started.");
                }
            }
            LantavoTracer.TraceInfo("Domain-user-list updated.");
        }

        /// <summary>
        /// Rebuilds the domain-user cache. When updateDomainProvider is true, the provider's lists
        /// are reloaded first. The new list is built outside _domainUsersLock, and only the merge
        /// holds it, so readers are blocked only briefly.
        /// </summary>
        private void UpdateDomainUsersInternal(bool updateDomainProvider)
        {
            if (!CacheDomainUser)
            {
                return;
            }
            if (updateDomainProvider)
            {
                _userDomainProvider.UpdateLists();
            }
            List<LantavoUser> domainUsers = new List<LantavoUser>();
            lock (_userDomainProvider.SyncLock)
            {
                GetAllDomainUsers(domainUsers);
            }
            LantavoTracer.TraceInfo("Successfully updated LDAP users.");
            lock (_domainUsersLock)
            {
                // The merge matches users by Id and updates existing entries in place with a
                // shallow copy without secure data. Object references already handed out therefore
                // keep seeing current values. Clients are notified only when the merge reports a
                // change.
                if (_domainUsers.UpdateFromList(domainUsers, LantavoUser.IdComparer, delegate (LantavoUser oldItem, LantavoUser newItem)
                {
                    oldItem.CopyContentFrom(newItem, deep: false, keepSecureData: false);
                }))
                {
                    SessionManager.AddChangeInfoToAllClients(LantavoChanges.User);
                }
            }
        }

        /// <summary>
        /// Only reports true when at least one domain user is passed. It writes nothing to the
        /// directory.
        /// </summary>
        private static bool SaveDomainUsers(IEnumerable<LantavoUser> items)
        {
            bool result = false;
            if (items != null && items.Any())
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Appends cached domain users that pass the optional predicate. The predicate is compiled
        /// on every call. The cache lock is held for the whole loop.
        /// </summary>
        private void AddUniqueDomainUsers(IList<LantavoUser> users, System.Linq.Expressions.Expression<Func<LantavoUser, bool>> predicate)
        {
            lock (_domainUsersLock)
            {
                foreach (LantavoUser item in (predicate != null) ? _domainUsers.Where(predicate.Compile()) : _domainUsers)
                {
                    AddUniqueDomainUser(users, item);
                }
            }
        }

        /// <summary>
        /// Duplicates are detected by DisplayName, ignoring case. Example: a local user "jdoe"
        /// already in the list hides a domain user "JDOE".
        /// </summary>
        private static void AddUniqueDomainUser(IList<LantavoUser> users, LantavoUser domainUser)
        {
            if (users.FirstOrDefault((LantavoUser x) => domainUser.DisplayName.Equals(x.DisplayName, StringComparison.OrdinalIgnoreCase)) == null)
            {
                users.Add(domainUser);
            }
        }

        /// <summary>
        /// Builds users from every principal the provider currently holds. It does nothing while
        /// the provider is inactive. The role list is read once for the whole loop. When two
        /// principals yield the same Id, the first one is kept and the second is traced.
        /// </summary>
        private void GetAllDomainUsers(List<LantavoUser> domainUsers)
        {
            if (!_userDomainProvider.IsActive)
            {
                return;
            }
            Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> rolesFeatures = AllRolesAndFeatures;
            // The caller may already hold this SyncLock; Monitor locks are re-entrant on the same
            // thread, so the nested lock is allowed.
            lock (_userDomainProvider.SyncLock)
            {
                foreach (UserPrincipal item in _userDomainProvider.Users)
                {
                    LantavoUser lantavoUser = CreateUserFromDomain(item, rolesFeatures);
                    if (lantavoUser != null)
                    {
                        if (!domainUsers.Any((LantavoUser x) => x.Id == lantavoUser.Id))
                        {
                            domainUsers.Add(lantavoUser);
                        }
                        else
                        {
                            LantavoTracer.TraceWarning(string.Format("UserID={0} of '{1}' already in list", lantavoUser.Id, lantavoUser.DisplayName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one principal by account name straight from the directory and converts it. It
        /// returns null when the provider is inactive, the account is not found, or
        /// CreateUserFromDomain rejects it.
        /// </summary>
        private LantavoUser GetUserDirectlyFromDirectoryServiceByName(string userName)
        {
            LantavoUser result = null;
            if (_userDomainProvider.IsActive)
            {
                Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> allRolesAndFeatures = AllRolesAndFeatures;
                lock (_userDomainProvider.SyncLock)
                {
                    UserPrincipal userPrincipalDirectlyFromDirectoryService = _userDomainProvider.GetUserPrincipalDirectlyFromDirectoryService(userName);
                    if (userPrincipalDirectlyFromDirectoryService != null)
                    {
                        result = CreateUserFromDomain(userPrincipalDirectlyFromDirectoryService, allRolesAndFeatures);
                    }
                }
            }
            return result;
        }

        private LantavoUser GetUserDirectlyFromDirectoryServiceBySid(string sid)
        {
            LantavoUser result = null;
            if (_userDomainProvider.IsActive)
            {
                Tuple<IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> allRolesAndFeatures = AllRolesAndFeatures;
                lock (_userDomainProvider.SyncLock)
                {
                    UserPrincipal userPrincipal = _userDomainProvider.FindUserByStringAttribute("objectsid", sid);
                    if (userPrincipal != null)
                    {
                        result = CreateUserFromDomain(userPrincipal, allRolesAndFeatures);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each timer is unhooked and disposed under its lock, so a handler already running
        /// finishes before its timer goes away. Later ticks return early because the handlers check
        /// Disposed. The base Dispose always runs, even on a repeated call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    lock (_updateDomainUserTimerLock)
                    {
                        if (_updateDomainUsersTimer != null)
                        {
                            _updateDomainUsersTimer.Elapsed -= UpdateDomainUsersTimer_Elapsed;
                            _updateDomainUsersTimer.Dispose();
                        }
                    }
                    lock (_checkDomainConnectionTimerLock)
                    {
                        if (_checkDomainConnectionTimer != null)
                        {
                            _checkDomainConnectionTimer.Elapsed -= CheckDomainConnectionTimer_Elapsed;
                            _checkDomainConnectionTimer.Dispose();
                        }
                    }
                    if (Data?.DomainSetting != null)
                    {
                        Data.DomainSetting.PropertyChanged -= Data_DomainSetting_PropertyChanged;
                    }
                    _userDomainProvider?.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
