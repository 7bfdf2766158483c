namespace De.Lantavo.Common.Crypto
{
    using System.Security.Cryptography;

    /// <summary>
    /// Makes salts of 32 bytes from the cryptographic random number generator.
    /// </summary>
    public class LantavoSaltGenerator : ILantavoSaltGenerator
    {
        private const int SaltLength = 32;

        /// <inheritdoc />
        public byte[] GetSalt()
        {
            var salt = new byte[SaltLength];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return salt;
        }
    }
}
