// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
namespace System.DirectoryServices.AccountManagement
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The principals a directory search found; no search reaches a directory here, so it holds none.
    /// </summary>
    /// <typeparam name="T">The type of the results.</typeparam>
    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        /// <summary>
        /// Initializes a new, empty instance.
        /// </summary>
        internal PrincipalSearchResult()
        {
        }

        /// <summary>
        /// Enumerates the results.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return Enumerable.Empty<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Releases the results; they hold nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
