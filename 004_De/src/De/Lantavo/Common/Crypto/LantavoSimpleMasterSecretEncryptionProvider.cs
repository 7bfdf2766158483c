namespace De.Lantavo.Common.Crypto
{
    using System;

    /// <summary>
    /// Encrypts a secret for the holder of a public master key, as a client does for the server
    /// (<see cref="LantavoMasterSecretClientProvider"/>): the server uses it to hand secrets such as the card
    /// reader keys to a client that sent its own public master key.
    /// </summary>
    public sealed class LantavoSimpleMasterSecretEncryptionProvider : ILantavoSimpleMasterSecretEncryptionProvider
    {
        private readonly ILantavoSaltGenerator _saltGenerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoSimpleMasterSecretEncryptionProvider"/> class.
        /// </summary>
        /// <param name="saltGenerator">What makes the salts of the encryptions.</param>
        public LantavoSimpleMasterSecretEncryptionProvider(ILantavoSaltGenerator saltGenerator)
        {
            _saltGenerator = saltGenerator ?? throw new ArgumentNullException(nameof(saltGenerator));
        }

        /// <inheritdoc />
        public (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret, string publicServerMasterKey)
        {
            using (var provider = new LantavoMasterSecretClientProvider(_saltGenerator, null, publicServerMasterKey))
            {
                return provider.Encrypt(secret);
            }
        }
    }
}
