using De.Lantavo.Common;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Authenticate against specific entity (user, user group or company)
    /// </summary>
    public interface ILantavoAuthenticationService<T> where T : IRecognizeCredentials
    {
        /// <summary>
        /// Retrieve entity based on authentication provided by <paramref name="credentials"/> parameter.
        /// </summary>
        /// <param name="credentials">Credentials describing the user who is about to log in.</param>
        T Authenticate(ILantavoCredential credentials);
        /// <summary>
        /// Creates and stores credentials for the entity so that later Authenticate calls can
        /// recognize it.
        /// </summary>
        void CreateCredentials(T entity);
        /// <summary>
        /// Returns whether the entity's stored credentials are present and usable.
        /// </summary>
        bool CheckCredentials(T entity);
    }
}
