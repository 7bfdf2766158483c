namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Encrypts a secret for the master key of the server that the provider was made for.
    /// </summary>
    public interface ILantavoMasterSecretEncryptionProvider
    {
        /// <summary>
        /// Encrypts a secret.
        /// </summary>
        /// <param name="secret">The secret in plain text.</param>
        /// <returns>The public key the server decrypts with, the encrypted secret, the salt and the nonce.</returns>
        (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret);
    }
}
