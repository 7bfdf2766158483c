namespace De.Lantavo.Common.Crypto
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Encrypts secrets for the public master key of a server, so that only that server
    /// (<see cref="LantavoMasterSecretServerProvider"/>) can decrypt them.
    /// </summary>
    public sealed class LantavoMasterSecretClientProvider : ILantavoMasterSecretEncryptionProvider, IDisposable
    {
        private readonly ILantavoSaltGenerator _saltGenerator;
        private readonly string _publicServerMasterKey;
        private readonly RSACryptoServiceProvider _rsa;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMasterSecretClientProvider"/> class.
        /// </summary>
        /// <param name="saltGenerator">What makes the salts of the encryptions.</param>
        /// <param name="sessionSalt">The changing session salt of the server; the encryption does not depend on it.</param>
        /// <param name="publicServerMasterKey">The public master key of the server.</param>
        public LantavoMasterSecretClientProvider(ILantavoSaltGenerator saltGenerator, LantavoPeriodicChangingSessionSalt sessionSalt, string publicServerMasterKey)
        {
            _saltGenerator = saltGenerator ?? throw new ArgumentNullException(nameof(saltGenerator));
            _publicServerMasterKey = publicServerMasterKey ?? throw new ArgumentNullException(nameof(publicServerMasterKey));
            _rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            _rsa.FromXmlString(Encoding.UTF8.GetString(Convert.FromBase64String(publicServerMasterKey)));
        }

        /// <inheritdoc />
        public (string encodedPublicKey, string encryptedSecret, byte[] salt, byte[] nonce) Encrypt(string secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            var contentKey = new byte[32];
            var nonce = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(contentKey);
                random.GetBytes(nonce);
            }

            var salt = _saltGenerator.GetSalt();
            var encrypted = LantavoMasterSecretServerProvider.Transform(contentKey, salt, nonce, Encoding.UTF8.GetBytes(secret), true);
            var wrapped = _rsa.Encrypt(contentKey, true);
            return (_publicServerMasterKey, Convert.ToBase64String(wrapped.Concat(encrypted).ToArray()), salt, nonce);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _rsa.Dispose();
        }
    }
}
