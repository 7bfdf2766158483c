namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Encrypts a secret for the holder of a public master key.
    /// </summary>
    public interface ILantavoSimpleMasterSecretEncryptionProvider
    {
        /// <summary>
        /// Encrypts a secret for the given public master key.
        /// </summary>
        /// <param name="secret">The secret in plain text.</param>
        /// <param name="publicServerMasterKey">The public master key of the receiver.</param>
        /// <returns>The public key the receiver decrypts with, the encrypted secret, the salt and the nonce.</returns>
        (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret, string publicServerMasterKey);
    }
}
