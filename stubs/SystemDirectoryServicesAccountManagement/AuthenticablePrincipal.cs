// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A principal that can log on.
    /// </summary>
    public class AuthenticablePrincipal : Principal
    {
        /// <summary>
        /// Initializes a new instance in a context.
        /// </summary>
        /// <param name="context">The context; it cannot be null.</param>
        protected AuthenticablePrincipal(PrincipalContext context)
        {
            if (context == null)
            {
                throw new ArgumentException("Context cannot be null.", nameof(context));
            }
        }

        /// <summary>
        /// Gets or sets whether the account is enabled.
        /// </summary>
        public bool? Enabled { get; set; }

        /// <summary>
        /// Gets when the account expires (null: never).
        /// </summary>
        public DateTime? AccountExpirationDate => null;

        /// <summary>
        /// Gets or sets the home directory.
        /// </summary>
        public string HomeDirectory { get; set; }

        /// <summary>
        /// Gets or sets the home drive.
        /// </summary>
        public string HomeDrive { get; set; }

        /// <summary>
        /// Sets the account's password in the directory.
        /// </summary>
        /// <param name="newPassword">The new password.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public void SetPassword(string newPassword)
        {
            throw NoDomain.ServerDown();
        }
    }
}
