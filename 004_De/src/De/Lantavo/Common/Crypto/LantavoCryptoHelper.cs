namespace De.Lantavo.Common.Crypto
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// Makes and checks the secrets of the user accounting: a secret is derived from a password and a
    /// salt (PBKDF2 with SHA-256); a token is the HMAC-SHA-256 of a session salt keyed with a secret.
    /// </summary>
    public static class LantavoCryptoHelper
    {
        private const int Iterations = 10000;
        private const int SecretLength = 32;

        /// <summary>
        /// Derives the secret of a password.
        /// </summary>
        /// <param name="salt">The salt of the secret.</param>
        /// <param name="password">The password.</param>
        /// <returns>The secret.</returns>
        public static byte[] CreateSecret(byte[] salt, string password)
        {
            if (salt == null)
            {
                throw new ArgumentNullException(nameof(salt));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }
            using (var derive = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return derive.GetBytes(SecretLength);
            }
        }

        /// <summary>
        /// Checks a password against a secret.
        /// </summary>
        /// <param name="secret">The secret kept.</param>
        /// <param name="salt">The salt the secret was made with.</param>
        /// <param name="password">The password to check.</param>
        /// <returns>True when the password gives the secret; false when any of them is missing.</returns>
        public static bool CheckSecret(byte[] secret, byte[] salt, string password)
        {
            if (secret == null || salt == null || password == null)
            {
                return false;
            }
            return AreEqual(secret, CreateSecret(salt, password));
        }

        /// <summary>
        /// Checks a token against a secret for the current and the previous session salt.
        /// </summary>
        /// <param name="token">The token to check.</param>
        /// <param name="sessionSalt">The current session salt.</param>
        /// <param name="sessionSalt2">The previous session salt.</param>
        /// <param name="secret">The secret kept.</param>
        /// <returns>True when the token was made from the secret with either salt.</returns>
        public static bool CheckToken(byte[] token, byte[] sessionSalt, byte[] sessionSalt2, byte[] secret)
        {
            if (token == null || secret == null)
            {
                return false;
            }
            return sessionSalt != null && AreEqual(token, CreateToken(sessionSalt, secret))
                || sessionSalt2 != null && AreEqual(token, CreateToken(sessionSalt2, secret));
        }

        private static byte[] CreateToken(byte[] sessionSalt, byte[] secret)
        {
            using (var hmac = new HMACSHA256(secret))
            {
                return hmac.ComputeHash(sessionSalt);
            }
        }

        private static bool AreEqual(byte[] left, byte[] right)
        {
            var difference = left.Length ^ right.Length;
            for (var i = 0; i < left.Length && i < right.Length; i++)
            {
                difference |= left[i] ^ right[i];
            }
            return difference == 0;
        }
    }
}
