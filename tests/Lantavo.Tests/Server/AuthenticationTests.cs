/*
 * Checks the server's credential handling: creating and checking password secrets for a user,
 * accepting an HMAC token against session salts, and decrypting a sent password. Two private
 * classes supply dependencies. One returns null from each of its members. The other counts its
 * decrypt calls and returns its inputs joined, so a test can see how often and with what the
 * provider was called.
 */
namespace Lantavo.Tests.Server
{
    using System.Security.Cryptography;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Crypto;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Server;
    using Xunit;

    public class AuthenticationTests
    {
        [Fact]
        public void CreatedCredentialsCheckThePasswordWithTwoDifferentSecrets()
        {
            // Before CreateCredentials the user holds only a plain password, so the check fails.
            var service = new LantavoUserAuthenticationService(new NoUsers(), new LantavoSaltGenerator());
            var user = new LantavoUser { DisplayName = "user", Password = "secret" };
            Assert.False(service.CheckCredentials(user));

            service.CreateCredentials(user);

            Assert.True(service.CheckCredentials(user));
            // Creation gives separate server and client secrets. The server secret matches its
            // salt only for the exact password, case included.
            Assert.NotEqual(user.ServerAuthenticationSecret, user.ClientAuthenticationSecret);
            Assert.True(LantavoCryptoHelper.CheckSecret(user.ServerAuthenticationSecret, user.ServerAuthenticationSalt, "secret"));
            Assert.False(LantavoCryptoHelper.CheckSecret(user.ServerAuthenticationSecret, user.ServerAuthenticationSalt, "Secret"));
        }

        [Fact]
        public void ATokenIsTakenForTheCurrentOrThePreviousSessionSaltOnly()
        {
            var salts = new LantavoSaltGenerator();
            var secret = LantavoCryptoHelper.CreateSecret(salts.GetSalt(), "secret");
            // Three salts from the generator play the roles of the session's current salt, its
            // previous salt and an unrelated salt.
            byte[] current = salts.GetSalt(), previous = salts.GetSalt(), other = salts.GetSalt();
            byte[] token;
            // The token is an HMAC-SHA256 over the previous salt, keyed by the secret. It is
            // accepted when that salt is passed as the previous salt, and refused when an
            // unrelated salt is passed instead.
            using (var hmac = new HMACSHA256(secret))
            {
                token = hmac.ComputeHash(previous);
            }

            Assert.True(LantavoCryptoHelper.CheckToken(token, current, previous, secret));
            Assert.False(LantavoCryptoHelper.CheckToken(token, current, other, secret));
            // A null token yields false rather than an exception.
            Assert.False(LantavoCryptoHelper.CheckToken(null, current, previous, secret));
        }

        [Fact]
        public void TheSentPasswordIsDecryptedOnceAndTheDomainIsNotPartOfTheUserName()
        {
            var provider = new Decryption();
            var credential = new LantavoCredential { Identifier = @"DOMAIN\user", PasswordEncrypted = "x", PasswordPublicKey = "key" };

            // Called twice. The provider's call count of one shows that the second call leaves the
            // already decrypted password alone.
            credential.SetDecryptedPassword(provider);
            credential.SetDecryptedPassword(provider);

            Assert.Equal("plain:x:key", credential.Password);
            Assert.Equal(1, provider.Calls);
            // The part before the backslash is dropped from the user name, and the credential is
            // not treated as Windows-authenticated.
            Assert.Equal("user", credential.UserName);
            Assert.False(credential.IsWindowsAuthenticated());
        }

        private class NoUsers : ILantavoUserAccountingManagerBase
        {
            public LantavoMasterSecretServerProvider MasterSecretServerProvider => null;

            public LantavoUser GetAuthenticatedUser(ILantavoCredential credential) => null;

            public LantavoAccountingItem GetAccountingItemById(int id) => null;
        }

        private class Decryption : ILantavoMasterSecretDecryptionProvider
        {
            public int Calls { get; private set; }

            public string Decrypt(string encryptedSecret, string encodedPublicKey, byte[] salt, byte[] nonce)
            {
                // Counting the calls lets the test prove the password is decrypted only once.
                Calls++;
                return "plain:" + encryptedSecret + ":" + encodedPublicKey;
            }
        }
    }
}
