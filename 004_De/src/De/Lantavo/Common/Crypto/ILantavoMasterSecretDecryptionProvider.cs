namespace De.Lantavo.Common.Crypto
{
    /// <summary>
    /// Decrypts a secret that was encrypted for the master key of the server.
    /// </summary>
    public interface ILantavoMasterSecretDecryptionProvider
    {
        /// <summary>
        /// Decrypts a secret.
        /// </summary>
        /// <param name="encryptedSecret">The encrypted secret.</param>
        /// <param name="encodedPublicKey">The public key the secret was encrypted with.</param>
        /// <param name="salt">The salt of the encryption.</param>
        /// <param name="nonce">The nonce of the encryption; may be null.</param>
        /// <returns>The secret in plain text.</returns>
        string Decrypt(string encryptedSecret, string encodedPublicKey, byte[] salt, byte[] nonce);
    }
}
