namespace De.Lantavo.Common.Model
{
    using System.Collections.Generic;
    using De.Lantavo.Common.Crypto;

    /// <summary>
    /// Gives what the user accounting offers to the other parts: the users and the master secret of
    /// the server. The members whose types come with the user accounting are added with it.
    /// </summary>
    public interface ILantavoUserAccountingProvider
    {
        /// <summary>
        /// Gets what decrypts secrets that were encrypted for the master key of the server.
        /// </summary>
        LantavoMasterSecretServerProvider MasterSecretServerProvider { get; }

        /// <summary>
        /// Gets the accounting tags (the accounting fields a job is accounted with).
        /// </summary>
        IEnumerable<LantavoAccountingTag> Tags { get; }

        /// <summary>
        /// Finds a user by its security id.
        /// </summary>
        /// <param name="sid">The security id.</param>
        /// <returns>The user; null when there is none.</returns>
        LantavoUser GetUserBySid(string sid);
    }
}
