// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A group of a directory.
    /// </summary>
    public class GroupPrincipal : Principal
    {
        /// <summary>
        /// Initializes a new group in a context.
        /// </summary>
        /// <param name="context">The context; it cannot be null.</param>
        public GroupPrincipal(PrincipalContext context)
        {
            if (context == null)
            {
                throw new ArgumentException("Context cannot be null.", nameof(context));
            }
        }

        /// <summary>
        /// Gets the members added or removed since the group was made, to be written by <see cref="Principal.Save()"/>.
        /// </summary>
        public PrincipalCollection Members { get; } = new PrincipalCollection();

        /// <summary>
        /// Gets the direct members from the directory.
        /// </summary>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalSearchResult<Principal> GetMembers()
        {
            return GetMembers(false);
        }

        /// <summary>
        /// Gets the members from the directory.
        /// </summary>
        /// <param name="recursive">Whether the members of member groups are included.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalSearchResult<Principal> GetMembers(bool recursive)
        {
            throw NoDomain.ServerDown();
        }
    }
}
