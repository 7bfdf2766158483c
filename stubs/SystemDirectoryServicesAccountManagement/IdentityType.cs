// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// What an identity value names (the callers use only the account name).
    /// </summary>
    public enum IdentityType
    {
        /// <summary>The account name (sAMAccountName).</summary>
        SamAccountName = 0,
    }
}
