// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory refused an operation (the callers catch it; no directory answers here to throw it).
    /// </summary>
    public class PrincipalOperationException : PrincipalException
    {
        /// <summary>
        /// Initializes a new instance with a message.
        /// </summary>
        /// <param name="message">The message.</param>
        public PrincipalOperationException(string message)
            : base(message)
        {
        }
    }
}
