// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory server could not be contacted; here always, since this machine is in no domain.
    /// </summary>
    public class PrincipalServerDownException : PrincipalException
    {
        /// <summary>
        /// Initializes a new instance with a message.
        /// </summary>
        /// <param name="message">The message.</param>
        public PrincipalServerDownException(string message)
            : base(message)
        {
        }
    }
}
