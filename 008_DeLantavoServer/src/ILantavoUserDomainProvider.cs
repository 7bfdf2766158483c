using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Reaches the user domain (Active Directory / LDAP): keeps its users and groups, checks credentials, edits
    /// users and groups, and maps groups to roles.
    /// </summary>
    public interface ILantavoUserDomainProvider
    {
        /// <summary>
        /// Gets the object every operation on the directory locks; lock it while enumerating <see cref="Users"/> or
        /// <see cref="Groups"/>.
        /// </summary>
        object SyncLock { get; }

        /// <summary>
        /// Gets the users of the domain groups.
        /// </summary>
        IReadOnlyCollection<UserPrincipal> Users { get; }

        /// <summary>
        /// Gets the groups of the domain.
        /// </summary>
        IReadOnlyCollection<GroupPrincipal> Groups { get; }

        /// <summary>
        /// Gets a value indicating whether a connection to the domain is open.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        LantavoConnectionState ConnectionState { get; }

        /// <summary>
        /// Gets the SID of the domain (or container) the users belong to.
        /// </summary>
        string BaseSid { get; }

        /// <summary>
        /// Occurs when <see cref="Users"/> or <see cref="Groups"/> changed.
        /// </summary>
        event EventHandler<EventArgs> GroupsOrUsersChanged;

        /// <summary>
        /// Occurs when <see cref="ConnectionState"/> changed.
        /// </summary>
        event EventHandler<EventArgs> ConnectionStateChanged;

        /// <summary>
        /// Opens the connection and follows changes of the domain setting.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Opens the connection again after an error and checks that the domain answers.
        /// </summary>
        /// <returns><c>true</c> if the domain answers, otherwise <c>false</c>.</returns>
        bool OpenAndCheckConnection();

        /// <summary>
        /// Gets a known user by account name.
        /// </summary>
        /// <param name="name">The account name.</param>
        /// <returns>The user; null when none or more than one has the name.</returns>
        UserPrincipal GetUserPrincipalDirectlyFromDirectoryService(string name);

        /// <summary>
        /// Reads <see cref="Users"/> and <see cref="Groups"/> again.
        /// </summary>
        void UpdateLists();

        /// <summary>
        /// Gets the groups a known user is a member of.
        /// </summary>
        /// <param name="userPrincipal">The user.</param>
        IReadOnlyCollection<GroupPrincipal> GetUserGroups(UserPrincipal userPrincipal);

        /// <summary>
        /// Gets the authorization groups of a user, asked of the directory.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        IReadOnlyCollection<GroupPrincipal> GetUserGroups(string userName);

        /// <summary>
        /// Gets the users of a group.
        /// </summary>
        /// <param name="groupPrincipal">The group.</param>
        IReadOnlyCollection<UserPrincipal> GetGroupUsers(GroupPrincipal groupPrincipal);

        /// <summary>
        /// Gets the users of a group.
        /// </summary>
        /// <param name="groupName">The name of the group.</param>
        IReadOnlyCollection<UserPrincipal> GetGroupUsers(string groupName);

        /// <summary>
        /// Adds a user to a group.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="groupName">The name of the group.</param>
        void AddUserToGroup(string userName, string groupName);

        /// <summary>
        /// Removes a user from a group.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="groupName">The name of the group.</param>
        void RemoveUserFromGroup(string userName, string groupName);

        /// <summary>
        /// Gets a known user whose credentials the domain accepts.
        /// </summary>
        /// <param name="userName">The user name, account name or e-mail address.</param>
        /// <param name="password">The password.</param>
        /// <returns>The user; null when unknown or rejected.</returns>
        UserPrincipal GetAuthenticatedUser(string userName, string password);

        /// <summary>
        /// Checks credentials against the domain.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        bool ValidateCredentials(string userName, string password);

        /// <summary>
        /// Checks the credentials of a known user against the domain.
        /// </summary>
        /// <param name="userName">The user name.</param>
        /// <param name="password">The password.</param>
        bool CheckCredential(string userName, string password);

        /// <summary>
        /// Sets the password of a user.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <param name="password">The new password.</param>
        void ChangePassword(string userName, string password);

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="groupName">The name of the group.</param>
        void DeleteGroup(string groupName);

        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        void DeleteUser(string userName);

        /// <summary>
        /// Changes a group; blank values are left as they are.
        /// </summary>
        void EditGroup(string groupName, string newGroupName, string description, string displayName, string userPrincipalName);

        /// <summary>
        /// Changes a user; blank values (and a null <paramref name="enabled"/>) are left as they are.
        /// </summary>
        void EditUser(string userName, string newUserName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId);

        /// <summary>
        /// Creates a group.
        /// </summary>
        void NewGroup(string groupName, string description, string displayName, string userPrincipalName);

        /// <summary>
        /// Creates a user.
        /// </summary>
        void NewUser(string userName, string description, string displayName, string userPrincipalName, bool? enabled, string homeDirectory, string homeDrive, string givenName, string middleName, string surname, string emailAddress, string voiceTelephoneNumber, string employeeId);

        /// <summary>
        /// Gets the role a group stands for in the domain setting.
        /// </summary>
        /// <param name="groupPrincipal">The group.</param>
        /// <returns>The name of the role; null when the group maps to none.</returns>
        string GetRoleNameFromGroupPrincipalName(GroupPrincipal groupPrincipal);

        /// <summary>
        /// Finds an enabled user by the value of a directory attribute.
        /// </summary>
        /// <param name="propertyName">The attribute name (for example "objectsid").</param>
        /// <param name="propertyValue">The value.</param>
        /// <returns>The known user; null when none is found.</returns>
        UserPrincipal FindUserByStringAttribute(string propertyName, string propertyValue);
    }
}
