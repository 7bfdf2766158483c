/*
 * Connects to an Active Directory domain through System.DirectoryServices.AccountManagement, keeps
 * an in-memory cache of groups and their member users, and runs lookups, credential checks and
 * account edits against that domain. Initialize decides once whether the host is domain-joined,
 * then opens a PrincipalContext: either the machine's own domain context, or one built from
 * LantavoDomainSetting with an SSL attempt and an optional plain fallback. The cache (_groups,
 * _users, _userIdToGroupsDict) is rebuilt as a whole by UpdateListsInternal, which each mutating
 * method calls after it finds its target. All cache rebuilds happen while the public SyncLock is
 * held. Connection state changes and cache rebuilds are reported through events, and a change of
 * the domain setting forces a reconnect and a reload.
 */
#region Using
using De.Lantavo.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Authentication;
using System.Text.RegularExpressions;
#endregion

namespace De.Lantavo.Server
   {
   /// <summary>
   /// Provider for Active Directory (AD) interactions.
   /// </summary>
   public sealed class LantavoUserDomainProvider : ILantavoUserDomainProvider, IDisposable
      {
      #region Fields

      /// <summary>
      /// Case-insensitive ordinal comparison used for the name lookups against cached principals.
      /// GetUserPrincipalDirectlyFromDirectoryService and GetGroupsUserInternal compare with
      /// StringComparison.Ordinal instead, so there the case must match exactly.
      /// </summary>
      private const StringComparison NAME_COMPARISON = StringComparison.OrdinalIgnoreCase;

      /// <summary>
      /// Connection and role settings, read on every connect. When the host is domain-joined and no
      /// server is configured, the server and container derived from the connected server are
      /// written back into it. Its ObjectChanged event is subscribed in Initialize and removed in
      /// Dispose.
      /// </summary>
      private readonly LantavoDomainSetting _domainSetting;

      /// <summary>
      /// The open context, or null when disconnected or after a failed connect. IsActive, the
      /// credential checks and several mutations test it for null before use. It is created only in
      /// OpenConnection(bool) and disposed by CloseConnection, ErrorConnection and Dispose.
      /// </summary>
      private PrincipalContext _principalContext;
      /// <summary>
      /// Records whether the current context was opened over SSL. GetServerPath and GetAttribute
      /// read it to build the matching port-636 path and a secure DirectoryEntry, so it has to be
      /// set before GetBaseSid runs during a connect.
      /// </summary>
      private bool _useSsl;

      /// <summary>
      /// Determines whether this instance is host system (PC) member of a real domain network.
      /// or a simple workgroup environment.
      /// </summary>
      private bool _isInDomain;

      /// <summary>
      /// Set once by Initialize. Most public instance methods throw InvalidOperationException while
      /// it is false, and a second Initialize call only logs a warning.
      /// </summary>
      private bool _initialized;
      /// <summary>
      /// Set by Dispose. Afterwards the guarded methods throw ObjectDisposedException, and the
      /// event raisers and the settings handler return without doing anything.
      /// </summary>
      private bool _disposed;

      /// <summary>
      /// This object will be used to synchronize every operation that interacts with accountmanagement.
      /// </summary>
      public object SyncLock
         {
         // Callers can take this lock to enumerate Users or Groups without a rebuild clearing them
         // halfway, because every call of UpdateListsInternal runs while it is held. Monitor locks
         // are reentrant, so methods that call each other under it, such as CheckCredential
         // calling into GetAuthenticatedUser, do not deadlock.
         get;
         } = new object();


      /// <summary>
      /// Users found as members of any cached group, one entry per Guid. A user who belongs to no
      /// cached group, or whose Guid is null, never appears here. Users hands out this live set,
      /// which each rebuild disposes, clears and refills.
      /// </summary>
      private readonly HashSet<UserPrincipal> _users = new HashSet<UserPrincipal>();
      /// <summary>
      /// Gets read-only list with CURRENT users (UserPrincipals).
      /// </summary>
      public IReadOnlyCollection<UserPrincipal> Users
         {
         get
            {
            return _users;
            }
         }

      /// <summary>
      /// Every group returned by the wildcard search in UpdateGroupsAndUsers. Groups exposes this
      /// list live, and it is disposed and refilled on each rebuild.
      /// </summary>
      private readonly List<GroupPrincipal> _groups = new List<GroupPrincipal>();
      /// <summary>
      /// Gets read-only list with CURRENT groups (GroupPrincipals).
      /// </summary>
      public IReadOnlyCollection<GroupPrincipal> Groups
         {
         get
            {
            return _groups;
            }
         }

      /// <summary>
      /// Gets a value indicating whether this provider is created.
      /// </summary>
      public bool IsActive
         {
         get
            {
            // True whenever a context exists, which after a successful connect coincides with
            // ConnectionState being Connected. ErrorConnection and CloseConnection make it false
            // by nulling the context.
            return _principalContext != null;
            }
         }

      /// <summary>
      /// Starts as Disconnected. OpenConnection moves it through Connecting to Connected or
      /// ConnectionError, and CloseConnection moves it through Disconnecting to Disconnected.
      /// </summary>
      private LantavoConnectionState _connectionState = LantavoConnectionState.Disconnected;
      /// <summary>
      /// Gets the connection state.
      /// </summary>
      public LantavoConnectionState ConnectionState
         {
         get
            {
            return _connectionState;
            }
         private set
            {
            // Only a real change is traced and raised, so assigning the same state twice produces
            // no second event; CloseConnection does this with Disconnected when no context exists.
            // Handlers run synchronously, and for most callers they run while SyncLock is held.
            if (_connectionState != value)
               {
               LantavoTracer.TraceInfo("{0} changes from {1} to {2}", nameof(ConnectionState), _connectionState, value);
               _connectionState = value;
               OnConnectionStateChanged();
               }
            }
         }

      /// <summary>
      /// Maps a user's Guid to every cached group whose recursive membership contains that user, so
      /// GetUserGroups(UserPrincipal) can answer without contacting the directory. It is filled
      /// only by UpdateGroupsAndUsers and cleared together with the lists.
      /// </summary>
      private readonly ConcurrentDictionary<Guid, HashSet<GroupPrincipal>> _userIdToGroupsDict = new ConcurrentDictionary<Guid, HashSet<GroupPrincipal>>();

      /// <summary>
      /// Gets the base SID for the user domain.
      /// </summary>
      public string BaseSid
         {
         // Set from the objectSid of the bound LDAP entry on each successful connect, and reset to
         // null by CloseConnection. It is also null when that attribute could not be read.
         get;
         private set;
         }

      #endregion

      #region Constuction & Destruction
      /// <summary>
      /// Initializes a new instance of the <see cref="LantavoUserDomainProvider"/> class.
      /// </summary>
      /// <param name="domainSetting">Domain setting.</param>
      public LantavoUserDomainProvider(LantavoDomainSetting domainSetting)
         {
         // A null setting fails here, so every later use of _domainSetting can assume an instance
         // exists.
         _domainSetting = domainSetting ?? throw new ArgumentNullException(nameof(domainSetting));
         }

      /// <summary>
      /// Initializes this instance, executes a domain query and registers events.
      /// </summary>
      public void Initialize()
         {
         // Runs without SyncLock, so it is meant to be called once, before the provider is shared.
         // Only the connection is opened here; the caches stay empty until UpdateLists,
         // OpenAndCheckConnection, a mutation or a setting change fills them.
         if (!_initialized)
            {
            // Domain membership is decided only here. Later reconnects reuse this value and do not
            // notice if the host's domain membership changes.
            _isInDomain = IsInDomain();
            try
               {
               // enforce=true closes any previous context first. Connection failures are normally
               // absorbed inside OpenConnection, leaving ConnectionState at ConnectionError. This
               // catch only traces what escapes, so initialization still completes and the
               // provider counts as initialized.
               UpdateConnection(true);
               }
            catch (Exception exception)
               {
                  LantavoTracer.TraceException(exception);
               }
            // The subscription comes after the first connect attempt, so a setting change can
            // trigger a reconnect and reload only after that attempt.
            _domainSetting.ObjectChanged += DomainSetting_ObjectChanged;

            _initialized = true;
            LantavoTracer.TraceInfo("Instance initialized successfully");
            }
         else
            {
            LantavoTracer.TraceWarning("Instance already initialized");
            }
         }
      #endregion

      #region Events

      /// <summary>
      /// Occurs when list with <see cref="Users"/> and/or list with <see cref="Groups"/> changed.
      /// </summary>
      public event EventHandler<EventArgs> GroupsOrUsersChanged;

      private void OnGroupsOrUsersChanged()
         {
         // Once disposed, no GroupsOrUsersChanged is raised, even though Dispose itself clears the
         // lists.
         if (_disposed)
            {
            return;
            }
         GroupsOrUsersChanged.Raise(this, EventArgs.Empty);
         }

      /// <summary>
      /// Occurs when <see cref="ConnectionState"/> changed.
      /// </summary>
      public event EventHandler<EventArgs> ConnectionStateChanged;

      private void OnConnectionStateChanged()
         {
         if (_disposed)
            {
            return;
            }
         ConnectionStateChanged.Raise(this, EventArgs.Empty);
         }

      private void DomainSetting_ObjectChanged(object sender, EventArgs e)
         {
         // The handler can fire at any time after Initialize. This check keeps a late notification
         // from reopening a connection on a disposed provider.
         if (_disposed)
            {
            return;
            }
         try
            {
            // SyncLock keeps the forced close, reopen and cache rebuild from interleaving with a
            // lookup or mutation. Exceptions are traced rather than propagated back into whatever
            // raised ObjectChanged.
            lock (SyncLock)
               {
               UpdateConnectionAndLists(true);
               }
            }
         catch (Exception exception)
            {
            LantavoTracer.TraceException(exception);
            }
         }

      #endregion

      #region Methods
      /// <summary>
      /// Checks the domain connection.
      /// </summary>
      /// <param name="domainSetting">Domain settings.</param>
      /// <returns><c>true</c> if connection could be established, otherwise <c>false</c>.</returns>
      public static bool CheckDomainConnection(LantavoDomainSetting domainSetting)
         {
         // Tests a setting without touching any instance state, because each attempt opens and
         // disposes its own temporary context. With Automatically the SSL attempt runs first and
         // the plain attempt runs only if SSL failed, so the result is true when either succeeds.
         // A null setting or an unknown SslUsage value yields false.
         bool result = false;
         if (domainSetting != null)
            {
            switch (domainSetting.SslUsage)
               {
               case LantavoSslUsage.NoSsl:
                  result = CheckDomainConnection(domainSetting, false);
                  break;
               case LantavoSslUsage.Force:
                  result = CheckDomainConnection(domainSetting, true);
                  break;
               case LantavoSslUsage.Automatically:
                  result = CheckDomainConnection(domainSetting, true);
                  if (!result)
                     {
                     result = CheckDomainConnection(domainSetting, false);
                     }
                  break;
               default:
                  LantavoTracer.TraceWarning(LantavoNewToolsPortable.InvariantGuardedFormat("Unknown value of {0}: {1}", nameof(LantavoDomainSetting.SslUsage), domainSetting.SslUsage));
                  break;
               }
            }
         else
            {
            LantavoTracer.TraceInfo($"Domain-settings-object is null");
            }
         return result;
         }


      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public static IReadOnlyDictionary<string, string> GetAttributesString(Principal user, params string[] attributeNames)
         {
         // Reads raw directory attributes of a principal. Result keys are the requested names
         // upper-cased with the invariant culture, so a request for "mail" is returned under
         // "MAIL". A null principal, a null or empty name list, or an underlying object that is
         // not a DirectoryEntry gives an empty dictionary, and attributes absent on the entry are
         // simply left out.
         Dictionary<string, string> result = new Dictionary<string, string>();

         if (user == null || attributeNames == null || attributeNames.Length == 0)
            {
            //no action
            }
         else
            {
            DirectoryEntry directoryEntry = user.GetUnderlyingObject() as DirectoryEntry;
            if (directoryEntry != null)
               {
               // RefreshCache with explicit names loads exactly these attributes into the entry's
               // property cache, including ones not loaded by default, before the loop reads them.
               directoryEntry.RefreshCache(attributeNames);

               foreach (var attributeName in attributeNames)
                  {
                  //avoids "Attribute not found" exception for valuePair.Value.Add(employeeNumberValue[0].ToString()).
                  if (directoryEntry.Properties.Contains(attributeName))
                     {
                     PropertyValueCollection attributeValueCollection = directoryEntry.Properties[attributeName];

                     if(1< attributeValueCollection.Count)
                        {
                        // we still do not know if still more then one result can be delivered. i.e. for upn
                        LantavoTracer.TraceInfo("More then one value found for user:{0}, property:{1} ({2}), use first value only", user.SamAccountName, attributeName, attributeValueCollection.Count);
                        }
                     // Only the first value is kept, converted with ToString. Requesting the same
                     // name twice, or two names that differ only in case, writes the same
                     // upper-case key again, and the later value wins.
                     result[attributeName.ToUpperInvariant()] = attributeValueCollection[0].ToString();
                     }
                  }
               }
            }
         return result;
         }

      /// <summary>
      /// Opens the domain connection.
      /// </summary>
      /// <returns><c>true</c> if connection could be established, otherwise <c>false</c>.</returns>
      public bool OpenAndCheckConnection()
         {
         // Reconnects only from ConnectionError. A Disconnected provider, for example one with an
         // inactive setting, is not reopened here. After a reconnect the caches are rebuilt. A
         // Connected provider is then verified with the static CheckDomainConnection, which opens
         // its own temporary context rather than reusing _principalContext.
         lock (SyncLock)
            {
            if (ConnectionState == LantavoConnectionState.ConnectionError)
               {
               OpenConnection();
               UpdateListsInternal();
               }
            if (ConnectionState == LantavoConnectionState.Connected)
               {
               return CheckDomainConnection(_domainSetting);
               }
            else
               {
               return false;
               }
            }
         }

      /// <exception cref="ArgumentNullException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public UserPrincipal GetUserPrincipalDirectlyFromDirectoryService(string name)
         {
         // Most instance operations open with these two guards, disposal first, so a disposed
         // provider reports disposal even if it was never initialized.
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         LantavoCredentialHelper.GetUserNameAndDomainNameFromAccountName(name);

         lock (SyncLock)
            {
            try
               {
               // The lookup runs against the cached _users set, not the directory, and compares
               // SamAccountName case-sensitively. SingleOrDefault throws InvalidOperationException
               // when more than one cached user has the name, and the catch below turns that into
               // null. A user who is not cached also yields null.
               UserPrincipal result = _users.SingleOrDefault(x => x.SamAccountName.Equals(name, StringComparison.Ordinal));

               if (result == null)
                  {
                  LantavoTracer.TraceInfo("User '{0}' not found -> return null", name);
                  }
               else
                  {
                  LantavoTracer.TraceInfo("User '{0}' found -> return User", name);
                  }
               return result;
               }
            catch (InvalidOperationException)
               {
               // More than one entry can share a SamAccountName because the cache removes
               // duplicates by Guid, not by account name.
               LantavoTracer.TraceInfo("User '{0}' found multiple times -> return null", name);
               return null;
               }
            }
         }
      /// <summary>
      /// Updates information about <see cref="Users"/> and <see cref="Groups"/>.
      /// </summary>
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      public void UpdateLists()
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         // This is the public entry to the full rebuild. It reuses the current connection and does
         // not reconnect, so with no open context it only empties the caches.
         lock (SyncLock)
            {
            UpdateListsInternal();
            }
         }

      /// <exception cref="ArgumentNullException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public IReadOnlyCollection<GroupPrincipal> GetUserGroups(UserPrincipal userPrincipal)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }
         if (userPrincipal == null)
            {
            throw new ArgumentNullException(nameof(userPrincipal));
            }
         lock (SyncLock)
            {
            // An unknown Guid yields a default pair with a null Value.
            var dictionaryItems = _userIdToGroupsDict.FirstOrDefault(x => x.Key.Equals(userPrincipal.Guid));

            // A principal with a null Guid never matches, because map entries are added only for
            // users that have a Guid. The live set is copied into a fresh array, so the caller
            // gets a snapshot that a later rebuild cannot change. The GroupPrincipal objects
            // inside it are still the cached instances, however, and the next rebuild disposes
            // them.
            if (dictionaryItems.Value != null && 0 < dictionaryItems.Value.Count)
               {
               var groups = dictionaryItems.Value;
               int i = 0;
               var groupPrincipals = new GroupPrincipal[groups.Count];
               foreach (GroupPrincipal groupPrincipal in groups)
                  {
                  groupPrincipals[i] = groupPrincipal;
                  i++;
                  }

               return new LantavoReadOnlyCollection<GroupPrincipal>(groupPrincipals);
               }
            else
               {
               // Unknown users and users with no recorded groups both get the shared empty array.
               return Array.Empty<GroupPrincipal>();
               }
            }
         }
      /// <exception cref="ArgumentNullException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public IReadOnlyCollection<GroupPrincipal> GetUserGroups(string userName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         // Unlike the UserPrincipal overload, this one finds the user in the cache by Name,
         // case-insensitively, and then asks the directory through GetAuthorizationGroups. The
         // result therefore comes from the directory, not from _userIdToGroupsDict, and only
         // GroupPrincipal results are kept.
         List<GroupPrincipal> result = new List<GroupPrincipal>();
            lock (SyncLock)
               {
               var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
               if (foundUser != null)
                  {
                  try
                     {
                     foreach (var item in foundUser.GetAuthorizationGroups())
                        {
                        if (item is GroupPrincipal groupPrincipal)
                           {
                           result.Add(groupPrincipal);
                           }
                        }
                     }
                  catch (UnauthorizedAccessException exception0)
                     {
                     // An access-denied error returns whatever was collected up to that point,
                     // possibly nothing, instead of failing the call. Other exceptions propagate.
                     LantavoTracer.TraceExceptionMessageAndType(exception0, "no groups could be got for user {0}", foundUser.SamAccountName);
                     }
                  }
               else
                  {
                  LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                  }
               }
         return result;
         }

      /// <exception cref="ArgumentNullException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public IReadOnlyCollection<UserPrincipal> GetGroupUsers(GroupPrincipal groupPrincipal)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }
         List<UserPrincipal> result = new List<UserPrincipal>();
         // Members lists only direct members, unlike the recursive GetMembers(true) used to build
         // the cache, so users reached only through nested groups are not returned here. Non-user
         // members are skipped, and a null group returns an empty list with a warning.
         if (groupPrincipal != null)
            {
            lock (SyncLock)
               {
               foreach (var item in groupPrincipal.Members)
                  {
                  if (item is UserPrincipal userPrincipal)
                     {
                     result.Add(userPrincipal);
                     }
                  }
               }
            }
         else
            {
            LantavoTracer.TraceWarning($"GroupPrincipal is null!");
            }
         return result;
         }

      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public IReadOnlyCollection<UserPrincipal> GetGroupUsers(string groupName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }
         List<UserPrincipal> result = new List<UserPrincipal>();
         lock (SyncLock)
            {
            // The group is found in the cache by Name, case-insensitively, and its direct user
            // members are then read from the directory. An unknown name returns an empty list.
            var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
            if (foundGroup != null)
               {
               foreach (var item in foundGroup.Members)
                  {
                  if (item is UserPrincipal userPrincipal)
                     {
                     result.Add(userPrincipal);
                     }
                  }
               }
            else
               {
               LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
               }
            }
         return result;
         }

      /// <exception ref="DirectoryServicesCOMException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void AddUserToGroup(string userName, string groupName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            // Without an open context the method returns without doing anything and traces
            // nothing.
            if (_principalContext != null)
               {
               // User and group are both matched by Name, while the membership test below uses the
               // user's SamAccountName.
               var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
               if (foundUser != null)
                  {
                  var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
                  if (foundGroup != null)
                     {
                     // The membership check against the directory turns a duplicate add into a
                     // warning.
                     if (foundGroup.Members.Contains(_principalContext, IdentityType.SamAccountName, foundUser.SamAccountName) == false)
                        {
                        try
                           {
                           // Save writes the membership change to the directory. A failure is
                           // traced and the method still continues to the refresh below.
                           foundGroup.Members.Add(foundUser);
                           foundGroup.Save();
                           }
                        catch (Exception exception0)
                           {
                           LantavoTracer.TraceException(exception0);
                           }
                        // The refresh runs whether or not Save succeeded. enforce=false keeps the
                        // open context, so this only rebuilds the caches. The rebuild disposes
                        // every previously cached principal, including foundUser and foundGroup
                        // and any the caller obtained earlier from Users or Groups.
                        UpdateConnectionAndLists(false);
                        }
                     else
                        {
                        LantavoTracer.TraceWarning("{0} is already a member of group {1}", userName, groupName);
                        }
                     }
                  else
                     {
                     LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                     }
                  }
               else
                  {
                  LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                  }
               }
            }
         }
      /// <exception cref="DirectoryServicesCOMException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void RemoveUserFromGroup(string userName, string groupName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            if (_principalContext != null)
               {
               var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
               if (foundUser != null)
                  {
                  var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
                  if (foundGroup != null)
                     {
                     // Mirrors AddUserToGroup: removal is attempted only for a current member, and
                     // anything else produces just a warning.
                     if (foundGroup.Members.Contains(_principalContext, IdentityType.SamAccountName, foundUser.SamAccountName))
                        {
                        try
                           {
                           foundGroup.Members.Remove(foundUser);
                           foundGroup.Save();
                           }
                        catch (Exception exception0)
                           {
                           LantavoTracer.TraceException(exception0);
                           }
                        UpdateConnectionAndLists(false);
                        }
                     else
                        {
                        LantavoTracer.TraceWarning("{0} is not a member of group {1}", userName, groupName);
                        }
                     }
                  else
                     {
                     LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
                     }
                  }
               else
                  {
                  LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                  }
               }
            }
         }

      /// <summary>
      /// Validates the credentials against the domain.
      /// </summary>
      /// <param name="userName">User name.</param>
      /// <param name="password">Password.</param>
      /// <returns><c>true</c> if operation was successful, otherwise <c>false</c>.</returns>
      /// <exception cref="AuthenticationException" >If user or password is incorrect.</exception>
      /// <exception cref="ArgumentException"/>
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public UserPrincipal GetAuthenticatedUser(string userName, string password)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         UserPrincipal result = null;
         if (string.IsNullOrEmpty(userName))
            {
            throw new ArgumentException($"String is null or empty.", nameof(userName));
            }

         string userToValidate = null;

         if (Regex.IsMatch(userName, @"([a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z0-9_-]+)"))
            {
            //e-mail string with sinple regex check 
            userToValidate = userName;
            }
         else if (Regex.IsMatch(userName, @"([a-zA-Z0-9._-])"))
            {
            //user name
            // if target machine is server or pc in a domain, enhance user name
            // if target machine is found in a non domain network, take user name as it is
            // see ConnectedServer in http://msdn.microsoft.com/library/system.directoryservices.accountmanagement.principalcontext(v=vs.80).aspx

            // check if _principalContext.ConnectedServer is an ip. convert it to uri first
            if (_principalContext == null
               || System.Net.IPAddress.TryParse(_principalContext.ConnectedServer, out _)
               || Regex.IsMatch(_principalContext.ConnectedServer, @"(?=^.{4,253}$)(^((?!-)[a-zA-Z0-9-]{1,63}(?<!-)\.)+[a-zA-Z]{2,63}$)")
               )
               {
               // no e-mail extention

               userToValidate = userName;
               }
            else
               {
               // add the email extention that corresponds to you windows server pc. i.e. 'test' -> 'test@computer.local'
               // to should work for most infrastructures, because the users we are searching for are already known by AD (but not the computer name as extenstion)

               userToValidate = $@"{userName}@{_principalContext.Name}";
               }
            }
         else
            {
            // Reached only when the name contains none of those characters, for example a name
            // made only of spaces.
            throw new ArgumentException($"String has an invalid format.", nameof(userName));
            }


         // At this point userToValidate is the plain name in three cases: there is no context,
         // ConnectedServer parses as an IP address, or ConnectedServer matches the dotted
         // host-name pattern (4 to 253 characters, labels of letters, digits and hyphens, ending
         // in an alphabetic label of at least two letters). For a single-label server such as DC1
         // it is the name, "@", and the context's Name. The cache lookup below still uses the
         // original userName.
         lock (SyncLock)
            {
            if (_principalContext != null)
               {
               var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.SamAccountName, NAME_COMPARISON));
               // check Name! - Name can be distinguishedName or UPN (user@domain.com).
               // Additionally, SamAccountName can also by e-mail (some old AD are like that).

               // SamAccountName == NETBIOS-Name (i.e. for groups and old AD and Azure SSO users)
               // ... and for users it can be UPN (user@domain.com) or Email of Id-Card in German AD

               if (foundUser == null)
                  {
                  // The fallback order is Name, UserPrincipalName, DistinguishedName, then the
                  // Guid's default string form. Each comparison is case-insensitive, and the first
                  // non-null hit wins.
                  foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON))
                     ?? _users.FirstOrDefault(x => string.Equals(userName, x.UserPrincipalName, NAME_COMPARISON))
                        ?? _users.FirstOrDefault(x => string.Equals(userName, x.DistinguishedName, NAME_COMPARISON))
                        ?? _users.FirstOrDefault(x => x.Guid.HasValue && string.Equals(userName, x.Guid.Value.ToString(), NAME_COMPARISON));
                  }

               // A password is checked only for a user found in the cache, and the returned object
               // is that cached principal. A wrong password, a missing context and an unknown user
               // all return null rather than throwing.
               if (foundUser != null)
                  {
                  if (_principalContext.ValidateCredentials(userToValidate, password))
                     {
                     result = foundUser;
                     }
                  }
               else
                  {
                  LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
                  }
               }
            }
         return result;
         }

      /// <summary>
      /// Validates the credentials.
      /// </summary>
      /// <returns><c>true</c> if operation was successful, otherwise <c>false</c>.</returns>
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public bool ValidateCredentials(string userName, string password)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         // The name is passed unchanged to the context, without the name extension or cache lookup
         // that GetAuthenticatedUser applies. Without a context the result is false.
         bool result = false;
         lock (SyncLock)
            {
            if (_principalContext != null)
               {
               result = _principalContext.ValidateCredentials(userName, password);
               }
            }
         return result;
         }

      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public bool CheckCredential(string userName, string password)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         bool result = false;
         lock (SyncLock)
            {
            // Entering SyncLock again inside GetAuthenticatedUser is allowed because Monitor is
            // reentrant. An ArgumentException for a null, empty or unusable name propagates from
            // there.
            result = GetAuthenticatedUser(userName, password) != null;
            }
         return result;
         }
      /// <exception ref="DirectoryServicesCOMException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void ChangePassword(string userName, string password)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            // SetPassword sets the new password without needing the old one, and no Save follows
            // it. Errors are traced, and the caches are rebuilt either way.
            var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
            if (foundUser != null)
               {
               try
                  {
                  foundUser.SetPassword(password);
                  }
               catch (Exception exception0)
                  {
                  LantavoTracer.TraceException(exception0);
                  }
               UpdateConnectionAndLists(false);
               }
            else
               {
               LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
               }
            }
         }

      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void DeleteGroup(string groupName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            // Delete removes the group from the directory, and the rebuild that follows drops it
            // from the cache. A failed delete is traced and the rebuild still runs.
            var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
            if (foundGroup != null)
               {
               try
                  {
                  foundGroup.Delete();
                  }
               catch (Exception exception0)
                  {
                  LantavoTracer.TraceException(exception0);
                  }
               UpdateConnectionAndLists(false);
               }
            else
               {
               LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
               }
            }
         }
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void DeleteUser(string userName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            // Same flow as DeleteGroup: a case-insensitive Name lookup, Delete, a trace on
            // failure, and a rebuild whenever the user was found.
            var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
            if (foundUser != null)
               {
               try
                  {
                  foundUser.Delete();
                  }
               catch (Exception exception0)
                  {
                  LantavoTracer.TraceException(exception0);
                  }
               UpdateConnectionAndLists(false);
               }
            else
               {
               LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
               }
            }
         }
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void EditGroup(string groupName, string newGroupName, string description, string displayName, string userPrincipalName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
            if (foundGroup != null)
               {
               try
                  {
                  // Any argument that is null, empty or whitespace leaves its property as it is,
                  // so these edits can set values but never clear them. All changes go out in the
                  // single Save below. A failure in any setter or in Save skips the remaining
                  // steps, but the rebuild still runs.
                  if (!string.IsNullOrWhiteSpace(newGroupName))
                     {
                     foundGroup.Name = newGroupName;
                     }
                  if (!string.IsNullOrWhiteSpace(description))
                     {
                     foundGroup.Description = description;
                     }
                  if (!string.IsNullOrWhiteSpace(displayName))
                     {
                     foundGroup.DisplayName = displayName;
                     }
                  if (!string.IsNullOrWhiteSpace(userPrincipalName))
                     {
                     foundGroup.UserPrincipalName = userPrincipalName;
                     }
                  foundGroup.Save();
                  }
               catch (Exception exception0)
                  {
                  LantavoTracer.TraceException(exception0);
                  }
               UpdateConnectionAndLists(false);
               }
            else
               {
               LantavoTracer.TraceWarning("Group \"{0}\" not found.", groupName);
               }
            }
         }
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void EditUser(string userName, string newUserName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
            if (foundUser != null)
               {
               try
                  {
                  if (!string.IsNullOrWhiteSpace(newUserName))
                     {
                     foundUser.Name = newUserName;
                     }
                  if (!string.IsNullOrWhiteSpace(description))
                     {
                     foundUser.Description = description;
                     }
                  if (!string.IsNullOrWhiteSpace(displayName))
                     {
                     foundUser.DisplayName = displayName;
                     }
                  if (!string.IsNullOrWhiteSpace(userPrincipalName))
                     {
                     foundUser.UserPrincipalName = userPrincipalName;
                     }
                  // enabled follows the same rule through its nullable type: null keeps the
                  // current state, while true or false sets it.
                  if (enabled.HasValue)
                     {
                     foundUser.Enabled = enabled;
                     }
                  if (!string.IsNullOrWhiteSpace(homeDirectory))
                     {
                     foundUser.HomeDirectory = homeDirectory;
                     }
                  if (!string.IsNullOrWhiteSpace(homeDrive))
                     {
                     foundUser.HomeDrive = homeDrive;
                     }
                  if (!string.IsNullOrWhiteSpace(givenName))
                     {
                     foundUser.GivenName = givenName;
                     }
                  if (!string.IsNullOrWhiteSpace(middleName))
                     {
                     foundUser.MiddleName = middleName;
                     }
                  if (!string.IsNullOrWhiteSpace(surname))
                     {
                     foundUser.Surname = surname;
                     }
                  if (!string.IsNullOrWhiteSpace(emailAddress))
                     {
                     foundUser.EmailAddress = emailAddress;
                     }
                  if (!string.IsNullOrWhiteSpace(voiceTelephoneNumber))
                     {
                     foundUser.VoiceTelephoneNumber = voiceTelephoneNumber;
                     }
                  if (!string.IsNullOrWhiteSpace(employeeId))
                     {
                     foundUser.EmployeeId = employeeId;
                     }
                  foundUser.Save();
                  }
               catch (Exception exception0)
                  {
                  LantavoTracer.TraceException(exception0);
                  }
               UpdateConnectionAndLists(false);
               }
            else
               {
               LantavoTracer.TraceWarning("User \"{0}\" not found.", userName);
               }
            }
         }
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void NewGroup(string groupName, string description, string displayName, string userPrincipalName)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            if (_principalContext != null)
               {
               // The duplicate check compares Name only against cached groups, so a group that is
               // not in the cache is not detected here.
               var foundGroup = _groups.FirstOrDefault(x => string.Equals(groupName, x.Name, NAME_COMPARISON));
               if (foundGroup == null)
                  {
                  try
                     {
                     // The new principal is bound to the current context, disposed right after
                     // Save, and reaches Groups only through the rebuild below. Name is always
                     // set; the other values follow the rule that a blank value is skipped.
                     using (GroupPrincipal newGroup = new GroupPrincipal(_principalContext))
                        {
                        newGroup.Name = groupName;
                        if (!string.IsNullOrWhiteSpace(description))
                           {
                           newGroup.Description = description;
                           }
                        if (!string.IsNullOrWhiteSpace(displayName))
                           {
                           newGroup.DisplayName = displayName;
                           }
                        if (!string.IsNullOrWhiteSpace(userPrincipalName))
                           {
                           newGroup.UserPrincipalName = userPrincipalName;
                           }
                        newGroup.Save();
                        }
                     }
                  catch (Exception exception0)
                     {
                     LantavoTracer.TraceException(exception0);
                     }
                  UpdateConnectionAndLists(false);
                  }
               else
                  {
                  LantavoTracer.TraceWarning("Group \"{0}\" already defined.", groupName);
                  }
               }
            }
         }
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public void NewUser(string userName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         lock (SyncLock)
            {
            if (_principalContext != null)
               {
               var foundUser = _users.FirstOrDefault(x => string.Equals(userName, x.Name, NAME_COMPARISON));
               if (foundUser == null)
                  {
                  try
                     {
                     // A new user reaches Users only if the rebuild finds it as a member of some
                     // cached group, because the cache holds group members only.
                     using (UserPrincipal newUser = new UserPrincipal(_principalContext))
                        {
                        newUser.Name = userName;
                        if (!string.IsNullOrWhiteSpace(description))
                           {
                           newUser.Description = description;
                           }
                        if (!string.IsNullOrWhiteSpace(displayName))
                           {
                           newUser.DisplayName = displayName;
                           }
                        if (!string.IsNullOrWhiteSpace(userPrincipalName))
                           {
                           newUser.UserPrincipalName = userPrincipalName;
                           }
                        if (enabled.HasValue)
                           {
                           newUser.Enabled = enabled;
                           }
                        if (!string.IsNullOrWhiteSpace(homeDirectory))
                           {
                           newUser.HomeDirectory = homeDirectory;
                           }
                        if (!string.IsNullOrWhiteSpace(homeDrive))
                           {
                           newUser.HomeDrive = homeDrive;
                           }
                        if (!string.IsNullOrWhiteSpace(givenName))
                           {
                           newUser.GivenName = givenName;
                           }
                        if (!string.IsNullOrWhiteSpace(middleName))
                           {
                           newUser.MiddleName = middleName;
                           }
                        if (!string.IsNullOrWhiteSpace(surname))
                           {
                           newUser.Surname = surname;
                           }
                        if (!string.IsNullOrWhiteSpace(emailAddress))
                           {
                           newUser.EmailAddress = emailAddress;
                           }
                        if (!string.IsNullOrWhiteSpace(voiceTelephoneNumber))
                           {
                           newUser.VoiceTelephoneNumber = voiceTelephoneNumber;
                           }
                        if (!string.IsNullOrWhiteSpace(employeeId))
                           {
                           newUser.EmployeeId = employeeId;
                           }
                        newUser.Save();
                        }
                     }
                  catch (Exception exception0)
                     {
                     LantavoTracer.TraceException(exception0);
                     }
                  UpdateConnectionAndLists(false);
                  }
               else
                  {
                  LantavoTracer.TraceWarning("User \"{0}\" already defined.", userName);
                  }
               }
            }
         }
      /// <exception cref="ArgumentNullException" />
      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      [InvariantGuard]
      public string GetRoleNameFromGroupPrincipalName(GroupPrincipal groupPrincipal)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }
         if (groupPrincipal == null)
            {
            throw new ArgumentNullException(nameof(groupPrincipal));
            }

         string result;
         lock (SyncLock)
            {
            var groupToRoleDictionary = _domainSetting.GroupToRoleDictionary;
            // The mapping keys are tried in a fixed order, and the first hit wins: SamAccountName,
            // Name, UserPrincipalName, DistinguishedName, then the Guid string. For example, if
            // the dictionary has no entry for the SamAccountName but does have one for the Name,
            // the role mapped to the Name is returned. Blank identifiers are skipped. A null or
            // empty dictionary, or no match at all, gives null, and whether keys match
            // case-insensitively depends on the dictionary's own comparer.
            if (groupToRoleDictionary != null && groupToRoleDictionary.Any())
               {
               // The bodies stay empty because TryGetValue has already written the role into
               // result; the else chain only decides which lookup wins.
               if (!string.IsNullOrWhiteSpace(groupPrincipal.SamAccountName) && groupToRoleDictionary.TryGetValue(groupPrincipal.SamAccountName, out result)) // Could also be Principal.Name or mail-address
                  {
                  }
               else if (!string.IsNullOrWhiteSpace(groupPrincipal.Name) && groupToRoleDictionary.TryGetValue(groupPrincipal.Name, out result)) // Can be Principal.SamAccountName or SID or mail-address 
                  {
                  }
               else if (!string.IsNullOrWhiteSpace(groupPrincipal.UserPrincipalName) && groupToRoleDictionary.TryGetValue(groupPrincipal.UserPrincipalName, out result))
                  {
                  }
               else if (!string.IsNullOrWhiteSpace(groupPrincipal.DistinguishedName) && groupToRoleDictionary.TryGetValue(groupPrincipal.DistinguishedName, out result))
                  {
                  }
               else if (groupPrincipal.Guid.HasValue && groupToRoleDictionary.TryGetValue(groupPrincipal.Guid.Value.ToString(), out result))
                  {
                  }
               else
                  {
                  result = null;
                  }
               }
            else
               {
               result = null;
               }
            }
         return result;
         }

      /// <exception cref="ObjectDisposedException" />
      /// <exception cref="InvalidOperationException" />
      /// <exception cref="PrincipalOperationException" />
      /// <exception cref="PrincipalServerDownException" />
      public UserPrincipal FindUserByStringAttribute(string propertyName, string propertyValue)
         {
         if (_disposed)
            {
            throw new ObjectDisposedException(nameof(LantavoUserDomainProvider));
            }
         if (!_initialized)
            {
            throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(LantavoCommonResource.SingletonNotInitialized, nameof(LantavoUserDomainProvider)));
            }

         UserPrincipal result = null;
         string foundAccountName = null;

         // A propertyName made only of spaces is rejected, while a propertyValue made only of
         // spaces is still searched. If any condition fails, the method returns null without
         // searching.
         if (!string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(propertyValue) &&
             _domainSetting != null && _principalContext != null &&
             !string.IsNullOrWhiteSpace(propertyName))
            {
            DirectoryEntry directoryEntry = null;
            try
               {
               // Outside a domain the search binds to the connected server with the configured
               // credentials; inside a domain the default DirectoryEntry binds with the current
               // process identity. Without an open _principalContext nothing is searched, since
               // ConnectedServer is read from it and the found account is resolved through it.
               if (!_isInDomain)
                  {
                  directoryEntry = new DirectoryEntry(
                     _domainSetting.Container != null
                        ? $"LDAP://{_principalContext.ConnectedServer}/{_domainSetting.Container}"
                        : $"LDAP://{_principalContext.ConnectedServer}",
                     _domainSetting.UserName, _domainSetting.GetPassword());
                  }
               else
                  {
                  directoryEntry = new DirectoryEntry();
                  }

               // The value is escaped, so characters such as * or parentheses match literally
               // instead of changing the filter's structure. Besides the caller's attribute=value
               // test, the filter carries two fixed clauses: a negated userAccountControl test and
               // a sAMAccountType test.
               string strFilter = LantavoNewToolsPortable.InvariantGuardedFormat(@"(&(!(userAccountControl:1.2.840.113556.1.4.803:=2))(sAMAccountType=805306368)({0}={1}))", propertyName, EscapeLdapFilterValue(propertyValue));

               using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry))
                  {
                  // Subtree scope searches the bound container and everything below it. Only
                  // SAMACCOUNTNAME and the searched attribute are loaded for each result.
                  searcher.PageSize = Int32.MaxValue;
                  searcher.Filter = strFilter;
                  searcher.SearchScope = SearchScope.Subtree;
                  searcher.PropertiesToLoad.Add("SAMACCOUNTNAME");
                  searcher.PropertiesToLoad.Add(propertyName);
                  SearchResultCollection srcUsers = searcher.FindAll();

                  if (srcUsers != null && srcUsers.Count > 0)
                     {
                     foreach (SearchResult user in srcUsers)
                        {
                        if (user.Properties.Contains(propertyName))
                           {
                           // Only an entry whose attribute holds exactly one value supplies an
                           // account name. With several values the entry is traced and the loop
                           // moves on to the next result. The first entry with one value and an
                           // account name ends the loop.
                           ResultPropertyValueCollection valuePairValue = user.Properties[propertyName.ToLowerInvariant()];
                           if (valuePairValue.Count > 1)
                              {
                              LantavoTracer.TraceInfo(string.Format("more then one value found ({0}) for {1}. Use first entry", valuePairValue.Count, propertyValue));
                              }
                           else if (valuePairValue.Count == 1)
                              {
                              if (user.Properties.Contains("SAMACCOUNTNAME"))
                                 {
                                 ResultPropertyValueCollection accountValue = user.Properties["SAMACCOUNTNAME"];
                                 if (accountValue.Count > 1)
                                    {
                                    LantavoTracer.TraceInfo(string.Format("more then one accountValue found ({0}) for {1}. Use first entry", accountValue.Count, propertyValue));
                                    }
                                 foundAccountName = accountValue[0] as string;
                                 break;
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            finally
               {
               // Disposing in finally releases the bind even when FindAll throws; the exception
               // still propagates to the caller.
               directoryEntry?.Dispose();
               }
            if (foundAccountName != null)
               {
               // The account name found in the directory is resolved against the cached users by
               // exact, case-sensitive SamAccountName, so an account that is not in the cache, or
               // is there more than once, returns null. That call checks the disposed and
               // initialized guards again and takes SyncLock.
               result = GetUserPrincipalDirectlyFromDirectoryService(foundAccountName);
               }
            }
         return result;
         }

      #region internal Methods

      private static string EscapeLdapFilterValue(string value)
         {
         // Each of the five characters with special meaning in an LDAP search filter becomes a
         // backslash plus two hex digits, so a*(b) becomes a\2a\28b\29; all other characters are
         // copied. value must not be null, which FindUserByStringAttribute guarantees by rejecting
         // empty input first.
         var builder = new System.Text.StringBuilder(value.Length);
         foreach (char character in value)
            {
            switch (character)
               {
               case '\\':
                  builder.Append(@"\5c");
                  break;
               case '*':
                  builder.Append(@"\2a");
                  break;
               case '(':
                  builder.Append(@"\28");
                  break;
               case ')':
                  builder.Append(@"\29");
                  break;
               case '\0':
                  builder.Append(@"\00");
                  break;
               default:
                  builder.Append(character);
                  break;
               }
            }
         return builder.ToString();
         }

      // Unable to create a PrincipalContext instance originating from a resource within a remote domain if the credentials of the current local user are used
      private static bool IsInDomain()
         {
         // Probes the host's own domain by creating a context with no server and no credentials.
         // Any exception gives false; an unreachable server is logged only as info. A context
         // without a ConnectedServer also counts as not joined.
         bool result = false;
         try
            {
            using (PrincipalContext tmpDirContext = new PrincipalContext(ContextType.Domain))
               {
               result = tmpDirContext != null &&
                        tmpDirContext.ContextType == ContextType.Domain &&
                        tmpDirContext.ConnectedServer != null;
               }
            }
         catch (PrincipalServerDownException exception0)
            {
            LantavoTracer.TraceInfo(exception0.Message);
            }
         catch (Exception exception1)
            {
            LantavoTracer.TraceException(exception1.Message);
            }
         LantavoTracer.TraceInfo($"IsInDomain: {result}");
         return result;
         }
      /// <summary>
      /// Tests one SSL mode: builds a temporary context, then forces an LDAP base search for
      /// objectSid on its connected server and discards the value. The result is true only if both
      /// steps finish without an exception. With SSL, port 636 is appended to the configured server
      /// name and Negotiate plus SecureSocketLayer are requested; the plain variant uses the
      /// constructor's default options. Any exception, including rejected credentials, is traced
      /// and yields false.
      /// </summary>
      [InvariantGuard]
      private static bool CheckDomainConnection(LantavoDomainSetting domainSetting, bool useSsl)
         {
         bool result = false;
         if (domainSetting != null)
            {
            try
               {
               if (domainSetting.IsValid())
                  {
                  if (useSsl)
                     {
                     string serverName = domainSetting.ServerName + ":636";
                     using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain,
                        serverName,
                        domainSetting.Container,
                        ContextOptions.Negotiate | ContextOptions.SecureSocketLayer,
                        domainSetting.UserName, domainSetting.GetPassword()))
                        {
                        GetAttribute("OBJECTSID", domainSetting, useSsl, principalContext.ConnectedServer);

                        result = true;
                        }
                     }
                  else
                     {
                     using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain,
                        domainSetting.ServerName,
                        domainSetting.Container,
                        domainSetting.UserName, domainSetting.GetPassword()))
                        {
                        GetAttribute("OBJECTSID", domainSetting, useSsl, principalContext.ConnectedServer);
                        result = true;
                        }
                     }
                  }
               else
                  {
                  LantavoTracer.TraceWarning("Domain-settings are invalid ({0})", domainSetting);
                  }
               }
            catch (Exception exception)
               {
               LantavoTracer.TraceException(exception);
               }
            }
         else
            {
            LantavoTracer.TraceWarning($"Domain-settings-object is null");
            }
         return result;
         }

      #region Connections

      /// <summary>
      /// enforce=true closes the existing context first, so a new one is built from the current
      /// settings. With false, OpenConnection(bool) does nothing while a context exists, so a live
      /// connection is left untouched.
      /// </summary>
      [InvariantGuard]
      private void UpdateConnection(bool enforce)
         {
         if (enforce)
            {
            CloseConnection();
            }
         OpenConnection();
         }

      /// <summary>
      /// Failure path of a connect attempt. It drops the context so the next OpenConnection call
      /// really tries again, and it sets ConnectionError, which the Automatically fallback and
      /// OpenAndCheckConnection both test for.
      /// </summary>
      private void ErrorConnection()
         {
         if (_principalContext != null)
            {
            _principalContext.Dispose();
            _principalContext = null;
            }
         ConnectionState = LantavoConnectionState.ConnectionError;
         }

      private void CloseConnection()
         {
         if (_principalContext != null)
            {
            LantavoTracer.TraceInfo($"Close connection");

            // A context that exists while the state is not Connected is only logged; the close
            // proceeds in any case.
            if (ConnectionState != LantavoConnectionState.Connected)
               {
               LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
               }

            // These assignments raise two ConnectionStateChanged events, Disconnecting and then
            // Disconnected, around the disposal.
            ConnectionState = LantavoConnectionState.Disconnecting;
            BaseSid = null;
            _principalContext.Dispose();
            _principalContext = null;
            }
         // Reached whether or not a context existed, so a provider that never connected also ends
         // up Disconnected.
         ConnectionState = LantavoConnectionState.Disconnected;
         }

      [InvariantGuard]
      private void OpenConnection()
         {
         // With Automatically, the plain attempt runs only when the SSL attempt ended in
         // ConnectionError. This works because ErrorConnection has nulled the context, so the
         // second OpenConnection(bool) call is not skipped. An inactive setting leaves the state
         // Disconnected, so no fallback follows.
         switch (_domainSetting.SslUsage)
            {
            case LantavoSslUsage.NoSsl:
               OpenConnection(false);
               break;
            case LantavoSslUsage.Force:
               OpenConnection(true);
               break;
            case LantavoSslUsage.Automatically:
               OpenConnection(true);
               if (ConnectionState == LantavoConnectionState.ConnectionError)
                  {
                  OpenConnection(false);
                  }
               break;
            default:
               LantavoTracer.TraceWarning(LantavoNewToolsPortable.InvariantGuardedFormat("Unknown value of {0}: {1}", nameof(LantavoDomainSetting.SslUsage), _domainSetting.SslUsage));
               break;
            }
         }

      [InvariantGuard]
      private void OpenConnection(bool useSsl)
         {
         // Does nothing while a context is open. To apply fresh settings the context must be
         // closed first, as UpdateConnection(true) does.
         if (_principalContext == null)
            {
            LantavoTracer.TraceInfo($"Open connection");

            // Disconnected and ConnectionError are the expected starting states; any other state
            // is only traced, and the attempt continues.
            switch (ConnectionState)
               {
               case LantavoConnectionState.Disconnected:
                  break;
               case LantavoConnectionState.ConnectionError:
                  break;
               default:
                  LantavoTracer.TraceWarning("Unexpected connection state ({0})", ConnectionState);
                  break;
               }

            try
               {
               if (!_isInDomain)
                  {
                  // Outside a domain, an inactive setting means no connection is wanted, so the
                  // state returns to Disconnected. An active but invalid setting counts as an
                  // error.
                  if (_domainSetting.IsActive())
                     {
                     ConnectionState = LantavoConnectionState.Connecting;

                     if (_domainSetting.IsValid())
                        {
                        if (useSsl)
                           {
                           string serverName = _domainSetting.ServerName + ":636";
                           LantavoTracer.TraceInfo("Try to connect with '" + serverName + " (SSL)'");
                           _principalContext = new PrincipalContext(ContextType.Domain,
                              serverName,
                              _domainSetting.Container,
                              ContextOptions.Negotiate | ContextOptions.SecureSocketLayer,
                              _domainSetting.UserName, _domainSetting.GetPassword());
                           }
                        else
                           {
                           LantavoTracer.TraceInfo("Try to connect with '" + _domainSetting.ServerName + " (no SSL)'");
                           _principalContext = new PrincipalContext(ContextType.Domain,
                              _domainSetting.ServerName,
                              _domainSetting.Container,
                              _domainSetting.UserName, _domainSetting.GetPassword());
                           }
                        // _useSsl must be set before GetBaseSid, because GetServerPath reads it to
                        // choose the port and GetAttribute reads it to choose the authentication
                        // type. An exception from that lookup lands in the catch blocks below and
                        // fails the whole connection attempt.
                        _useSsl = useSsl;
                        BaseSid = GetBaseSid();

                        ConnectionState = LantavoConnectionState.Connected;
                        }
                     else
                        {
                        ErrorConnection();
                        LantavoTracer.TraceError("Domain-settings are invalid ({0})", _domainSetting);
                        }
                     }
                  else
                     {
                     ConnectionState = LantavoConnectionState.Disconnected;
                     LantavoTracer.TraceInfo("Connection is inactive");
                     }
                  }
               else
                  {
                  // On a domain-joined host the machine's domain is used with the process
                  // identity. The configured credentials and useSsl are not applied, and _useSsl
                  // keeps its previous value. GetServerPath returns null in this case, so
                  // GetBaseSid reads from a default DirectoryEntry.
                  ConnectionState = LantavoConnectionState.Connecting;
                  LantavoTracer.TraceInfo("Try to connect");
                  _principalContext = new PrincipalContext(ContextType.Domain);
                  if(string.IsNullOrEmpty(_domainSetting.ServerName))
                     {
                     // if we join a domain, we automatically set the server and container for the LDAP-query
                     (string serverName, string container) = LantavoCredentialHelper.DecomposeServerName(_principalContext.ConnectedServer);
                     // The derived values are written into the shared setting, so later static
                     // CheckDomainConnection calls with it, as in OpenAndCheckConnection, use this
                     // server and container. A ServerName that is already configured is never
                     // overwritten.
                     _domainSetting.ServerName = serverName;
                     _domainSetting.Container = container;
                     }
                  BaseSid = GetBaseSid();
                  ConnectionState = LantavoConnectionState.Connected;
                  }

               // Outside a domain, a context without a ConnectedServer turns Connected into
               // ConnectionError. The domain-joined path only traces its context type.
               if (ConnectionState == LantavoConnectionState.Connected)
                  {
                  if (_principalContext != null)
                     {
                     if (!_isInDomain)
                        {
                        if (_principalContext.ConnectedServer != null)
                           {
                           LantavoTracer.TraceInfo("Connection successfully established: Type={0}, Server=\"{1}\", Container=\"{2}\", SSL={3}",
                              _principalContext.ContextType, _principalContext.ConnectedServer, _principalContext.Container, _useSsl);
                           }
                        else
                           {
                           ErrorConnection();
                           LantavoTracer.TraceError("Connection could not be established ({0})", _domainSetting);
                           }
                        }
                     else
                        {
                        LantavoTracer.TraceInfo($"Connection successfully established: Type={_principalContext.ContextType}");
                        }
                     }
                  else
                     {
                     ErrorConnection();
                     LantavoTracer.TraceError("Connection could not be established ({0})", _domainSetting);
                     }
                  }
               }
            catch (AuthenticationException exceptionThrown)
               {
               // Each failure type disposes any half-built context and sets ConnectionError. The
               // exceptions are traced and never rethrown, so callers learn of the failure only
               // through ConnectionState.
               ErrorConnection();
               //* The LDAP container can be set incorrectly * Verify that the container specified in the directory context is correct and the user has permissions
               //* The server name might need to be changed from localhost
               LantavoTracer.TraceExceptionMessageAndType(exceptionThrown, $"The user name or password is incorrect.");
               }
            catch (PrincipalOperationException exceptionThrown)
               {
               ErrorConnection();
               LantavoTracer.TraceExceptionMessageAndType(exceptionThrown, $"A referral was returned from the server.");
               }
            catch (PrincipalServerDownException exceptionThrown)
               {
               ErrorConnection();
               LantavoTracer.TraceExceptionMessageAndType(exceptionThrown, $"The server could not be contacted.");
               }
            catch (Exception exceptionThrown)
               {
               ErrorConnection();
               LantavoTracer.TraceException(exceptionThrown);
               }
            }
         }
      #endregion

      #region lists
      /// <summary>
      /// Disposes and empties the user set and the group list, clears the Guid map, and returns
      /// true when either collection held anything. The non-short-circuit | makes ClearGroups run
      /// even when ClearUsers already returned true; with || the groups would stay cached and
      /// undisposed.
      /// </summary>
      [InvariantGuard]
      private static bool ClearUsersAndGroups(HashSet<UserPrincipal> users, List<GroupPrincipal> groups, ConcurrentDictionary<Guid, HashSet<GroupPrincipal>> userToGroupsDict)
         {
         bool ClearUsers(HashSet<UserPrincipal> user)
            {
            bool result;
            if (user.Count != 0)
               {
               foreach (var item in user)
                  {
                  // For users, the underlying DirectoryEntry is disposed explicitly before the
                  // principal itself.
                  if (item.GetUnderlyingObject() is DirectoryEntry directoryEntry)
                     {
                     directoryEntry.Dispose();
                     }

                  item.Dispose();
                  }
               user.Clear();
               result = true;
               }
            else
               {
               result = false;
               }
            return result;
            }

         bool ClearGroups(List<GroupPrincipal> group)
            {
            bool result;
            if (group.Count != 0)
               {
               foreach (var item in group)
                  {
                  item.Dispose();
                  }
               group.Clear();
               result = true;
               }
            else
               {
               result = false;
               }
            return result;
            }

         bool result0 = ClearUsers(users) | ClearGroups(groups);
         userToGroupsDict.Clear();

         return result0;
         }


      /// <summary>
      /// Updates all lists.
      /// </summary>
      private void UpdateListsInternal()
         {
         // With a context, the lists are rebuilt and the event fires every time, even if the
         // content is unchanged. Without one, the event fires only if clearing removed something,
         // so repeated updates while disconnected stay silent.
         bool changed = false;
         if (_principalContext != null)
            {
            UpdateGroupsAndUsers(_principalContext, _groups, _users, _userIdToGroupsDict);
            changed = true;
            }
         else
            {
            changed |= ClearUsersAndGroups(_users, _groups, _userIdToGroupsDict);
            }
         if (changed)
            {
            OnGroupsOrUsersChanged();
            }
         }

      /// <summary>
      /// Shared tail of each mutation and of a setting change: reconnect, forced only when enforce
      /// is true, then rebuild from whatever context results. After a failed connect the rebuild
      /// leaves the lists empty.
      /// </summary>
      private void UpdateConnectionAndLists(bool enforce)
         {
         UpdateConnection(enforce);
         UpdateListsInternal();
         }

      /// <summary>
      /// Updates <paramref name="users"/> with all users in <paramref name="groups"/>.
      /// </summary>
      private static void UpdateGroupsAndUsers(PrincipalContext principalContext, List<GroupPrincipal> groups, HashSet<UserPrincipal> users, ConcurrentDictionary<Guid, HashSet<GroupPrincipal>> userToGroupsDict)
         {
         // Starts from empty collections, so each call disposes all previously cached principals
         // before searching again.
         ClearUsersAndGroups(users, groups, userToGroupsDict);
         //because of #84, we do not use GroupPrincipal.FindByIdentity(_principalContext, IdentityType.Name, "*");
         if (principalContext != null)
            {
            using (GroupPrincipal groupPrincipalFilter = new GroupPrincipal(principalContext))
               {
               // A GroupPrincipal with SamAccountName "*" serves as a query-by-example filter that
               // matches every group with any SamAccountName in the context's scope.
               groupPrincipalFilter.SamAccountName = "*";
               using (PrincipalSearcher principalSearcher = new PrincipalSearcher(groupPrincipalFilter))
                  {
                  using (PrincipalSearchResult<Principal> principalCollection = principalSearcher.FindAll())
                     {
                     foreach (var principal in principalCollection)
                        {
                        if (principal is GroupPrincipal groupPrincipal)
                           {
                           groups.Add(groupPrincipal);
                           // GetMembers(true) expands nested groups, so a user shows up under each
                           // group that contains it directly or indirectly. Example: user U is
                           // directly in G2, and G2 is a member of G1. The search returns both
                           // groups, U is added to users on its first sighting, and the map ends
                           // with U's Guid pointing to {G1, G2}. Users without a Guid are left out
                           // of both collections.
                           foreach (var member in groupPrincipal.GetMembers(true))
                              {
                              if (member is UserPrincipal userPrincipal)
                                 {
                                 // if user is member in sub group it will appear twice, duplicates will be filtered on user.Guid basis
                                 if (userPrincipal.Guid.HasValue)
                                    {
                                    if (userToGroupsDict.TryGetValue(userPrincipal.Guid.Value, out HashSet<GroupPrincipal> groupsOfUser))
                                       {
                                       groupsOfUser.Add(groupPrincipal);
                                       }
                                    else
                                       {
                                       users.Add(userPrincipal);
                                       userToGroupsDict.TryAdd(userPrincipal.Guid.Value, new HashSet<GroupPrincipal>() { groupPrincipal });
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
         }

      /// <summary>
      /// Rebuilds a user list from the recursive members of the given groups. The name argument
      /// only gates the rebuild: a blank name leaves the list empty after clearing, and otherwise
      /// every user member is added, with no removal of duplicates.
      /// </summary>
      [InvariantGuard]
      private static void UpdateUsers(List<UserPrincipal> users, List<GroupPrincipal> groups, string name)
         {
         bool ClearUsers(List<UserPrincipal> user)
            {
            bool result;
            if (user.Count != 0)
               {
               foreach (var item in user)
                  {
                  item.Dispose();
                  }
               user.Clear();
               result = true;
               }
            else
               {
               result = false;
               }
            return result;
            }

         ClearUsers(users);
         if (!string.IsNullOrWhiteSpace(name))
            {
            foreach (var item in groups)
               {
               var principalCollection = item.GetMembers(true);
               foreach (var principal in principalCollection)
                  {
                  if (principal is UserPrincipal userPrincipal)
                     {
                     users.Add(userPrincipal);
                     }
                  }
               }
            }

         }

      /// <summary>
      /// Lists the direct user members of a group: all of them when name is "*", otherwise only
      /// those whose SamAccountName equals name exactly, case included. An access-denied error
      /// returns what was collected up to that point.
      /// </summary>
      private static IReadOnlyCollection<UserPrincipal> GetGroupsUserInternal(GroupPrincipal groupPrincipal, string name)
         {
         var result = new List<UserPrincipal>();
         try
            {
            foreach (var item in groupPrincipal.GetMembers())
               {
               if (item is UserPrincipal userPrincipal)
                  {
                  if (name.Equals("*", StringComparison.Ordinal) || userPrincipal.SamAccountName.Equals(name, StringComparison.Ordinal))
                     {
                     result.Add(userPrincipal);
                     }
                  }
               }
            }
         catch (UnauthorizedAccessException exception0)
            {
            LantavoTracer.TraceExceptionMessageAndType(exception0, "no user could be got for group {0}", groupPrincipal.SamAccountName);
            }

         return result;
         }
      #endregion

      #region attributes
      /// <summary>
      /// Reads objectSid from the entry that the connection's LDAP path points to and converts the
      /// binary SID to its string form. Returns null when the attribute is missing or is not a byte
      /// array.
      /// </summary>
      [InvariantGuard]
      private string GetBaseSid()
         {
         byte[] objectSid = GetAttribute("OBJECTSID") as byte[];
         if(objectSid == null)
            {
            return null;
            }
         
         return LantavoNewToolsPortable.ConvertSidByteArrayToSidString(objectSid);
         }

      /// <summary>
      /// Reads one attribute of the bound object itself: base scope returns at most that entry, and
      /// only the first value is kept. Outside a domain it binds to the connected server with the
      /// configured credentials, adding Secure and Encryption authentication when the connection
      /// uses SSL. Inside a domain GetServerPath returns null, so a default DirectoryEntry with the
      /// process identity is used. A blank name returns null without searching.
      /// </summary>
      [InvariantGuard]
      private object GetAttribute(string name)
         {
         object result = null;
         if (_domainSetting != null && !string.IsNullOrWhiteSpace(name))
            {
            string ldapPath = GetServerPath();
            DirectoryEntry directoryEntry = null;
            try
               {
               if (ldapPath != null)
                  {
                  if (_useSsl)
                     {
                     directoryEntry = new DirectoryEntry(ldapPath,
                        _domainSetting.UserName, _domainSetting.GetPassword(),
                        AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                     }
                  else
                     {
                     directoryEntry = new DirectoryEntry(ldapPath,
                        _domainSetting.UserName, _domainSetting.GetPassword());
                     }
                  }
               else
                  {
                  directoryEntry = new DirectoryEntry();
                  }

               using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry))
                  {
                  searcher.SearchScope = SearchScope.Base; //no idea, but only way it is working
                  searcher.PropertiesToLoad.Add(name);
                  SearchResultCollection results = searcher.FindAll();
                  if (results != null && results.Count > 0)
                     {
                     if (results.Count > 1)
                        {
                        LantavoTracer.TraceInfo(string.Format("more then one result found ({0}) for '{1}'. Use first entry", results.Count, name));
                        }
                     SearchResult result0 = results[0];
                     if (result0.Properties.Contains(name))
                        {
                        ResultPropertyValueCollection valuePair = result0.Properties[name];
                        if (valuePair.Count > 1)
                           {
                           LantavoTracer.TraceInfo(string.Format("more then one value found ({0}) for '{1}'. Use first entry", valuePair.Count, name));
                           }
                        result = valuePair[0];
                        }
                     }
                  }
               }
            finally
               {
               // Disposing in finally releases the bind even when the search throws; the exception
               // still reaches the caller, which during a connect is OpenConnection's catch
               // blocks.
               directoryEntry?.Dispose();
               }
            }
         return result;
         }

      /// <summary>
      /// Static counterpart of the instance GetAttribute, usable without a stored context. The path
      /// comes from the caller's server and SSL flag. The setting's credentials are always used,
      /// because there is no domain-joined branch here.
      /// </summary>
      private static object GetAttribute(string name, LantavoDomainSetting domainSetting, bool useSsl, string connectedServer)
         {
         object result = null;
         if (domainSetting != null && !string.IsNullOrWhiteSpace(name))
            {
            string ldapPath = GetServerPath(domainSetting, useSsl, connectedServer);
            DirectoryEntry directoryEntry = null;
            try
               {
               // https://en.wikipedia.org/wiki/LDAP_communication_encryption
               if (useSsl)
                  {
                  directoryEntry = new DirectoryEntry(ldapPath,
                     domainSetting.UserName, domainSetting.GetPassword(),
                     AuthenticationTypes.Secure | AuthenticationTypes.Encryption);
                  }
               else
                  {
                  directoryEntry = new DirectoryEntry(ldapPath,
                     domainSetting.UserName, domainSetting.GetPassword());
                  }
               using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry))
                  {
                  searcher.SearchScope = SearchScope.Base; //no idea, but only way it is working
                  searcher.PropertiesToLoad.Add(name);
                  SearchResultCollection results = searcher.FindAll();
                  if (results != null && results.Count > 0)
                     {
                     if (results.Count > 1)
                        {
                        LantavoTracer.TraceInfo(string.Format("more then one result found ({0}) for '{1}'. Use first entry", results.Count, name));
                        }
                     SearchResult result0 = results[0];
                     if (result0.Properties.Contains(name))
                        {
                        ResultPropertyValueCollection valuePair = result0.Properties[name];
                        if (valuePair.Count > 1)
                           {
                           LantavoTracer.TraceInfo(string.Format("more then one value found ({0}) for '{1}'. Use first entry", valuePair.Count, name));
                           }
                        result = valuePair[0];
                        }
                     }
                  }
               }
            finally
               {
               directoryEntry?.Dispose();
               }
            }
         return result;
         }

      private string GetServerPath()
         {
         if (!_isInDomain)
            {
            if (_useSsl)
               {
               if (_domainSetting.Container == null)
                  {
                  return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}:636", _principalContext.ConnectedServer);
                  }
               else
                  {
                  return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}:636/{1}",
                     _principalContext.ConnectedServer,
                     _domainSetting.Container);
                  }
               }
            else
               {
               if (_domainSetting.Container == null)
                  {
                  return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}", _principalContext.ConnectedServer);
                  }
               else
                  {
                  return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}/{1}",
                     _principalContext.ConnectedServer,
                     _domainSetting.Container);
                  }
               }
            }
         else
            {
            return null;
            }
         }

      /// <summary>
      /// Same layout as the instance version, but built from explicit arguments and without the
      /// domain-joined case, so it always returns a path. With Container null, the path ends at the
      /// server.
      /// </summary>
      private static string GetServerPath(LantavoDomainSetting domainSetting, bool useSsl, string connectedServer)
         {
         if (useSsl)
            {
            if (domainSetting.Container == null)
               {
               return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}:636", connectedServer);
               }
            else
               {
               return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}:636/{1}",
                  connectedServer,
                  domainSetting.Container);
               }
            }
         else
            {
            if (domainSetting.Container == null)
               {
               return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}", connectedServer);
               }
            else
               {
               return LantavoNewToolsPortable.InvariantFormat("LDAP://{0}/{1}",
                  connectedServer,
                  domainSetting.Container);
               }
            }
         }
      #endregion

      #endregion


      #region IDisposable Implementation
      /// <summary>
      /// Runs at most once. It unsubscribes from the setting first, so a late ObjectChanged cannot
      /// start a rebuild during teardown, then disposes all cached principals and the context.
      /// ClearUsersAndGroups raises no event, so no GroupsOrUsersChanged is fired during teardown.
      /// </summary>
      private void Dispose(bool disposing)
         {
         if (!_disposed)
            {
            if (disposing)
               {
                  if (_domainSetting != null)
                     {
                     _domainSetting.ObjectChanged -= DomainSetting_ObjectChanged;
                     }

                  ClearUsersAndGroups(_users, _groups, _userIdToGroupsDict);
                  _principalContext?.Dispose();
               }
            _disposed = true;
            }
         }

      /// <summary>
      /// Principals obtained earlier from Users or Groups are disposed by this call and must not be
      /// used afterwards.
      /// </summary>
      public void Dispose()
         {
         // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" ein.
         Dispose(true);
         GC.SuppressFinalize(this);
         }
      #endregion

      #endregion
      }
   }
