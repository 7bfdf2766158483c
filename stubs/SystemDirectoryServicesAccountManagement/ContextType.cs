// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The kind of store a principal context binds to (the callers use only the domain).
    /// </summary>
    public enum ContextType
    {
        /// <summary>An Active Directory domain.</summary>
        Domain = 1,
    }
}
