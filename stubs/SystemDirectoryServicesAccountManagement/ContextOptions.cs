// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// How a principal context binds to its server.
    /// </summary>
    [Flags]
    public enum ContextOptions
    {
        /// <summary>Kerberos or NTLM.</summary>
        Negotiate = 1,

        /// <summary>Over SSL.</summary>
        SecureSocketLayer = 4,
    }
}
