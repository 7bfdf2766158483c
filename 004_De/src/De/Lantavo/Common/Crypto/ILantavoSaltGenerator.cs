namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Makes salts for secrets and sessions.
    /// </summary>
    public interface ILantavoSaltGenerator
    {
        /// <summary>
        /// Makes a new random salt.
        /// </summary>
        /// <returns>The salt.</returns>
        byte[] GetSalt();
    }
}
