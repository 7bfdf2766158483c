// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
// This machine is in no domain: no domain controller answers, so every call that would reach the
// directory throws PrincipalServerDownException, as the framework's library does when none answers.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory of this machine: there is none to reach.
    /// </summary>
    internal static class NoDomain
    {
        /// <summary>
        /// The exception of a call that would reach the directory server.
        /// </summary>
        internal static PrincipalServerDownException ServerDown()
        {
            return new PrincipalServerDownException("The server could not be contacted.");
        }
    }
}
