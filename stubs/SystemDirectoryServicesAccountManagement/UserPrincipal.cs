// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A user account of a directory.
    /// </summary>
    public class UserPrincipal : AuthenticablePrincipal
    {
        /// <summary>
        /// Initializes a new user in a context.
        /// </summary>
        /// <param name="context">The context; it cannot be null.</param>
        public UserPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets or sets the given name.
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the surname.
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the telephone number.
        /// </summary>
        public string VoiceTelephoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the employee id.
        /// </summary>
        public string EmployeeId { get; set; }

        /// <summary>
        /// Gets the security groups the user is a member of, nested ones included, from the directory.
        /// </summary>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            throw NoDomain.ServerDown();
        }
    }
}
