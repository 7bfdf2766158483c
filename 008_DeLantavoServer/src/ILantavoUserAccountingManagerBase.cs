using De.Lantavo.Common;
using De.Lantavo.Common.Crypto;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// The user accounting of the server as the authentication services use it.
    /// </summary>
    public interface ILantavoUserAccountingManagerBase
    {
        /// <summary>
        /// Finds the active user the credential names and checks the credential against it.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns>The user; null when it is unknown, inactive, deleted or the credential does not match.</returns>
        LantavoUser GetAuthenticatedUser(ILantavoCredential credential);

        /// <summary>
        /// Gets what decrypts the passwords clients send encrypted for the master key of the server.
        /// </summary>
        LantavoMasterSecretServerProvider MasterSecretServerProvider { get; }

        /// <summary>
        /// Finds an accounting item by its id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The item; null when there is none.</returns>
        LantavoAccountingItem GetAccountingItemById(int id);
    }
}
