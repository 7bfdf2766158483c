namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq.Expressions;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// The user accounting of the server: users, roles and features, accounting fields and items, its
    /// setting, the log on of users and the keys clients encrypt secrets with.
    /// </summary>
    public interface ILantavoUserAccountingManager : ILantavoUserAccountingManagerBase, ILantavoUserAccountingProvider, IDisposable
    {
        /// <summary>Raised when the setting has changed.</summary>
        event EventHandler<EventArgs> SettingChanged;

        /// <summary>Gets whether jobs are printed only for a known, logged-on user.</summary>
        bool EnforceSecuredPrint { get; }

        /// <summary>Gets the master secret provider of the server (one provider serves both base interfaces).</summary>
        new LantavoMasterSecretServerProvider MasterSecretServerProvider { get; }

        /// <summary>Loads the users, roles and setting and starts the domain checks.</summary>
        void Initialize();

        /// <summary>Gets the security id of the guest user.</summary>
        string UserSidGuest { get; }

        /// <summary>Gets the public master key of the server that clients encrypt secrets with.</summary>
        string PublicServerMasterKey { get; }

        /// <summary>Gets the salts of the current sessions.</summary>
        IEnumerable<byte[]> SessionSalts { get; }

        /// <summary>Gets the setting of the user accounting.</summary>
        LantavoUserAccountingSetting Setting { get; }

        /// <summary>Gets the state of the connection to the user domain.</summary>
        LantavoConnectionState ConnectionState { get; }

        /// <summary>Gets the groups of the user domain.</summary>
        IEnumerable<string> DomainGroups { get; }

        /// <summary>Gets the service that checks the passwords of accounting items.</summary>
        ILantavoAuthenticationService<LantavoAccountingItem> AccountingItemAuthenticationService { get; }

        /// <summary>Gets all users, roles and features.</summary>
        Tuple<IEnumerable<LantavoUser>, IEnumerable<LantavoRole>, IEnumerable<LantavoFeature>> AllUsersRolesAndFeatures { get; }

        /// <summary>The users the predicate selects (all for null).</summary>
        IEnumerable<LantavoUser> GetUsers(Expression<Func<LantavoUser, bool>> predicate);

        /// <summary>Logs a user on in a session; null if the credentials are refused.</summary>
        LantavoAuthenticationContainer AuthenticateUser(LantavoCredential credentials, LantavoSessionInfo currentSession);

        /// <summary>Saves users; detailedResult gets each id with whether it was saved.</summary>
        bool SaveUsers(IEnumerable<LantavoUser> items, Collection<(int Id, bool HasBeenSaved)> detailedResult, LantavoUser currentUser);

        /// <summary>Saves roles; detailedResult gets each id with whether it was saved.</summary>
        bool SaveRoles(IEnumerable<LantavoRole> items, Collection<(int Id, bool HasBeenSaved)> detailedResult);

        /// <summary>Saves the items of an accounting field; detailedResult gets each id with whether it was saved.</summary>
        bool SaveAccountingItems(IEnumerable<LantavoAccountingItem> items, int tagId, Collection<(int Id, bool HasBeenSaved)> detailedResult);

        /// <summary>Saves the setting; true if it changed anything.</summary>
        bool SaveSetting(LantavoUserAccountingSetting setting);

        /// <summary>All accounting fields with their items.</summary>
        IEnumerable<LantavoAccountingFieldContainer> RetrieveAllAccountingFields();
    }
}
