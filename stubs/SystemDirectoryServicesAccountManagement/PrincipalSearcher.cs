// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A search of the directory for the principals like a query filter.
    /// </summary>
    public class PrincipalSearcher : IDisposable
    {
        /// <summary>
        /// Initializes a new search for principals like the filter.
        /// </summary>
        /// <param name="queryFilter">The principal whose set properties the results match.</param>
        public PrincipalSearcher(Principal queryFilter)
        {
        }

        /// <summary>
        /// Runs the search in the directory.
        /// </summary>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalSearchResult<Principal> FindAll()
        {
            throw NoDomain.ServerDown();
        }

        /// <summary>
        /// Releases the search; it holds nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
