// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    using System.Security.Principal;

    /// <summary>
    /// A user or group of a directory: its names are kept in memory; saving or deleting it would reach the
    /// directory, which does not answer here.
    /// </summary>
    public abstract class Principal : IDisposable
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        protected Principal()
        {
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the account name (sAMAccountName).
        /// </summary>
        public string SamAccountName { get; set; }

        /// <summary>
        /// Gets or sets the user principal name (user@domain).
        /// </summary>
        public string UserPrincipalName { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the security identifier the directory gave the principal; none here.
        /// </summary>
        public SecurityIdentifier Sid => null;

        /// <summary>
        /// Gets the GUID the directory gave the principal; none here.
        /// </summary>
        public Guid? Guid => null;

        /// <summary>
        /// Gets the distinguished name in the directory; none here.
        /// </summary>
        public string DistinguishedName => null;

        /// <summary>
        /// Writes the principal to the directory.
        /// </summary>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public void Save()
        {
            throw NoDomain.ServerDown();
        }

        /// <summary>
        /// Deletes the principal from the directory.
        /// </summary>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public void Delete()
        {
            throw NoDomain.ServerDown();
        }

        /// <summary>
        /// Gets the directory entry of the principal; none here.
        /// </summary>
        public object GetUnderlyingObject()
        {
            return null;
        }

        /// <summary>
        /// Releases the principal; it holds nothing.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
