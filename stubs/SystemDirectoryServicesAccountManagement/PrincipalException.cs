// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The base of the library's exceptions.
    /// </summary>
    public abstract class PrincipalException : SystemException
    {
        /// <summary>
        /// Initializes a new instance with a message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected PrincipalException(string message)
            : base(message)
        {
        }
    }
}
