// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The members of a group, kept in memory until the group is saved.
    /// </summary>
    public class PrincipalCollection : IEnumerable<Principal>
    {
        private readonly List<Principal> _principals = new List<Principal>();

        /// <summary>
        /// Initializes a new, empty instance.
        /// </summary>
        internal PrincipalCollection()
        {
        }

        /// <summary>
        /// Enumerates the members.
        /// </summary>
        public IEnumerator<Principal> GetEnumerator()
        {
            return _principals.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds a user.
        /// </summary>
        /// <param name="user">The user.</param>
        public void Add(UserPrincipal user)
        {
            _principals.Add(user);
        }

        /// <summary>
        /// Removes a user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>Whether the user was a member.</returns>
        public bool Remove(UserPrincipal user)
        {
            return _principals.Remove(user);
        }

        /// <summary>
        /// Gives whether the principal of that identity in the context's directory is a member.
        /// </summary>
        /// <param name="context">The context to look the identity up in.</param>
        /// <param name="identityType">What the identity value names.</param>
        /// <param name="identityValue">The identity value.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public bool Contains(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            throw NoDomain.ServerDown();
        }
    }
}
