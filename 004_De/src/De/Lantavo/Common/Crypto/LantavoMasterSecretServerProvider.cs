namespace De.Lantavo.Common.Crypto
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The master key of the server: an RSA key pair kept in the server's data folder (made at the first start).
    /// Clients and the server's own setting files encrypt secrets for its public key
    /// (<see cref="LantavoMasterSecretClientProvider"/>); the server decrypts them with the private key.
    /// A secret travels as the RSA-OAEP encrypted content key followed by the secret encrypted with AES-CBC,
    /// whose key is the HMAC-SHA-256 of the salt under the content key and whose IV is the nonce.
    /// </summary>
    public sealed class LantavoMasterSecretServerProvider : ILantavoMasterSecretDecryptionProvider, IDisposable
    {
        /// <summary>
        /// The name of the file in the server's data folder that keeps the master key.
        /// </summary>
        public const string MasterKeyFileName = "master_key.xml";

        private const int KeySize = 2048;

        private readonly RSACryptoServiceProvider _rsa;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMasterSecretServerProvider"/> class: reads the
        /// master key from the data folder, or makes one and keeps it there.
        /// </summary>
        /// <param name="serverDataDirectory">The server's data folder.</param>
        /// <param name="saltGenerator">What makes salts.</param>
        /// <param name="sessionSalt">The changing session salt of the server; the master key does not change with it.</param>
        public LantavoMasterSecretServerProvider(string serverDataDirectory, ILantavoSaltGenerator saltGenerator, LantavoPeriodicChangingSessionSalt sessionSalt)
        {
            if (serverDataDirectory == null)
            {
                throw new ArgumentNullException(nameof(serverDataDirectory));
            }

            if (saltGenerator == null)
            {
                throw new ArgumentNullException(nameof(saltGenerator));
            }

            _rsa = new RSACryptoServiceProvider(KeySize) { PersistKeyInCsp = false };
            var keyFile = Path.Combine(serverDataDirectory, MasterKeyFileName);
            if (File.Exists(keyFile))
            {
                _rsa.FromXmlString(File.ReadAllText(keyFile));
            }
            else
            {
                File.WriteAllText(keyFile, _rsa.ToXmlString(true));
            }

            PublicServerMasterKey = Convert.ToBase64String(Encoding.UTF8.GetBytes(_rsa.ToXmlString(false)));
        }

        /// <summary>
        /// Gets the public master key, as clients encrypt for it.
        /// </summary>
        public string PublicServerMasterKey { get; }

        /// <inheritdoc />
        /// <exception cref="CryptographicException">The secret was encrypted for another key or cannot be decrypted.</exception>
        public string Decrypt(string encryptedSecret, string encodedPublicKey, byte[] salt, byte[] nonce)
        {
            if (encryptedSecret == null)
            {
                throw new ArgumentNullException(nameof(encryptedSecret));
            }

            if (encodedPublicKey != PublicServerMasterKey)
            {
                throw new CryptographicException("The secret was encrypted for another master key.");
            }

            var data = Convert.FromBase64String(encryptedSecret);
            var wrappedLength = KeySize / 8;
            if (data.Length <= wrappedLength)
            {
                throw new CryptographicException("The encrypted secret is too short.");
            }

            var contentKey = _rsa.Decrypt(data.Take(wrappedLength).ToArray(), true);
            return Encoding.UTF8.GetString(Transform(contentKey, salt, nonce, data.Skip(wrappedLength).ToArray(), false));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _rsa.Dispose();
        }

        /// <summary>
        /// Encrypts (or decrypts) data with AES-CBC under the key the salt and the content key give.
        /// </summary>
        internal static byte[] Transform(byte[] contentKey, byte[] salt, byte[] nonce, byte[] data, bool encrypt)
        {
            using (var hmac = new HMACSHA256(contentKey))
            using (var aes = Aes.Create())
            {
                aes.Key = hmac.ComputeHash(salt ?? Array.Empty<byte>());
                aes.IV = nonce ?? new byte[16];
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }
}
