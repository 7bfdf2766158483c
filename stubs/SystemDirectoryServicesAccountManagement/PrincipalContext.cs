// Stands in for System.DirectoryServices.AccountManagement (Active Directory), which Mono does not have.
// This machine is in no domain: a context binds to its server when it is made, as the framework's does,
// and no domain controller answers, so making one throws PrincipalServerDownException.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The store principals are read from and written to; here none can be bound.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        /// <summary>
        /// Binds to the domain of this machine with the process's credentials.
        /// </summary>
        /// <param name="contextType">The kind of store.</param>
        /// <exception cref="PrincipalServerDownException">Always: this machine is in no domain.</exception>
        public PrincipalContext(ContextType contextType)
            : this(contextType, null, null, ContextOptions.Negotiate, null, null)
        {
        }

        /// <summary>
        /// Binds to a server with the given credentials.
        /// </summary>
        /// <param name="contextType">The kind of store.</param>
        /// <param name="name">The server or domain.</param>
        /// <param name="container">The container the principals are below.</param>
        /// <param name="userName">The user to bind as.</param>
        /// <param name="password">The user's password.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
            : this(contextType, name, container, ContextOptions.Negotiate, userName, password)
        {
        }

        /// <summary>
        /// Binds to a server with the given options and credentials.
        /// </summary>
        /// <param name="contextType">The kind of store.</param>
        /// <param name="name">The server or domain.</param>
        /// <param name="container">The container the principals are below.</param>
        /// <param name="options">How to bind.</param>
        /// <param name="userName">The user to bind as.</param>
        /// <param name="password">The user's password.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            ContextType = contextType;
            Name = name;
            Container = container;
            throw NoDomain.ServerDown();
        }

        /// <summary>
        /// Gets the kind of store.
        /// </summary>
        public ContextType ContextType { get; }

        /// <summary>
        /// Gets the server or domain the context was made for.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the container the principals are below.
        /// </summary>
        public string Container { get; }

        /// <summary>
        /// Gets the server the context is bound to; none here.
        /// </summary>
        public string ConnectedServer => null;

        /// <summary>
        /// Checks a user's password at the server.
        /// </summary>
        /// <param name="userName">The user.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="PrincipalServerDownException">Always: no directory server answers.</exception>
        public bool ValidateCredentials(string userName, string password)
        {
            throw NoDomain.ServerDown();
        }

        /// <summary>
        /// Releases the context; it holds nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
